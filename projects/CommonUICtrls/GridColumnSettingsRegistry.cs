using System;
using BrineLia;

namespace BrineLia.GridUISettings
{
    /// <summary>
    /// Colours of one grid column, kept like the grid's fonts (GridSettingsRegistry): default, registry, applied and
    /// edited values; stored under the grid's RegistryPath as "&lt;grid&gt;_&lt;column&gt;_Background/Foreground".
    /// </summary>
    public class GridColumnSettingsRegistry : Notify
    {
        private readonly GridSettingsRegistry _owner;

        int _defaultBackground;
        int _background_Old;
        int _background;
        public int Background
        {
            get { return _background; }
            set { _background = value; OnPropertyChanged(() => Background); }
        }

        int _defaultForeground;
        int _foreground_Old;
        int _foreground;
        public int Foreground
        {
            get { return _foreground; }
            set { _foreground = value; OnPropertyChanged(() => Foreground); }
        }

        public string Name { get; private set; }

        public GridColumnSettingsRegistry(GridSettingsRegistry owner, string name, int defaultBackground, int defaultForeground)
        {
            _owner = owner;
            Name = name;
            _defaultBackground = defaultBackground;
            _defaultForeground = defaultForeground;

            InitToDefault(false);
            InitToRegistry(false);
            Apply();
        }

        private string ValueName(string field)
        {
            return String.Format("{0}_{1}_{2}", _owner.Name, Name, field);
        }

        public void InitToRegistry(bool isOnFireChange)
        {
            IsOnFireChange = isOnFireChange;

            int intTmpDWORD = _defaultBackground;
            if (RegHelpers.ReadRegistryDWORD(_owner.RegistryPath, ValueName("Background"), ref intTmpDWORD, intTmpDWORD, false))
                Background = intTmpDWORD;

            intTmpDWORD = _defaultForeground;
            if (RegHelpers.ReadRegistryDWORD(_owner.RegistryPath, ValueName("Foreground"), ref intTmpDWORD, intTmpDWORD, false))
                Foreground = intTmpDWORD;

            FireAll();
        }

        public void InitToDefault(bool isOnFireChange)
        {
            IsOnFireChange = isOnFireChange;

            Background = _defaultBackground;
            Foreground = _defaultForeground;

            FireAll();
        }

        public void Apply()
        {
            _background_Old = Background;
            _foreground_Old = Foreground;
        }

        public void Revert(bool isOnFireChange)
        {
            IsOnFireChange = isOnFireChange;

            Background = _background_Old;
            Foreground = _foreground_Old;

            FireAll();
        }

        public void ApplyAndSave()
        {
            Apply();

            RegHelpers.SaveRegistryDWORD(_owner.RegistryPath, ValueName("Background"), Background, false);
            RegHelpers.SaveRegistryDWORD(_owner.RegistryPath, ValueName("Foreground"), Foreground, false);
        }

        private void FireAll()
        {
            if (!IsOnFireChange)
            {
                IsOnFireChange = true;
                OnPropertyChangedEmpty();
            }
        }
    }
}
