namespace BrineLia
{
    /// <summary>Win32 SW_* show states (WINDOWPLACEMENT.showCmd).</summary>
    public enum ShowWindowState
    {
        /// <summary>
        /// Values are the Win32 show-state numbers and must keep them exactly.
        /// </summary>
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_MAXIMIZE = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9
    }
}
