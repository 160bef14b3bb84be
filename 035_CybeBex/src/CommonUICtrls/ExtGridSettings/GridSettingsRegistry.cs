/*
 * Keeps the header and data font settings for one named grid, loaded from and saved to registry
 * values under RegistryPath, along with per-column settings objects keyed by column name. Each
 * font setting has three copies: the constructor default, the current value that raises
 * property-change notifications, and an _Old snapshot. InitToDefault and InitToRegistry load the
 * current values, Apply copies them into the snapshot, Revert copies the snapshot back, and
 * ApplyAndSave snapshots and writes to the registry. The isAll flag on each of these passes the
 * same operation on to every registered column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrineLia;

namespace BrineLia.GridUISettings
{
    public class GridSettingsRegistry : Notify
    {
        /// <summary>
        /// The constructor sees this dictionary empty, so column-level work only reaches columns
        /// added later through AddColumnSettings.
        /// </summary>
        private Dictionary<string, GridColumnSettingsRegistry> _settingsColumn = new Dictionary<string, GridColumnSettingsRegistry>();

        /// <summary>
        /// The _default fields hold the constructor values: InitToDefault assigns them, and
        /// InitToRegistry passes them to the reader as its fallback.
        /// </summary>
        string _defaultFontNameHeader;
        /// <summary>
        /// The _Old fields are written by Apply and read back by Revert.
        /// </summary>
        string _fontNameHeader_Old;
        string _fontNameHeader;
        public string RegistryPath { get; private set; }
        public string Name { get; private set; }
        public string FontNameHeader
        {
            get { return _fontNameHeader; }
            set { _fontNameHeader = value; OnPropertyChanged(() => FontNameHeader); }
        }

        int _defaultFontSizeHeader;
        int _fontSizeHeader_Old;
        int _fontSizeHeader;
        public int FontSizeHeader
        {
            get { return _fontSizeHeader; }
            set { _fontSizeHeader = value; OnPropertyChanged(() => FontSizeHeader); }
        }

        bool _defaultFontBoldHeader;
        bool _fontBoldHeader_Old;
        bool _fontBoldHeader;
        public bool FontBoldHeader
        {
            get { return _fontBoldHeader; }
            set { _fontBoldHeader = value; OnPropertyChanged(() => FontBoldHeader); }
        }

        string _defaultFontNameData;
        string _fontNameData_Old;
        string _fontNameData;
        public string FontNameData
        {
            get { return _fontNameData; }
            set { _fontNameData = value; OnPropertyChanged(() => FontNameData); }
        }

        int _defaultFontSizeData;
        int _fontSizeData_Old;
        int _fontSizeData;
        public int FontSizeData
        {
            get { return _fontSizeData; }
            set { _fontSizeData = value; OnPropertyChanged(() => FontSizeData); }
        }

        bool _defaultFontBoldData;
        bool _fontBoldData_Old;
        bool _fontBoldData;
        public bool FontBoldData
        {
            get { return _fontBoldData; }
            set { _fontBoldData = value; OnPropertyChanged(() => FontBoldData); }
        }

        /// <summary>
        /// Returns null rather than throwing for a name never added, so callers must check the
        /// result.
        /// </summary>
        public GridColumnSettingsRegistry this[string key]
        {
            get
            {
                if (_settingsColumn.Keys.Contains(key))
                    return _settingsColumn[key];
                return null;
            }
        }

        /// <summary>
        /// The order matters. Defaults fill every value first, so a key the registry reader does
        /// not report keeps its default. The registry then overrides. Apply snapshots the loaded
        /// state, so a Revert before any other Apply returns to it and not to unset fields.
        /// </summary>
        public GridSettingsRegistry(string registryPath, string name, 
            string defaultFontNameHeader, int defaultFontSizeHeader, bool defaultFontBoldHeader,
            string defaultFontNameData, int defaultFontSizeData, bool defaultFontBoldData)
        {
            RegistryPath = registryPath;
            Name = name;
            
            _defaultFontNameHeader = defaultFontNameHeader;
            _defaultFontSizeHeader = defaultFontSizeHeader;
            _defaultFontBoldHeader = defaultFontBoldHeader;

            _defaultFontNameData = defaultFontNameData;
            _defaultFontSizeData = defaultFontSizeData;
            _defaultFontBoldData = defaultFontBoldData;

            InitToDefault(false, false);
            InitToRegistry(false, false);
            Apply(false);
        }

        /// <summary>
        /// A name already present is ignored, so the defaults from a second call with that name are
        /// dropped. Each new column's PropertyChanged is hooked up, so edits to a column surface as
        /// a change of this object.
        /// </summary>
        public void AddColumnSettings(string name, int defaultBackground, int defaultForeground)
        {
            if (!_settingsColumn.Keys.Contains(name))
            {
                GridColumnSettingsRegistry columnInfo = new GridColumnSettingsRegistry(this, name, defaultBackground, defaultForeground);
                columnInfo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Column_PropertyChanged);
                _settingsColumn.Add(name, columnInfo);
            }
        }

        /// <summary>
        /// Relays column changes as one empty notification, but only while IsOnFireChange is true.
        /// During a load started with false, the per-column changes are not relayed.
        /// </summary>
        void Column_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsOnFireChange)
                OnPropertyChangedEmpty();
        }

        /// <summary>
        /// IsOnFireChange takes the argument for the whole load. With false, the method ends by
        /// setting it back to true and raising a single empty notification once every value is
        /// assigned.
        /// </summary>
        public void InitToRegistry(bool isOnFireChange, bool isAll)
        {
            IsOnFireChange = isOnFireChange;
            
            // Each read starts from the default and assigns the property only when the reader
            // returns true. Key names are Name plus a suffix: Name "Orders" gives
            // "Orders_FontNameHeader".
            string strTmpStr = _defaultFontNameHeader;
            if (RegHelpers.ReadRegistryString(RegistryPath, String.Format("{0}_FontNameHeader", Name), ref strTmpStr, strTmpStr, false))
                FontNameHeader = strTmpStr;

            int intTmpDWORD = _defaultFontSizeHeader;
            if (RegHelpers.ReadRegistryDWORD(RegistryPath, String.Format("{0}_FontSizeHeader", Name), ref intTmpDWORD, intTmpDWORD, false))
                FontSizeHeader = intTmpDWORD;

            // Booleans are stored as DWORDs. The default becomes 1 or 0, and only a value above 0
            // reads back as true, so 0 or a negative value gives false.
            intTmpDWORD = _defaultFontBoldHeader ? 1 : 0;
            if (RegHelpers.ReadRegistryDWORD(RegistryPath, String.Format("{0}_FontBoldHeader", Name), ref intTmpDWORD, intTmpDWORD, false))
                FontBoldHeader = (intTmpDWORD > 0);

            strTmpStr = _defaultFontNameData;
            if (RegHelpers.ReadRegistryString(RegistryPath, String.Format("{0}_FontNameData", Name), ref strTmpStr, strTmpStr, false))
                FontNameData = strTmpStr;

            intTmpDWORD = _defaultFontSizeData;
            if (RegHelpers.ReadRegistryDWORD(RegistryPath, String.Format("{0}_FontSizeData", Name), ref intTmpDWORD, intTmpDWORD, false))
                FontSizeData = intTmpDWORD;

            intTmpDWORD = _defaultFontBoldData ? 1 : 0;
            if (RegHelpers.ReadRegistryDWORD(RegistryPath, String.Format("{0}_FontBoldData", Name), ref intTmpDWORD, intTmpDWORD, false))
                FontBoldData = (intTmpDWORD > 0);

            if (isAll)
            {
                foreach (KeyValuePair<string, GridColumnSettingsRegistry> columnInfo in _settingsColumn)
                    columnInfo.Value.InitToRegistry(isOnFireChange);
            }

            // With isOnFireChange true, IsOnFireChange stays true and no final notification is
            // raised.
            if (!IsOnFireChange)
            {
                IsOnFireChange = true;
                OnPropertyChangedEmpty();
            }
        }

        /// <summary>
        /// Follows the same notification pattern as InitToRegistry, but assigns the constructor
        /// defaults directly and does not read the registry.
        /// </summary>
        public void InitToDefault(bool isOnFireChange, bool isAll)
        {
            IsOnFireChange = isOnFireChange;

            FontNameHeader = _defaultFontNameHeader;
            FontSizeHeader = _defaultFontSizeHeader;
            FontBoldHeader = _defaultFontBoldHeader;

            FontNameData = _defaultFontNameData;
            FontSizeData = _defaultFontSizeData;
            FontBoldData = _defaultFontBoldData;

            if (isAll)
            {
                foreach (KeyValuePair<string, GridColumnSettingsRegistry> columnInfo in _settingsColumn)
                    columnInfo.Value.InitToDefault(isOnFireChange);
            }

            if (!IsOnFireChange)
            {
                IsOnFireChange = true;
                OnPropertyChangedEmpty();
            }
        }

        /// <summary>
        /// Only records the current values as the point Revert returns to; nothing is written to
        /// the registry.
        /// </summary>
        public void Apply(bool isAll)
        {
            _fontNameHeader_Old = FontNameHeader;
            _fontSizeHeader_Old = FontSizeHeader;
            _fontBoldHeader_Old = FontBoldHeader;

            _fontNameData_Old = FontNameData;
            _fontSizeData_Old = FontSizeData;
            _fontBoldData_Old = FontBoldData;

            if (isAll)
            {
                foreach (KeyValuePair<string, GridColumnSettingsRegistry> columnInfo in _settingsColumn)
                    columnInfo.Value.Apply();
            }
        }

        /// <summary>
        /// Restores the values from the last Apply, which is the constructor's Apply if none has
        /// run since. Notification handling matches the Init methods.
        /// </summary>
        public void Revert(bool isOnFireChange, bool isAll)
        {
            IsOnFireChange = isOnFireChange;

            FontNameHeader = _fontNameHeader_Old;
            FontSizeHeader = _fontSizeHeader_Old;
            FontBoldHeader = _fontBoldHeader_Old;

            FontNameData = _fontNameData_Old;
            FontSizeData = _fontSizeData_Old;
            FontBoldData = _fontBoldData_Old;

            if (isAll)
            {
                foreach (KeyValuePair<string, GridColumnSettingsRegistry> columnInfo in _settingsColumn)
                    columnInfo.Value.Revert(isOnFireChange);
            }

            if (!IsOnFireChange)
            {
                IsOnFireChange = true;
                OnPropertyChangedEmpty();
            }
        }

        /// <summary>
        /// Snapshots first, so a later Revert returns to the saved values. It then writes all six
        /// values under the key names InitToRegistry reads, with booleans stored as 1 or 0.
        /// </summary>
        public void ApplyAndSave(bool isAll)
        {
            Apply(isAll);

            RegHelpers.SaveRegistryString(RegistryPath, String.Format("{0}_FontNameHeader", Name), FontNameHeader, false);
            RegHelpers.SaveRegistryDWORD(RegistryPath, String.Format("{0}_FontSizeHeader", Name), FontSizeHeader, false);
            RegHelpers.SaveRegistryDWORD(RegistryPath, String.Format("{0}_FontBoldHeader", Name), FontBoldHeader ? 1 : 0, false);

            RegHelpers.SaveRegistryString(RegistryPath, String.Format("{0}_FontNameData", Name), FontNameData, false);
            RegHelpers.SaveRegistryDWORD(RegistryPath, String.Format("{0}_FontSizeData", Name), FontSizeData, false);
            RegHelpers.SaveRegistryDWORD(RegistryPath, String.Format("{0}_FontBoldData", Name), FontBoldData ? 1 : 0, false);

            if (isAll)
            {
                foreach (KeyValuePair<string, GridColumnSettingsRegistry> columnInfo in _settingsColumn)
                    columnInfo.Value.ApplyAndSave();
            }
        }
    }
}
