/*
 * A bindable settings row that pairs a Pair string with a decimal VolumeFactor, which starts at 1.
 * Each setter calls the inherited OnPropertyChanged with a property expression.
 */
using System.Windows;
using BrineLia;
using System.Linq.Expressions;

namespace PoloniexDataFeed.ViewModel
{
    public class SettingsPair : Notify
    {
        private string _pair;
        public string Pair { get { return _pair; } set 
        { 
            _pair = value;
            OnPropertyChanged(() => Pair);
        } }

        private decimal _volumeFactor = 1;
        public decimal VolumeFactor { get { return _volumeFactor; } set 
        { 
            _volumeFactor = value;
            OnPropertyChanged(() => VolumeFactor);
        } }
    }
}
