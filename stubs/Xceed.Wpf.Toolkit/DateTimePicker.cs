// Stand-in for the Extended WPF Toolkit's DateTimePicker: a date-time text field (Format/FormatString), up/down by a day, Maximum.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        ShortDate,
        ShortTime,
        Custom
    }

    public class DateTimePicker : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(DateTime?), typeof(DateTimePicker));
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimePicker),
            new PropertyMetadata(DateTimeFormat.FullDateTime, (d, e) => ((DateTimePicker)d).ShowValue()));

        public DateTime? Maximum { get { return (DateTime?)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public DateTimeFormat Format { get { return (DateTimeFormat)GetValue(FormatProperty); } set { SetValue(FormatProperty, value); } }

        private string Pattern
        {
            get
            {
                switch (Format)
                {
                    case DateTimeFormat.LongDate: return "D";
                    case DateTimeFormat.LongTime: return "T";
                    case DateTimeFormat.ShortDate: return "d";
                    case DateTimeFormat.ShortTime: return "t";
                    case DateTimeFormat.Custom: return string.IsNullOrEmpty(FormatString) ? "G" : FormatString;
                    default: return "F";
                }
            }
        }

        protected override DateTime? Step(DateTime? value, bool up)
        {
            return (value ?? DateTime.Now).AddDays(up ? 1 : -1);
        }

        protected override DateTime? CoerceValue(DateTime? value)
        {
            return value.HasValue && Maximum.HasValue && value.Value > Maximum.Value ? Maximum : value;
        }

        protected override DateTime? Parse(string text)
        {
            DateTime result;
            if (DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out result) ||
                DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                return result;
            throw new FormatException(text);
        }

        protected override string Show(DateTime? value)
        {
            return value.HasValue ? value.Value.ToString(Pattern, CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
