/*
 * Keeps one box size that is read and edited either as a number of points or as a fixed price,
 * depending on the current type. Both values are stored, so switching type keeps each one's last
 * value. ChangeText, ChangeBoxSize and GetBoxSize act on whichever value m_type selects. Points
 * become prices by multiplying by the scale's minimum movement and point value.
 */
using System;
using System.Linq;
using CustomResolutionsTypes;

namespace KaseBar
{
    public enum EFields
    {
        BoxSizeField = 0,
        BoxSizeTypeField = 1
    }

    public enum EBoxSizeType
    {
        FixedPrice = 0,
        Points = 1
    }

    internal class BoxSize
    {
        public BoxSize(IPriceScale priceScale)
        {
            m_priceScale = priceScale;
            // Replaces the field initializer's value, so the starting price is the default point
            // count converted to price; for example, 4 points with minimum movement 0.25 and point
            // value 1 gives 1.0.
            m_fixed_price = DefaultSettings.BoxSize * m_priceScale.MinMovement * m_priceScale.PointValue;
        }

        public EBoxSizeType GetBoxSizeType()
        {
            return m_type;
        }

        public void ChangeType(string type)
        {
            // Single throws if no type's display name equals the text, or if more than one does.
            m_type = DefaultSettings.GetEnumsList<EBoxSizeType>().Single(t => DefaultSettings.GetBoxSizeTypesName(t) == type);
        }

        public void ChangeText(string text)
        {
            // The text is parsed as a price even when the current type is points.
            double val = m_priceScale.PriceFromString(text);
            ChangeBoxSize(val);
        }

        public void ChangeBoxSize(double val)
        {
            if (m_type == EBoxSizeType.Points)
                m_points = val;
            else if (m_type == EBoxSizeType.FixedPrice)
                m_fixed_price = val;
        }

        public string GetBoxSize()
        {
            if (m_type == EBoxSizeType.Points)
                return m_points.ToString();
            else
                return m_priceScale.PriceToString(m_fixed_price, false);
        }

        public double Min()
        {
            // Price bounds are the point bounds converted to price, the same way the constructor
            // converts its default.
            if (GetBoxSizeType() == EBoxSizeType.Points)
                return DefaultSettings.MinPoints;
            else
                return DefaultSettings.MinPoints * m_priceScale.MinMovement * m_priceScale.PointValue;
        }

        public double Max()
        {
            if (GetBoxSizeType() == EBoxSizeType.Points)
                return DefaultSettings.MaxPoints;
            else
                return DefaultSettings.MaxPoints * m_priceScale.MinMovement * m_priceScale.PointValue;
        }

        public string MinToString()
        {
            double val = Min();
            // Only price bounds use the scale's formatting; point bounds use plain double text.
            if (GetBoxSizeType() == EBoxSizeType.FixedPrice)
                return m_priceScale.PriceToString(val, true);
            else
                return val.ToString();
        }

        public string MaxToString()
        {
            double val = Max();
            if (GetBoxSizeType() == EBoxSizeType.FixedPrice)
                return m_priceScale.PriceToString(val, true);
            else
                return val.ToString();
        }

        IPriceScale m_priceScale;
        EBoxSizeType m_type = DefaultSettings.BoxSizeType;
        double m_points = DefaultSettings.BoxSize;
        double m_fixed_price = 0.001;
    }
}
