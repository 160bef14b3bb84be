// Stand-in for the platform core's custom-resolution type library (CustomResolutionsTypes): the contract between
// the core's chart engine and a custom-resolution plug-in. The core calls a plug-in through these interfaces and hands
// it its own implementations of ICustomBar, IParams, IBaseOptions and IPriceScale.
using System;
using System.Runtime.InteropServices;

namespace CustomResolutionsTypes
{
    public enum ECustomBarTrendType
    {
        UpBar,
        DownBar
    }

    /// <summary>Price format of the instrument the resolution is built for.</summary>
    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A01")]
    public interface IPriceScale
    {
        double MinMovement { get; }
        double PointValue { get; }
        double PriceFromString(string text);
        string PriceToString(double price, bool full);
    }

    /// <summary>Instrument settings the core passes to Init.</summary>
    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A02")]
    public interface IBaseOptions
    {
        double MinMovement { get; }
        double PointValue { get; }
    }

    /// <summary>The plug-in's own settings, stored by the core as values by field index.</summary>
    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A03")]
    public interface IParams
    {
        int Count { get; }
        object GetValue(int field);
        void SetValue(int field, object value);
    }

    /// <summary>The bar the plug-in builds: the core draws what the plug-in updates and closes.</summary>
    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A04")]
    public interface ICustomBar
    {
        void UpdateBar(long timeTicks, int tickId, double open, double high, double low, double close, long volume, long upVolume, long downVolume, ECustomBarTrendType trend);
        void CloseBar();
    }

    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A05")]
    public interface ICustomResolutionPlugin
    {
        string Guid { get; }
        string Name { get; }
        string Vendor { get; }
        string Description { get; }
        void Reset();
        void Init(IBaseOptions baseOptions, IParams parameters);
        void OnData(ICustomBar bar, long timeTicks, int tickId, double open, double high, double low, double close,
            long volumeAdded, long upVolumeAdded, long downVolumeAdded, ECustomBarTrendType trend, bool isBarClose);
    }

    /// <summary>Optional settings panel of a plug-in: a native window handle (WinForms or WPF) hosted by the core.</summary>
    [ComVisible(true), Guid("5D2F0B71-3C2E-4E52-9E0B-6C1C2B1D7A06")]
    public interface ICustomResolutionPluginSettings
    {
        void CreatePanel(IntPtr parent, out IntPtr panel, IParams parameters, IPriceScale priceScale);
        bool ValidatePanel();
    }

    /// <summary>RuleOHLC: the core feeds each tick as open=high=low=close (true) or whole bars (false).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomResolutionPluginAttribute : Attribute
    {
        public bool RuleOHLC = true;
    }
}
