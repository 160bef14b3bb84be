using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Optimization;
using WFOReport.Enums;

namespace WFOReport.Model
{
    /// <summary>
    /// One column of the walk-forward report: its values per run (forecast runs kept apart) and how they are shown.
    /// </summary>
    public class WFOColumn
    {
        private readonly List<object> _values = new List<object>();
        private readonly List<bool> _isForecast = new List<bool>();

        public WFOColumn(string name, TypeBaseFunctions typeBaseFunction, TypeWFOData typeWFOData)
        {
            Name = name;
            TypeBaseFunction = typeBaseFunction;
            TypeWFOData = typeWFOData;
            IsVisible = true;
            WidthType = WFOColumnWidthType.Auto;
            MeasureWidth = -1;
        }

        public string Name { get; set; }
        public TypeBaseFunctions TypeBaseFunction { get; private set; }
        public TypeWFOData TypeWFOData { get; private set; }
        public bool IsVisible { get; set; }
        public WFOColumnWidthType WidthType { get; set; }
        public int Width { get; set; }

        /// <summary>Width the longest value needs; below zero until measured.</summary>
        public int MeasureWidth { get; set; }

        public void AddValue(object value, bool isForecast)
        {
            _values.Add(value);
            _isForecast.Add(isForecast);
        }

        public IEnumerable<object> Values
        {
            get { return _values; }
        }

        public IEnumerable<object> ValuesNonForecast
        {
            get { return _values.Where((v, i) => !_isForecast[i]); }
        }

        public IEnumerable<object> ValuesForecast
        {
            get { return _values.Where((v, i) => _isForecast[i]); }
        }

        public IEnumerable<double> DoubleValuesNonForecast
        {
            get { return ValuesNonForecast.Select(ToDouble); }
        }

        public IEnumerable<double> DoubleValuesForecast
        {
            get { return ValuesForecast.Select(ToDouble); }
        }

        /// <summary>The column gets the summary rows (max, min, average, correlation): IS and OOS values.</summary>
        public bool isSumary
        {
            get { return TypeWFOData == TypeWFOData.IS || TypeWFOData == TypeWFOData.OOS; }
        }

        public double Max
        {
            get { return Numbers.DefaultIfEmpty(double.NaN).Max(); }
        }

        public double Min
        {
            get { return Numbers.DefaultIfEmpty(double.NaN).Min(); }
        }

        private IEnumerable<double> Numbers
        {
            get { return DoubleValuesNonForecast.Where(v => !double.IsNaN(v)); }
        }

        /// <summary>Sum of the non-forecast numbers (NaN left out).</summary>
        public double Sum
        {
            get { return Numbers.Sum(); }
        }

        /// <summary>Average of the non-forecast numbers (NaN left out); NaN when there is none.</summary>
        public double Avg
        {
            get
            {
                var values = Numbers.ToArray();
                return values.Length > 0 ? values.Average() : double.NaN;
            }
        }

        public string GetValueToStringFormat(object value)
        {
            if (value == null || value is DBNull)
                return "-";
            if (value is DateTime)
                return ((DateTime)value).ToString("d", CultureInfo.CurrentCulture);
            if (value is string)
                return (string)value;

            double d = ToDouble(value);
            if (double.IsNaN(d))
                return "-";
            switch (TypeBaseFunction)
            {
                case TypeBaseFunctions.TotalTrades:
                case TypeBaseFunctions.WinningTrades:
                case TypeBaseFunctions.LosingTrades:
                case TypeBaseFunctions.MaxConsecutiveWinners:
                case TypeBaseFunctions.MaxConsecutiveLosers:
                    return d.ToString("N0", CultureInfo.CurrentCulture);
                case TypeBaseFunctions.ProcProfitable:
                case TypeBaseFunctions.ReturnOnAccount:
                    return d.ToString("N2", CultureInfo.CurrentCulture) + " %";
                case TypeBaseFunctions.None:
                    return d.ToString("G", CultureInfo.CurrentCulture);
                default:
                    return d.ToString("N2", CultureInfo.CurrentCulture);
            }
        }

        private static double ToDouble(object value)
        {
            if (value == null || value is DateTime || value is DBNull)
                return double.NaN;
            double d;
            if (value is IConvertible && !(value is string))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : double.NaN;
        }
    }
}
