using System;
using System.Windows.Input;

namespace BeldeRia.TPO.Interfaces
{
    /// <summary>Fired by the COM page when the core asks it to re-read its settings (SetActive).</summary>
    public delegate void UpdateData();

    /// <summary>Fired when a settings section's header is clicked (the page scrolls to it).</summary>
    public delegate void ViewItem(ITPOBaseItem item);

    /// <summary>The COM object of the TPO page as its view-model sees it.</summary>
    public interface ICOMUpdate
    {
        UpdateData UpdateDataAction { get; set; }
    }

    /// <summary>One section of the TPO settings page (a check-box header that can be expanded).</summary>
    public interface ITPOBaseItem : IDisposable
    {
        bool IsSelectedEnable { get; }

        bool IsSelected { get; set; }

        bool IsOpen { get; set; }

        string Name { get; }

        event ViewItem EventViewItem;

        ICommand ViewItemCommand { get; }
    }
}

namespace BeldeRia.TPO.Enums
{
    /// <summary>The expanded sections of the TPO page, kept by the core in ITPOAdvancedSettings.UIState.</summary>
    [Flags]
    public enum SettingsExpandedType
    {
        None = 0,
        MPLetters = 0x1,
        MPBlocks = 0x2,
        MPBars = 0x4,
        TPOCounts = 0x8,
        ValueArea = 0x10,
        ValueArea2 = 0x20,
        IBR = 0x40,
        IBRExt1 = 0x80,
        IBRExt2 = 0x100,
        IBRExt3 = 0x200,
        IBRExt4 = 0x400,
        VolumeProfile = 0x800,
        OpenRange = 0x1000,
        Open = 0x2000,
        Close = 0x4000,
        PointOfControl = 0x8000,
        Midpoint = 0x10000,
        BaseStyle = 0x20000
    }

    /// <summary>Marker pictures offered in the marker-type combo boxes.</summary>
    public enum MarkerType
    {
        LeftArrow,
        RightArrow,
        LeftChevron,
        RightChevron
    }
}

namespace BeldeRia.TPO.TPOSettings.Base
{
}

namespace BeldeRia.Style
{
}

namespace PRODUCTPATHINFOLib
{
}

namespace WPFHosting
{
    /// <summary>Called once with the page's window handle when it is first painted.</summary>
    public delegate void HwndSourceFirstPaint(IntPtr hwnd);
}

namespace BeldeRia.DataServerMode.ViewModel
{
    /// <summary>Data server mode as the core keeps it in IMCPrefOnline.Mode.</summary>
    public enum EOnlineMode
    {
        EOM_Offline = 0,
        EOM_OnDemand = 1,
        EOM_Real = 2
    }
}
