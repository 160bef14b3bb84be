/*
 * Holds one letter and one color, raising a change notification through the Notify base whenever
 * either is set. Copy returns a new, separate instance carrying the same two values.
 */
using BrineLia;
using BeldeRia.TPO.CAS.Interface;
using System.Linq.Expressions;
using System.Windows.Media;

namespace BeldeRia.TPO.CAS.Model
{
  public class CASItemRelease : Notify, ICASItem
  {
     private char _letter;
     private System.Windows.Media.Color _colorItem;

     public char Letter
     {
       get { return _letter; }

       set
       {
         _letter = value;
         OnPropertyChanged(() => Letter);
       }
     }

     public System.Windows.Media.Color ColorItem
     {
       get { return _colorItem; }

       set
       {
         _colorItem = value;
         OnPropertyChanged(() => ColorItem);
       }
     }

     /// <summary>
     /// The object initializer goes through both setters, so the new instance raises its own change
     /// notifications as it is filled.
     /// </summary>
     public ICASItem Copy()
     {
       return new CASItemRelease() {Letter = Letter, ColorItem = ColorItem};
     }
  }
}
