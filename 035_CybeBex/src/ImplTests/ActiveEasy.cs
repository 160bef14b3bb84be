/*
 * Abstract bases for chart drawing objects (text, trend lines, arrows, rectangles) that tie
 * identity to an integer ID given at construction, leaving every visual property and deletion to
 * concrete subclasses. Each interface-typed Equals overload casts its argument to object and
 * routes through Equals(object). That override requires the exact same runtime type before the ID
 * comparison in Equals(DrawingAbstract) runs. So a text object and an arrow with the same ID are
 * unequal, while two instances of one concrete type sharing an ID are equal and hash alike.
 */
using System;

namespace PowerLanguage
{
    #region DrawingAbstract

    /// <summary>
    /// Equality and hashing depend only on m_id and the runtime type, not on any drawing state, so
    /// changing colour or location never changes whether two instances compare equal.
    /// </summary>
    public abstract class DrawingAbstract : IDrawObject, IEquatable<IDrawObject>, IEquatable<DrawingAbstract>
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards, which keeps the hash code stable
        /// while the object sits in a hash set or dictionary.
        /// </summary>
        protected readonly int m_id;

        public abstract bool Exist { get; }
        public abstract bool Delete();

        public abstract bool Locked { get; set; }
        public abstract bool AnchorToBars { get; set; }

        protected DrawingAbstract(int id)
        {
            m_id = id;
        }

        /// <summary>
        /// Compares IDs without checking runtime type; callers who go through Equals(object) or the
        /// interface overloads get the type check first.
        /// </summary>
        public bool Equals(DrawingAbstract obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.m_id == m_id;
        }

        public bool Equals(IDrawObject other)
        {
            // The cast to object selects the Equals(object) override rather than this overload, so
            // a null argument returns false and a different concrete type is rejected.
            return Equals((object) other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // GetType returns the most-derived type, so instances of two different subclasses
            // never compare equal here, even with the same ID.
            if (obj.GetType() != GetType()) return false;
            return Equals((DrawingAbstract) obj);
        }

        public override int GetHashCode()
        {
            // Returning the ID directly agrees with Equals, since equal objects share an ID; for
            // example, two objects with ID 7 both hash to 7.
            return m_id;
        }

        public int ID { get { return m_id; } }
    }

    #endregion

    #region TextObject
    public abstract class TextObject : DrawingAbstract, ITextObject, IDrawObject,
        IEquatable<IDrawObject>, IEquatable<ITextObject>
    {
        public abstract System.Drawing.Color Color { get; set; }
        public abstract System.Drawing.Color BGColor { get; set; }

        public abstract ChartPoint Location { get; set; }

        public abstract ETextStyleH HStyle { get; set; }
        public abstract ETextStyleV VStyle { get; set; }
        public abstract bool Border { get; set; }
        public abstract int Size { get; set; }
        public abstract bool HaveFont(System.Drawing.FontStyle style);
        public abstract void SetFont(System.Drawing.FontStyle style, bool val);
        public abstract string FontName { get; set; }
        public abstract string Text { get; set; }

        protected TextObject(int id) : base(id)
        {
        }

        /// <summary>
        /// Follows the same pattern as the other interface overloads, going through Equals(object)
        /// so the null and type checks run before the IDs are compared.
        /// </summary>
        public bool Equals(ITextObject other)
        {
            return Equals((object) other);
        }
    }

    #endregion

    #region TrendLine

    public abstract class TrendLine : DrawingAbstract, ITrendLineObject, IDrawObject,
        IEquatable<IDrawObject>, IEquatable<ITrendLineObject>
    {
        public abstract ChartPoint Begin { get; set; }
        public abstract ChartPoint End { get; set; }

        public abstract System.Drawing.Color Color { get; set; }
        public abstract ETLStyle Style { get; set; }
        public abstract EAlertType Alert { get; set; }
        public abstract int Size { get; set; }
        public abstract bool ExtLeft { get; set; }
        public abstract bool ExtRight { get; set; }

        public abstract double PriceValue(DateTime dateTime);

        protected TrendLine(int id) : base(id)
        {
        }


        public bool Equals(ITrendLineObject other)
        {
            return Equals((object) other);
        }
    }

    #endregion

    #region Arrow

    public abstract class Arrow : DrawingAbstract, IArrowObject, IDrawObject,
        IEquatable<IDrawObject>, IEquatable<IArrowObject>
    {
        public abstract ChartPoint Location { get; set; }

        public abstract EArrowForms Style { get; set; }

        public abstract bool Direction { get; }
        public abstract int Size { get; set; }
        public abstract System.Drawing.Color Color { get; set; }

        public abstract System.Drawing.Color TextColor { get; set; }
        public abstract System.Drawing.Color TextBGColor { get; set; }
        public abstract string Text { get; set; }
        public abstract int TextSize { get; set; }
        public abstract bool HaveFont(System.Drawing.FontStyle style);
        public abstract void SetFont(System.Drawing.FontStyle style, bool val);
        public abstract string FontName { get; set; }

        protected Arrow(int id) : base(id)
        {
        }

        public bool Equals(IArrowObject other)
        {
            return Equals((object) other);
        }
    }

    #endregion

    #region RectangleObject

    public abstract class RectangleObject : DrawingAbstract, IRectangleObject, IDrawObject, 
        IEquatable<IDrawObject>, IEquatable<IRectangleObject>
    {
        public abstract ChartPoint Begin { get; set; }
        public abstract ChartPoint End { get; set; }
        
        public abstract System.Drawing.Color Color { get; set; }
        public abstract System.Drawing.Color FillColor { get; set; }
        public abstract ETLStyle BorderStyle { get; set; }
        public abstract ERectPattern Pattern { get; set; }
        public abstract int Size { get; set; }

        protected RectangleObject(int id) : base(id)
        {
        }

        public bool Equals(IRectangleObject other)
        {
            return Equals((object) other);
        }
    }

    #endregion

}
