using System.Windows.Media;

namespace BeldeRia.TPO.CAS.EnumTypes
{
    /// <summary>The four period tables of a CAS (colour and letter) scheme.</summary>
    public enum CASItemType
    {
        Monthly,
        Weekly,
        Daily,
        HalfHourly
    }

    /// <summary>Months of a year (names via CASRelease.CASMothlyName).</summary>
    public enum CASMonthlyType
    {
        January, February, March, April, May, June, July, August, September, October, November, December
    }

    /// <summary>Weeks of a quarter, "W" + number.</summary>
    public enum CASWeeklyType
    {
        W1, W2, W3, W4, W5, W6, W7, W8, W9, W10, W11, W12, W13
    }

    /// <summary>Days of a month, "D" + number.</summary>
    public enum CASDailyType
    {
        D1, D2, D3, D4, D5, D6, D7, D8, D9, D10, D11, D12, D13, D14, D15, D16,
        D17, D18, D19, D20, D21, D22, D23, D24, D25, D26, D27, D28, D29, D30, D31
    }

    /// <summary>Half-hours of a session "HHhhmm", from the default start point 08:00 (the multi-converter shifts them by StartPoint).</summary>
    public enum CASHalfHourlyType
    {
        HH0800, HH0830, HH0900, HH0930, HH1000, HH1030, HH1100, HH1130, HH1200, HH1230, HH1300, HH1330,
        HH1400, HH1430, HH1500, HH1530, HH1600, HH1630, HH1700, HH1730, HH1800, HH1830, HH1900, HH1930,
        HH2000, HH2030, HH2100, HH2130, HH2200, HH2230, HH2300, HH2330, HH0000, HH0030, HH0100, HH0130,
        HH0200, HH0230, HH0300, HH0330, HH0400, HH0430, HH0500, HH0530, HH0600, HH0630, HH0700, HH0730
    }
}

namespace BeldeRia.TPO.CAS.Interface
{
    /// <summary>One entry of a CAS table: the letter and the colour of a period.</summary>
    public interface ICASItem
    {
        char Letter { get; set; }

        Color ColorItem { get; set; }

        ICASItem Copy();
    }
}

namespace BeldeRia.TPO.CAS
{
    using BeldeRia.TPO.CAS.Model;

    public enum ChangeStateType
    {
        Update,
        Remove
    }

    /// <summary>Raised by a scheme when its file has been written (Update).</summary>
    public delegate void ChangeStateCASScheme(CASRelease cas, ChangeStateType state);
}
