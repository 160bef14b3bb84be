/*
 * Wraps an advanced settings object and exposes one child view model per settings section, plus
 * which sections are expanded. Initialize must run first: it builds each child from its matching
 * sub-object, restores the expanded sections from a bit-flag integer, and subscribes to a COM
 * update notification that refreshes the market profile section. InitializeFake builds the same
 * children without any settings object. Dispose reverses Initialize: it packs the open sections
 * back into the integer, pushes the settings through the repository interface, unsubscribes,
 * disposes each child and releases the COM references.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;

using torlelio.interop;

using BeldeRia.Properties;
using BeldeRia.TPO.Interfaces;
using BeldeRia.TPO.ViewModel.SettingsVM;
using BeldeRia.TPO.Enums;

using BrineLia;
using BrineLia;
using VisualLibrary.Controls.TabControlExt;
using System.Runtime.InteropServices;

namespace BeldeRia.TPO.ViewModel
{
    /// <summary>
    /// Represents a ViewModel to AdvancedSettings Data
    /// </summary>
    [ComVisible(false)]
    public class TPOAdvancedVM : BaseViewModel, System.ComponentModel.IDataErrorInfo
    {
#region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public TPOAdvancedVM()
            : base()
        { }

#endregion Construction

#region Life Time

        /// <summary>
        /// intialize ViewModel
        /// </summary>
        /// <param name="advancedSettings">Interop object to AdvancedSettings</param>
        /// <param name="comObj">Com Object that notifies about data updates</param>
        public void Initialize(ref ITPOAdvancedSettings advancedSettings, ICOMUpdate comObj)
        {
            // Stays true for the whole build, so ApplyToContainer returns at once while child view
            // models are created and their IsOpen flags are set; it is reset just before the final
            // notification.
            this._isInitializeProgress = true;

            // A null comObj is allowed: no update handler is attached, and Dispose then has
            // nothing to unsubscribe.
            if (comObj != null)
            {
                this._comObj = comObj;
                // Each UpdateDataAction notification calls UpdateDataChange, which reloads only
                // the market profile section; Dispose removes this handler again.
                this._comObj.UpdateDataAction += this.UpdateDataChange;
            }

            // Only the reference is stored; the ref parameter is never reassigned, so the caller's
            // variable is unchanged. advancedSettings must be non-null, because its members are
            // dereferenced below without a check.
            this._advancedSettings = advancedSettings;

            // The CAS section is built from the market profile's CAS default content, not from a
            // top-level member of the settings object.
            this.CAS_Settings = new CASVMExt(_advancedSettings.MarketProfile.CAS.DefaultContent);
            // UIState holds the section flags as an int. For example, a value with only the
            // MPLetters and PointOfControl bits set opens just those two sections below.
            // getAllSettingsExpanded produces the same encoding when Dispose writes it back.
            SettingsExpandedType type = (SettingsExpandedType)this._advancedSettings.UIState;

            // Market profile must be built before the value area, open, close, point of control
            // and midpoint view models, because each of them receives it as a constructor
            // argument. Moving this line later would hand them the earlier value, which is null on
            // first use.
            this.MarketProfile_Settings = new MarketProfileVM(this, this._advancedSettings.MarketProfile);
            this.MarketProfile_Settings.IsOpenLetters = type.HasFlag(SettingsExpandedType.MPLetters);
            this.MarketProfile_Settings.IsOpenBlocks = type.HasFlag(SettingsExpandedType.MPBlocks);
            this.MarketProfile_Settings.IsOpenBars = type.HasFlag(SettingsExpandedType.MPBars);

            this.TPOCounts_Settings = new TPOCountsVM(this._advancedSettings.Counts);
            this.TPOCounts_Settings.IsOpen = type.HasFlag(SettingsExpandedType.TPOCounts);

            // Receives both value area sub-objects. ValueAreaExt may be null afterwards, so its
            // flag is applied only when it is present.
            this.ValueArea_Settings = new ValueAreaVM(this.MarketProfile_Settings, this._advancedSettings.ValueArea, this._advancedSettings.ValueArea2)
            {
                Name = TPOResource.TAB_ValueArea
            };
            this.ValueArea_Settings.IsOpen = type.HasFlag(SettingsExpandedType.ValueArea);
            if (this.ValueArea_Settings.ValueAreaExt != null)
                this.ValueArea_Settings.ValueAreaExt.IsOpen = type.HasFlag(SettingsExpandedType.ValueArea2);

            this.IBR_Settings = new IBRVM(this._advancedSettings.IBR);
            this.IBR_Settings.IsOpen = type.HasFlag(SettingsExpandedType.IBR);
            // Each of the four IBR extension panels has its own flag, and getAllSettingsExpanded
            // reads them back in the same way.
            this.IBR_Settings.IBRExt1.IsOpen = type.HasFlag(SettingsExpandedType.IBRExt1);
            this.IBR_Settings.IBRExt2.IsOpen = type.HasFlag(SettingsExpandedType.IBRExt2);
            this.IBR_Settings.IBRExt3.IsOpen = type.HasFlag(SettingsExpandedType.IBRExt3);
            this.IBR_Settings.IBRExt4.IsOpen = type.HasFlag(SettingsExpandedType.IBRExt4);

            this.VolumeProfile_Settings = new VolumeProfileVM(this._advancedSettings.VolumeProfile);
            this.VolumeProfile_Settings.IsOpen = type.HasFlag(SettingsExpandedType.VolumeProfile);

            this.OpenRange_Settings = new OpenRangeVM(this._advancedSettings.OR);
            this.OpenRange_Settings.IsOpen = type.HasFlag(SettingsExpandedType.OpenRange);

            // One OpenCloseVM type serves both sections: the first argument is true for the open
            // section and false for the close section.
            this.Open_Settings = new OpenCloseVM(true, this.MarketProfile_Settings, this._advancedSettings.Open);
            this.Open_Settings.IsOpen = type.HasFlag(SettingsExpandedType.Open);

            this.Close_Settings = new OpenCloseVM(false, this.MarketProfile_Settings, this._advancedSettings.Close);
            this.Close_Settings.IsOpen = type.HasFlag(SettingsExpandedType.Close);

            this.PointOfControl_Settings = new PointOfControlVM(this.MarketProfile_Settings, this._advancedSettings.POC);
            this.PointOfControl_Settings.IsOpen = type.HasFlag(SettingsExpandedType.PointOfControl);

            this.Midpoint_Settings = new MidpointVM(this.MarketProfile_Settings, this._advancedSettings.Midpoint);
            this.Midpoint_Settings.IsOpen = type.HasFlag(SettingsExpandedType.Midpoint);

            this.BaseStyle_Settings = new BaseStyleVM(this._advancedSettings.MarketProfile);
            this.BaseStyle_Settings.IsOpen = type.HasFlag(SettingsExpandedType.BaseStyle);

            this._isInitializeProgress = false;

            // Raised once, after all children exist, so bindings on All_Settings rebuild the list
            // with the new instances. Each setter above has already raised its own property
            // change.
            this.OnPropertyChanged(() => this.All_Settings);
        }

        /// <summary>
        /// Handler for the COM UpdateDataAction event. Only the market profile view model re-reads
        /// its data; the other sections keep what they loaded in Initialize.
        /// </summary>
        private void UpdateDataChange()
        {
            this.MarketProfile_Settings.ReInitData();
        }

#endregion Life Time

#region Hacks / Fakes

        /// <summary>
        /// Fake Initialize for WM_TOOLTIPBAR
        /// </summary>
        public void InitializeFake()
        {
            // Builds every section with null data so the view can render without a settings
            // object. No COM handler is attached and _advancedSettings stays null, so Dispose
            // skips the UIState save and the push.
            this.CAS_Settings = new CASVMExt();
            this.MarketProfile_Settings = new MarketProfileVM(this, null);
            this.TPOCounts_Settings = new TPOCountsVM(null);
            this.ValueArea_Settings = new ValueAreaVM(this.MarketProfile_Settings, null, null)
            {
                Name = TPOResource.TAB_ValueArea
            };
            // ValueAreaExt is created here explicitly, with its own tab name, whereas Initialize
            // leaves it to whatever ValueAreaVM sets up.
            this.ValueArea_Settings.ValueAreaExt = new ValueAreaVM(this.MarketProfile_Settings, null, null)
            {
                Name = TPOResource.TAB_ValueArea2
            };

            this.IBR_Settings = new IBRVM(null);

            this.VolumeProfile_Settings = new VolumeProfileVM(null);

            this.OpenRange_Settings = new OpenRangeVM(null);

            this.Open_Settings = new OpenCloseVM(true, this.MarketProfile_Settings, null);

            this.Close_Settings = new OpenCloseVM(false, this.MarketProfile_Settings, null);

            this.PointOfControl_Settings = new PointOfControlVM(this.MarketProfile_Settings, null);

            this.Midpoint_Settings = new MidpointVM(this.MarketProfile_Settings, null);

            this.BaseStyle_Settings = new BaseStyleVM(null);

            this.OnPropertyChanged(() => this.All_Settings);
        }
#endregion

#region Properties

        #region TorleLio internals

        /// <summary>
        /// Settings object set by Initialize. It is null before Initialize, after InitializeFake
        /// and after Dispose.
        /// </summary>
        private ITPOAdvancedSettings _advancedSettings { get; set; }

        private ISettingsRepository _settingsRepository;
        /// <summary>
        /// Casts the settings object to ISettingsRepository on first use and caches the result. It
        /// returns null while no settings object is set or when the object does not implement the
        /// interface, and Dispose then skips the push.
        /// </summary>
        private ISettingsRepository SettingsRepository
        {
            get
            {
                if (this._advancedSettings != null && this._settingsRepository == null)
                {
                    this._settingsRepository = this._advancedSettings as ISettingsRepository;
                }
                return _settingsRepository;
            }
        }

        #endregion TorleLio internals

        #region View (ViewModel)

        /// <summary>
        /// True only while Initialize runs; ApplyToContainer checks it.
        /// </summary>
        private bool _isInitializeProgress = false;

        #region All Settings

        /// <summary>
        /// Get all viemodels (like settings)
        /// </summary>
        public IEnumerable<ITPOBaseItem> All_Settings
        {
            // Builds a new array of the twelve section view models on each read, in this fixed
            // order. Entries are null until Initialize or InitializeFake has run, so callers such
            // as Dispose must check each item. Nested panels such as ValueAreaExt and the IBR
            // extensions are reached only through their parents.
            get
            {
                return new ITPOBaseItem[] 
                {
                    this.MarketProfile_Settings,
                    this.TPOCounts_Settings,
                    this.ValueArea_Settings,
                    this.IBR_Settings,
                    this.VolumeProfile_Settings,
                    this.OpenRange_Settings,
                    this.Open_Settings,
                    this.Close_Settings,
                    this.PointOfControl_Settings,
                    this.Midpoint_Settings,
                    this.CAS_Settings,
                    this.BaseStyle_Settings                    
                };
            }
        }

        #region CAS Settings

        private CASVMExt _CAS_Settings;

        /// <summary>
        /// Get or Set CAS SettingsModel
        /// </summary>
        public CASVMExt CAS_Settings
        {
            get { return _CAS_Settings; }
            // Like every section setter here, it raises a change for this property only.
            // All_Settings listeners are notified separately at the end of Initialize and
            // InitializeFake.
            set
            {
                _CAS_Settings = value;
                this.OnPropertyChanged(() => this.CAS_Settings);
            }
        }

        #endregion CAS Settings

        #region MarketProfile Settings

        private MarketProfileVM _MarketProfile_Settings;

        /// <summary>
        /// Get or Set MarketProfile SettingsModel
        /// </summary>
        public MarketProfileVM MarketProfile_Settings
        {
            get { return _MarketProfile_Settings; }
            set 
            { 
                _MarketProfile_Settings = value;
                this.OnPropertyChanged(() => this.MarketProfile_Settings);
            }
        }

        #endregion MarketProfile Settings

        #region TPOCounts Settings

        private TPOCountsVM _TPOCounts_Settings;

        /// <summary>
        /// Get or Set TPOCount SettingsModel
        /// </summary>
        public TPOCountsVM TPOCounts_Settings
        {
            get { return _TPOCounts_Settings; }
            set
            {
                _TPOCounts_Settings = value;
                this.OnPropertyChanged(() => this.TPOCounts_Settings);
            }
        }

        #endregion TPOCounts Settings

        #region ValueArea Settings

        private ValueAreaVM _ValueArea_Settings;

        /// <summary>
        /// Get or Set ValueArea SettingsModel
        /// </summary>
        public ValueAreaVM ValueArea_Settings
        {
            get { return _ValueArea_Settings; }
            set
            {
                _ValueArea_Settings = value;
                this.OnPropertyChanged(() => this.ValueArea_Settings);
            }
        }

        #endregion ValueArea Settings

        #region IBR Settings

        private IBRVM _IBRVM;

        /// <summary>
        /// Get or Set IBR SettingsModel
        /// </summary>
        public IBRVM IBR_Settings
        {
            get { return _IBRVM; }
            set 
            {
                _IBRVM = value;
                this.OnPropertyChanged(() => this.IBR_Settings);
            }
        }

        #endregion IBR Settings

        #region VolumeProfile Settings

        private VolumeProfileVM _VolumeProfile_Settings;

        /// <summary>
        /// Get or Set VolumeProfile SettingsModel
        /// </summary>
        public VolumeProfileVM VolumeProfile_Settings
        {
            get { return _VolumeProfile_Settings; }
            set
            {
                _VolumeProfile_Settings = value;
                this.OnPropertyChanged(() => this.VolumeProfile_Settings);
            }
        }

        #endregion VolumeProfile Settings

        #region OpenRange Settings

        private OpenRangeVM _OpenRange_Settings;

        /// <summary>
        /// Get or Set OpenRange SettingsModel
        /// </summary>
        public OpenRangeVM OpenRange_Settings
        {
            get { return _OpenRange_Settings; }
            set
            {
                _OpenRange_Settings = value;
                this.OnPropertyChanged(() => this.OpenRange_Settings);
            }
        }

        #endregion OpenRange Settings

        #region Open Settings

        private OpenCloseVM _Open_Settings;

        /// <summary>
        /// Get or Set _Open_Settings SettingsModel
        /// </summary>
        public OpenCloseVM Open_Settings
        {
            get { return _Open_Settings; }
            set
            {
                _Open_Settings = value;
                this.OnPropertyChanged(() => this.Open_Settings);
            }
        }

        #endregion Open Settings

        #region Close Settings

        private OpenCloseVM _Close_Settings;

        /// <summary>
        /// Get or Set _Close_Settings SettingsModel
        /// </summary>
        public OpenCloseVM Close_Settings
        {
            get { return _Close_Settings; }
            set
            {
                _Close_Settings = value;
                this.OnPropertyChanged(() => this.Close_Settings);
            }
        }

        #endregion Close Settings

        #region PointOfControl Settings

        private PointOfControlVM _PointOfControl_Settings;

        /// <summary>
        /// Get or Set PointOfControl SettingsModel
        /// </summary>
        public PointOfControlVM PointOfControl_Settings
        {
            get { return _PointOfControl_Settings; }
            set
            {
                _PointOfControl_Settings = value;
                this.OnPropertyChanged(() => this.PointOfControl_Settings);
            }
        }

        #endregion PointOfControl Settings

        #region Midpoint Settings

        private MidpointVM _Midpoint_Settings;

        /// <summary>
        /// Get or Set _Midpoint_Settings SettingsModel
        /// </summary>
        public MidpointVM Midpoint_Settings
        {
            get { return _Midpoint_Settings; }
            set
            {
                _Midpoint_Settings = value;
                this.OnPropertyChanged(() => this.Midpoint_Settings);
            }
        }

        #endregion Midpoint Settings

        #region BaseStyle Settings

        private BaseStyleVM _BaseStyle_Settings;

        /// <summary>
        /// Get or Set BaseStyle_Settings SettingsModel
        /// </summary>
        public BaseStyleVM BaseStyle_Settings
        {
            get { return this._BaseStyle_Settings; }
            set
            {
                this._BaseStyle_Settings = value;
                this.OnPropertyChanged(() => this.BaseStyle_Settings);
            }
        }

        #endregion BaseStyle Settings 
        
        #region Default Settings

        private bool _isDefault;

        /// <summary>
        /// Get / Set default or local Settings
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                this.OnPropertyChanged(() => this.IsDefault);
            }
        }


        #endregion Default Settings

        #endregion All Settings

        #endregion View (ViewModel)

        #region Internal

        /// <summary>
        /// Kept so Dispose can remove the UpdateDataChange handler; Dispose sets it to null
        /// afterwards.
        /// </summary>
        private ICOMUpdate _comObj;

        #endregion

        #region Delivery Errors

        /// <summary>
        /// Has any error?
        /// </summary>
        public bool HasError
        {
            // Recomputed through GetHasErrors on every read; nothing is cached.
            get { return this.GetHasErrors(); }
        }

        #endregion

        #endregion Properties

        #region Helper Methodes

        /// <summary>
        /// Hex From System.Windows.Media.Color
        /// </summary>
        /// <param name="c">Color</param>
        /// <returns>Hex String represent</returns>
        private static string HexConverter(System.Windows.Media.Color c)
        {
            // Writes each channel as two uppercase hex digits and drops alpha. For R=255, G=128,
            // B=0 the result is #FF8000.
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

#endregion Helper Methodes

        /// <summary>
        /// Apply ViewModel Data to containerView
        /// </summary>
        public void ApplyToContainer()
        {
            // Returns at once while Initialize is still building the sections.
            if (this._isInitializeProgress)
                return;
        }

        /// <summary>
        /// Get all Settings Expanded
        /// </summary>
        /// <returns>Enum of flags represent expanded settings</returns>
        private SettingsExpandedType getAllSettingsExpanded()
        {
            // Starts from None and ORs in one flag per open section; a null section or extension
            // adds nothing. Example: if only the market profile letters and the midpoint are open,
            // the result is MPLetters | Midpoint. Dispose stores this value as UIState, and
            // Initialize reads it back.
            SettingsExpandedType type = SettingsExpandedType.None;

            if (this.MarketProfile_Settings != null)
            {
                if (this.MarketProfile_Settings.IsOpenLetters)
                    type |= SettingsExpandedType.MPLetters;

                if (this.MarketProfile_Settings.IsOpenBlocks)
                    type |= SettingsExpandedType.MPBlocks;

                if (this.MarketProfile_Settings.IsOpenBars)
                    type |= SettingsExpandedType.MPBars;
            }

            if (this.TPOCounts_Settings != null && this.TPOCounts_Settings.IsOpen)
                type |= SettingsExpandedType.TPOCounts;

            if (this.ValueArea_Settings != null)
            {
                if (this.ValueArea_Settings.IsOpen)
                    type |= SettingsExpandedType.ValueArea;

                // The second value area panel is nested in the first section but has its own flag.
                if (this.ValueArea_Settings.ValueAreaExt != null && this.ValueArea_Settings.ValueAreaExt.IsOpen)
                    type |= SettingsExpandedType.ValueArea2;
            }

            if (this.IBR_Settings != null)
            {
                if (this.IBR_Settings.IsOpen)
                    type |= SettingsExpandedType.IBR;

                if (this.IBR_Settings.IBRExt1 != null && this.IBR_Settings.IBRExt1.IsOpen)
                    type |= SettingsExpandedType.IBRExt1;
                if (this.IBR_Settings.IBRExt2 != null && this.IBR_Settings.IBRExt2.IsOpen)
                    type |= SettingsExpandedType.IBRExt2;
                if (this.IBR_Settings.IBRExt3 != null && this.IBR_Settings.IBRExt3.IsOpen)
                    type |= SettingsExpandedType.IBRExt3;
                if (this.IBR_Settings.IBRExt4 != null && this.IBR_Settings.IBRExt4.IsOpen)
                    type |= SettingsExpandedType.IBRExt4;
            }

            if (this.VolumeProfile_Settings != null && this.VolumeProfile_Settings.IsOpen)
                type |= SettingsExpandedType.VolumeProfile;

            if (this.OpenRange_Settings != null && this.OpenRange_Settings.IsOpen)
                type |= SettingsExpandedType.OpenRange;

            if (this.Open_Settings != null && this.Open_Settings.IsOpen)
                type |= SettingsExpandedType.Open;

            if (this.Close_Settings != null && this.Close_Settings.IsOpen)
                type |= SettingsExpandedType.Close;

            if (this.PointOfControl_Settings != null && this.PointOfControl_Settings.IsOpen)
                type |= SettingsExpandedType.PointOfControl;

            if (this.Midpoint_Settings != null && this.Midpoint_Settings.IsOpen)
                type |= SettingsExpandedType.Midpoint;

            if (this.BaseStyle_Settings != null && this.BaseStyle_Settings.IsOpen)
                type |= SettingsExpandedType.BaseStyle;

            return type;
        }

#region IDataErrorInfo Members

        /// <summary>
        /// Get The only one errors for all properties
        /// </summary>
        public string Error
        {
            // Always the empty string, so no object-level error is reported.
            get { return ""; }
        }

        /// <summary>
        /// Get Error message for column name
        /// </summary>
        /// <param name="columnName">column name</param>
        /// <returns>Error message</returns>
        public string this[string columnName]
        {
            get
            {
                // Every column name yields an empty message, so no property is reported invalid.
                string result = string.Empty;

                return result;
            }
        }

        public bool GetHasErrors()
        {
            // The indexer is called for each name in this list, and any non-blank message counts
            // as an error. With an empty list, Any returns false, so HasError is false.
            string[] validatedProperties = new string[] { };
            return validatedProperties
                .Any(str => !string.IsNullOrWhiteSpace(this[str]));
        }

#endregion IDataErrorInfo Members        

#region IDisposable Members

        /// <summary>
        /// Disposable AdvancedSettingsVM
        /// </summary>
        public override void Dispose()
        {
            // The UI state is saved and pushed first, while the COM reference is still live; both
            // references are released at the end of this method. A second Dispose skips this block
            // because _advancedSettings is null by then.
            if (this._advancedSettings != null && SettingsRepository != null)
            {
                // Packs the currently open sections into the int so the next Initialize reopens
                // them.
                this._advancedSettings.UIState = (int)this.getAllSettingsExpanded();
                SettingsRepository.Push();
            }

            if (this._comObj != null)
            {
                // Unsubscribing before the children are disposed stops the COM object from calling
                // ReInitData on a disposed market profile.
                this._comObj.UpdateDataAction -= this.UpdateDataChange;
                this._comObj = null;
            }

            // Null entries are skipped; they occur when neither Initialize nor InitializeFake has
            // run.
            foreach (var item in this.All_Settings)
            {
                if (item != null)
                    item.Dispose();
            }

            // When the cast in SettingsRepository returned the same object as the settings
            // reference, releasing both would release one reference twice, so the repository is
            // released only when it is a distinct object.
            if (!ReferenceEquals(_settingsRepository, _advancedSettings)) COMUtils.ReleaseComRef(_settingsRepository);
            COMUtils.ReleaseComRef(_advancedSettings);
            // Cleared so that a later Dispose call finds no settings object and skips the save and
            // push.
            this._advancedSettings = null;
            
        }

#endregion IDisposable Members
    }
}
