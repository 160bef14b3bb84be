// Stand-in for the Extended WPF Toolkit's numeric up/down controls (IntegerUpDown, DoubleUpDown): Minimum, Maximum, Increment.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Minimum, Maximum and Increment are registered with no default here, so they start null and
    /// leave the value unbounded with a step of one. The toolkit's controls start them at the
    /// type's own limits and step.
    /// </summary>
    public abstract class NumericUpDown<T> : UpDownBase<T?> where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(NumericUpDown<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(NumericUpDown<T>));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T?), typeof(NumericUpDown<T>));

        public T? Minimum { get { return (T?)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public T? Maximum { get { return (T?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public T? Increment { get { return (T?)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }

        protected abstract T Add(T value, T increment, bool up);
        protected abstract T One { get; }

        protected override T? Step(T? value, bool up)
        {
            return Add(value ?? Minimum ?? default(T), Increment ?? One, up);
        }

        protected override T? CoerceValue(T? value)
        {
            if (value == null)
                return null;
            T v = value.Value;
            if (Minimum.HasValue && v.CompareTo(Minimum.Value) < 0)
                v = Minimum.Value;
            if (Maximum.HasValue && v.CompareTo(Maximum.Value) > 0)
                v = Maximum.Value;
            return v;
        }

        protected override string Show(T? value)
        {
            return value.HasValue ? value.Value.ToString(string.IsNullOrEmpty(FormatString) ? null : FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        protected override int One { get { return 1; } }
        protected override int Add(int value, int increment, bool up) { return up ? value + increment : value - increment; }
        protected override int? Parse(string text) { return string.IsNullOrWhiteSpace(text) ? (int?)null : int.Parse(text, NumberStyles.Integer, CultureInfo.CurrentCulture); }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        protected override double One { get { return 1d; } }
        protected override double Add(double value, double increment, bool up) { return up ? value + increment : value - increment; }
        protected override double? Parse(string text) { return string.IsNullOrWhiteSpace(text) ? (double?)null : double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture); }
    }
}
