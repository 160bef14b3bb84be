/*
 * Keeps the editable list of robustness criteria for the optimizer wizard, loads and saves it as
 * JSON, and pushes the selected criteria to the walk-forward or matrix optimizer. Construction
 * calls Init(bool), which moves data from older folders, builds the catalogue of built-in
 * criteria, seeds defaults and merges saved criteria over them. Init(ref IOptimizeManager) must
 * run before ActivateFromWizard or SaveToContainer, because the optimizer interfaces are cast from
 * that manager and cached. Named settings files live in RobustnessDataPath and are tracked in a
 * name list that the save, load, remove and rename operations keep in step by hand. Dispose
 * auto-saves the list when enabled and then releases the cached COM references.
 */
#region References

using OptimizeManager.interop;
using ORWizard.Enums;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;
using ORWizard.Robustness.Model;
using ORWizard.Robustness.Model.SerializeModel;
using ORWizard.Robustness.View;
using ORWizard.View;
using ORWizard.ViewModel;
using ProductPathInfo;
using BrineLia;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Input;

#endregion

namespace ORWizard.Robustness.ViewModel
{
    public class RobustnessManager : BaseViewModel
    {
        #region .ctor
        /// <summary>
        /// Full path of the auto-saved criteria file in the per-user application data folder. The
        /// constant it uses is declared below, which a const allows.
        /// </summary>
        private string _fileNameCriterionsPath = Path.Combine(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, fileNameCriterions);
        const string fileNameCriterions = "RobustnessUserCriterions.json";

        /// <summary>
        /// Controls whether Dispose writes the list back to the auto-save file. It is true unless a
        /// constructor passes false; the string-format constructor defaults it to false.
        /// </summary>
        private bool _isSaveAuto = true;

        public RobustnessManager()
            : base(null)
        {
            Init(true);
        }

        public RobustnessManager(bool isCriterionChanged)
            : base(null)
        {
            IsCriterionChanged = isCriterionChanged;
            Init(true);
        }

        public RobustnessManager(bool isLoad, bool isCriterionChanged, bool isSaveAuto = true)
            : base(null)
        {
            IsCriterionChanged = isCriterionChanged;
            _isSaveAuto = isSaveAuto;
            Init(isLoad);
        }

        /// <summary>
        /// Loads the auto-save file only when isLoadSaved is true, then merges the given JSON over
        /// the result. The string load clears the list first only when nothing was loaded from file
        /// and IsCriterionChanged is also true, because Load(Stream) needs both flags to clear.
        /// </summary>
        public RobustnessManager(string strFormat, bool isLoadSaved, bool isClearOldSelected, bool isCriterionChanged, bool isSaveAuto = false)
            : base(null)
        {
            IsCriterionChanged = isCriterionChanged;
            _isSaveAuto = isSaveAuto;
            Init(isLoadSaved);
            LoadByStringFormat(strFormat, !isLoadSaved, isClearOldSelected);
        }

        /// <summary>
        /// Shared set-up for every constructor. The order matters: old data is moved first so that
        /// Load reads from the new location, and the collection handler is attached before defaults
        /// are added so that each default is wired for change relay.
        /// </summary>
        private void Init(bool isLoad)
        {
            string directoryPathOld = String.Format("{0}\\{1}\\", ProductPathInfo.ProductPathInfo.ProductCommonApplicationDataPath, "Robustness");
            string fileNamePathOld = Path.Combine(ProductPathInfo.ProductPathInfo.ProductCommonApplicationDataPath, fileNameCriterions);

            // Moves the older Robustness folder from common application data to
            // RobustnessDataPath, but only when the new folder does not exist yet. The old folder
            // is deleted only if the copy reports success, and errors are traced instead of
            // thrown.
            if (!Directory.Exists(ProductPathInfo.ProductPathInfo.RobustnessDataPath) && Directory.Exists(directoryPathOld))
            {
                try
                {
                    if (FileHelper.DirectoryCopy(directoryPathOld, ProductPathInfo.ProductPathInfo.RobustnessDataPath, true))
                    {
                        //Remove old directory
                        Directory.Delete(directoryPathOld, true);
                    }
                }
                catch (Exception exc)
                {
                    Trace.TraceError(exc.Message);
                }
            }

            // Moves the older auto-save file in the same way. The copy is given access rights
            // before the original is deleted, so the data is not lost if the delete fails.
            if (!File.Exists(_fileNameCriterionsPath) && File.Exists(fileNamePathOld))
            {
                try
                {
                    File.Copy(fileNamePathOld, _fileNameCriterionsPath);
                    FileHelper.GrantAccess(_fileNameCriterionsPath, true, false, false);
                    File.Delete(fileNamePathOld);
                }
                catch (Exception exс)
                {
                    Trace.TraceError(exс.Message);
                }
            }

            _allCriterions = new List<RobustnessBaseCriterion>();

            // Builds the catalogue from every ERobustnessCriterion value. A criterion is left out
            // when it has no operands, so AllCriterions holds only criteria that a user can
            // configure.
            foreach (ERobustnessCriterion criterion in Enum.GetValues(typeof(ERobustnessCriterion)))
            {
                var rCriterion = RobustnessBaseCriterion.GetCriterion(criterion);
                if (rCriterion.Operands.Any())
                {
                    _allCriterions.Add(rCriterion);
                }
            }

            AllUserCriterions = new ObservableCollection<RobustnessUserCriterion>();
            AllUserCriterions.CollectionChanged += AllUserCriterions_CollectionChanged;

            // The collection was created just above and is always empty here, so defaults are
            // seeded whenever IsCriterionChanged is false. A later Load then merges saved entries
            // over them, replacing any default whose description matches.
            if (!IsCriterionChanged)
            {
                if (AllUserCriterions == null || AllUserCriterions.Count == 0)
                {
                    initDef();
                }
            }
            if (isLoad)
            {
                Load(_fileNameCriterionsPath);
            }
        }

        /// <summary>
        /// When true, a criterion's property changes are relayed only if that criterion is selected
        /// or the change is to IsSelected itself.
        /// </summary>
        public bool IsOnChangeActiveOnly = true;

        #endregion

        #region Properties

        private OptimizeManager.interop.IOptAlgorithmProps _iOptAlgProps;
        /// <summary>
        /// Lazily cast from IOptManager and cached. A null manager gives null here, which the
        /// callers check before they use it.
        /// </summary>
        private OptimizeManager.interop.IOptAlgorithmProps IOptAlgProps
        {
            get
            {
                if (_iOptAlgProps == null)
                {
                    _iOptAlgProps = this.IOptManager as OptimizeManager.interop.IOptAlgorithmProps;
                }
                return _iOptAlgProps;
            }
        }

        private OptimizeManager.interop.IWFOptimizer _iWFOpt;
        /// <summary>
        /// Lazily cached like IOptAlgProps, but it dereferences IOptManager directly, so Init(ref
        /// IOptimizeManager) must have set a manager before this is read.
        /// </summary>
        private OptimizeManager.interop.IWFOptimizer IWFOpt
        {
            get
            {
                if (_iWFOpt == null)
                {
                    _iWFOpt = IOptManager.WFOptimizer as OptimizeManager.interop.IWFOptimizer;
                }
                return _iWFOpt;
            }
        }
        private OptimizeManager.interop.IMOOptimizer _iMOOpt;
        private OptimizeManager.interop.IMOOptimizer IMOOpt
        {
            get
            {
                if (_iMOOpt == null)
                {
                    _iMOOpt = IOptManager.MOOptimizer as OptimizeManager.interop.IMOOptimizer;
                }
                return _iMOOpt;
            }
        }

        private OptimizeManager.interop.IOptimizeManager IOptManager { get; set; }

        private List<RobustnessBaseCriterion> _allCriterions;
        public IEnumerable<RobustnessBaseCriterion> AllCriterions
        {
            get
            {
                return _allCriterions;
            }
        }

        /// <summary>
        /// The master list that all the filtered views below and all the save paths read. Items are
        /// wired to RobustnessUserCriterion_PropertyChanged as they are added.
        /// </summary>
        public ObservableCollection<RobustnessUserCriterion> AllUserCriterions { get; set; }

        /// <summary>
        /// These LINQ views are evaluated afresh on each read. Callers that change IsView or
        /// IsSelected raise the matching property name so that bindings read them again.
        /// </summary>
        public IEnumerable<RobustnessUserCriterion> AllUserCriterionsIsView
        {
            get
            {
                return AllUserCriterions.Where(c => c.IsView);
            }
        }

        public IEnumerable<RobustnessUserCriterion> AllUserCriterionsIsNotView
        {
            get
            {
                return AllUserCriterions.Where(c => !c.IsView);
            }
        }

        public IEnumerable<RobustnessUserCriterion> AllUserCriterionsIsSelected
        {
            get
            {
                // Only criteria that are both visible and selected count as active.
                // SaveToContainer sends exactly this set to the optimizer.
                return AllUserCriterions.Where(c => c.IsView && c.IsSelected);
            }
        }

        private RobustnessUserCriterion _allUserCriterionsSelected;
        public RobustnessUserCriterion AllUserCriterionsSelected
        {
            get
            {
                return _allUserCriterionsSelected;
            }
            set
            {
                _allUserCriterionsSelected = value;
                // IsAllUserCriterionsSelected is derived from this value, so both names are raised
                // on every set.
                OnPropertyChanged(() => IsAllUserCriterionsSelected);
                OnPropertyChanged(() => AllUserCriterionsSelected);
            }
        }

        private bool _isOpenPopupCriterions;
        public bool IsOpenPopupCriterions
        {
            get
            {
                return _isOpenPopupCriterions;
            }
            set
            {
                // Refreshes the list of hidden criteria just before the popup opens, so it shows
                // whatever was hidden since the last time it was shown.
                if (value)
                {
                    OnPropertyChanged(() => AllUserCriterionsIsNotView);
                }
                _isOpenPopupCriterions = value;
                OnPropertyChanged(() => IsOpenPopupCriterions);
            }
        }

        private RobustnessUserCriterion _allUserCriterionsIsViewSelected;
        public RobustnessUserCriterion AllUserCriterionsIsViewSelected
        {
            get
            {
                return _allUserCriterionsIsViewSelected;
            }
            set
            {
                _allUserCriterionsIsViewSelected = value;
                OnPropertyChanged(() => AllUserCriterionsIsViewSelected);
            }
        }

        /// <summary>
        /// The getter always returns null, so the popup list never keeps a selection and each pick
        /// fires the setter. A non-null pick makes that criterion visible, closes the popup and
        /// refreshes the visible list.
        /// </summary>
        public RobustnessUserCriterion AllUserCriterionsIsNotViewSelected
        {
            get
            {
                return null;
            }
            set
            {
                if (value != null)
                {
                    value.IsView = true;
                    IsOpenPopupCriterions = false;
                    OnPropertyChanged(() => AllUserCriterionsIsView);
                }
                OnPropertyChanged(() => AllUserCriterionsIsNotViewSelected);
            }
        }

        public bool IsAllUserCriterionsSelected
        {
            get
            {
                return AllUserCriterionsSelected != null;
            }
        }

        /// <summary>
        /// Set while settings are being loaded from the optimizer, so that SaveToContainer does not
        /// write a half-loaded list back into it.
        /// </summary>
        private bool _isInitialization;

        private bool _isCriterionChanged;
        public bool IsCriterionChanged
        {
            get
            {
                return _isCriterionChanged;
            }
            set
            {
                _isCriterionChanged = value;
                OnPropertyChanged(() => IsCriterionChanged);
            }
        }

        private List<string> _lSettings;
        /// <summary>
        /// The names of the .json files in RobustnessDataPath, without extension, scanned only on
        /// first read. After that the list is kept in step by the save-as, remove and rename code
        /// rather than by rescanning, and it is empty if the folder is missing.
        /// </summary>
        public IEnumerable<string> LSettings
        {
            get
            {
                if (_lSettings == null)
                {
                    _lSettings = new List<string>();
                    if (Directory.Exists(ProductPathInfo.ProductPathInfo.RobustnessDataPath))
                    {
                        _lSettings.AddRange(
                            Directory.GetFiles(ProductPathInfo.ProductPathInfo.RobustnessDataPath)
                            .Where(f => Path.GetExtension(f) == ".json")
                            .Select(f => Path.GetFileNameWithoutExtension(f))
                            .ToArray()
                            );
                    }
                    OnPropertyChanged(() => IsLoadedSettingsAny);
                }
                return _lSettings;
            }
        }

        /// <summary>
        /// Index into _lSettings, where -1 means no named settings are selected. Every name shown
        /// to the user is derived from it, so the setter raises all of those properties.
        /// </summary>
        private int _selectedLoadedSettings = -1;
        public int SelectedLoadedSettings
        {
            get
            {
                return _selectedLoadedSettings;
            }
            set
            {
                _selectedLoadedSettings = value;
                OnPropertyChanged(() => SelectedLoadedSettings);
                OnPropertyChanged(() => IsSelectedLoadedSettings);
                OnPropertyChanged(() => NameSaveSelectedLoadedSettings);

                OnPropertyChanged(() => NameSelectedLoadedSettings);
            }
        }

        public bool IsSelectedLoadedSettings
        {
            get
            {
                return SelectedLoadedSettings > -1;
            }
        }

        public bool IsLoadedSettingsAny
        {
            get
            {
                return LSettings.Any();
            }
        }

        /// <summary>
        /// The caption is capped at 30 characters. For example, a 35-character text keeps its first
        /// 27 characters and gets "..." added, which gives 30.
        /// </summary>
        public string NameSaveSelectedLoadedSettings
        {
            get
            {
                var str = String.Format("{0} {1}", Properties.Resources.Save, NameSelectedLoadedSettings);
                if (str.Length > 30)
                {
                    str = str.Substring(0, 27) + "...";
                }
                return str;
            }
        }

        /// <summary>
        /// Reads _lSettings directly, so it relies on LSettings having filled the list before any
        /// index above -1 was set.
        /// </summary>
        public string NameSelectedLoadedSettings
        {
            get
            {
                if (SelectedLoadedSettings > -1)
                {
                    return _lSettings[SelectedLoadedSettings];
                }
                return "";
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Attaches the optimizer manager and loads the robustness settings that each optimizer
        /// already holds, walk-forward first and then matrix. Both are merged without clearing, so
        /// matrix entries replace walk-forward entries that have the same description. The manager
        /// passed in should not be null, because IWFOpt dereferences it.
        /// </summary>
        public void Init(ref IOptimizeManager iOptManager)
        {
            _isInitialization = true;

            IOptManager = iOptManager;

            if (IWFOpt != null && !String.IsNullOrWhiteSpace(IWFOpt.RobustnessSettings))
            {
                LoadByStringFormat(IWFOpt.RobustnessSettings, false, false);
            }

            if (IMOOpt != null && !String.IsNullOrWhiteSpace(IMOOpt.RobustnessSettings))
            {
                LoadByStringFormat(IMOOpt.RobustnessSettings, false, false);
            }
            _isInitialization = false;
        }

        /// <summary>
        /// Reloads only the settings of the current optimization type and unselects the existing
        /// criteria first, so the selection ends up matching what that optimizer stored. Any other
        /// optimization type leaves the list unchanged.
        /// </summary>
        public void ActivateFromWizard()
        {

            _isInitialization = true;
            if (IOptAlgProps != null)
            {
                switch (IOptAlgProps.OptimizationType)
                {
                    case EOptimizationType.eOT_WalkForward:
                        if (IWFOpt != null && !string.IsNullOrWhiteSpace(IWFOpt.RobustnessSettings))
                        {
                            LoadByStringFormat(IWFOpt.RobustnessSettings, false, true);
                        }
                        break;
                    case EOptimizationType.eOT_Matrix:
                        if (IMOOpt != null && !string.IsNullOrWhiteSpace(IMOOpt.RobustnessSettings))
                        {
                            LoadByStringFormat(IMOOpt.RobustnessSettings, false, true);
                        }
                        break;
                }
            }

            _isInitialization = false;
        }

        #endregion

        #region Public COmmands

        public ICommand RbustnessConstructorView
        {
            get
            {
                // The command parameter is taken as the owner window. The selection is cleared so
                // the editor opens with no criterion picked, and the dialog binds to this same
                // manager, so edits are applied directly.
                return new BaseCommand(win =>
                {
                    AllUserCriterionsSelected = null;

                    var view = new RobustnessView() { DataContext = this, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = win as Window };

                    view.ShowDialog();
                });
            }
        }

        public ICommand RobustnessRemoveCommand
        {
            get
            {
                // Deletes the criterion for good: it is disposed, and removing it from the
                // collection triggers the handler that detaches its change relay.
                return new BaseCommand(x =>
                {
                    var rCr = x as RobustnessUserCriterion;
                    if (rCr != null)
                    {
                        rCr.Dispose();
                        AllUserCriterions.Remove(rCr);
                        OnPropertyChanged(() => AllUserCriterionsIsView);
                    }
                });
            }
        }

        public ICommand RobustnessRemoveViewCommand
        {
            get
            {
                // Hides the criterion instead of deleting it and also unselects it, so a hidden
                // criterion is never sent to the optimizer.
                return new BaseCommand(x =>
                {
                    var rCr = x as RobustnessUserCriterion;
                    if (rCr != null)
                    {
                        rCr.IsSelected = false;
                        rCr.IsView = false;

                        OnPropertyChanged(() => AllUserCriterionsIsView);
                    }
                });
            }
        }

        public ICommand RobustnessPopupCloseCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    IsOpenPopupCriterions = false;
                });
            }
        }

        public ICommand RobustnessPopupOpenCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    IsOpenPopupCriterions = true;
                });
            }
        }

        public ICommand RobustnessNewCriterionCommand
        {
            get
            {
                // Finds a description not yet in use, comparing with spaces removed. If
                // "Robustness Criterion" and "Robustness Criterion 1" already exist, x goes to 1
                // and then 2, and the result is "Robustness Criterion 2". The new entry is then
                // selected for editing.
                return new BaseCommand(() =>
                {
                    const string NewDesc = "Robustness Criterion";

                    string newDesc = NewDesc;
                    var x = 0;
                    while (AllUserCriterions.Any(cr => cr.Description.Replace(" ", "") == newDesc.Replace(" ", "")))
                    {
                        x++;
                        newDesc = String.Format("{0} {1}", NewDesc, x);
                    }

                    AllUserCriterions.Add(new RobustnessUserCriterion() { Description = newDesc });

                    AllUserCriterionsSelected = AllUserCriterions.Last();

                });
            }
        }

        public ICommand RobustnessSaveSettingsAsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    // Reading LSettings here also fills _lSettings, which the Add call below
                    // relies on. Only a dialog result of true saves anything.
                    var dlg = new RobustnessSaveDialogView(MakeDefaultFileName(), LSettings.ToList()) { Title = Properties.Resources.RobustnessSettings };
                    dlg.Owner = x as Window;

                    bool? dResult = dlg.ShowDialog();

                    if (dResult == true)
                    {
                        if (!Directory.Exists(ProductPathInfo.ProductPathInfo.RobustnessDataPath))
                        {
                            Directory.CreateDirectory(ProductPathInfo.ProductPathInfo.RobustnessDataPath);
                            FileHelper.GrantAccess(ProductPathInfo.ProductPathInfo.RobustnessDataPath, true, false, false);
                        }

                        // Writes the whole list, hidden and unselected criteria included, under
                        // the chosen name. The name is then appended and made the current
                        // selection.
                        Save(Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, String.Format("{0}.json", dlg.SettingsName)));

                        _lSettings.Add(dlg.SettingsName);
                        SelectedLoadedSettings = _lSettings.Count - 1;

                        OnPropertyChanged(() => LSettings);
                        OnPropertyChanged(() => IsLoadedSettingsAny);
                    }


                });
            }
        }

        public ICommand RobustnessSaveSettingsCommand
        {
            get
            {
                return new BaseCommand(() =>
                {
                    // Overwrites the file of the selected named settings and does nothing when no
                    // valid index is selected.
                    if (SelectedLoadedSettings > -1 && SelectedLoadedSettings < _lSettings.Count)
                    {
                        Save(Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, String.Format("{0}.json", _lSettings[SelectedLoadedSettings])));
                    }
                });
            }
        }

        public ICommand RobustnessLoadSettingsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    // The dialog binds to this manager and starts at the current selection. On
                    // confirm, its index becomes the selection and the matching file is merged in
                    // through Load(string).
                    var dlg = new RobustnessSettingsView() { Title = Properties.Resources.RobustnessSettings, DataContext = this, SettingsSelectedIndex = SelectedLoadedSettings, IsSelectedLoadedSettings = SelectedLoadedSettings > -1 };
                    dlg.Owner = x as Window;

                    bool? dResult = dlg.ShowDialog();

                    if (dResult == true)
                    {
                        SelectedLoadedSettings = dlg.SettingsSelectedIndex;

                        string path = Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, String.Format("{0}.json", NameSelectedLoadedSettings));

                        Load(path);
                    }


                });
            }
        }

        public ICommand RobustnessRemoveSettingsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    // The parameter is a settings name. Names not in the list are ignored, and a
                    // failed delete is swallowed, so the name is still taken off the list.
                    if (x != null && !string.IsNullOrWhiteSpace(x.ToString()))
                    {
                        string str = x.ToString();
                        var index = _lSettings.IndexOf(str);
                        if (index > -1)
                        {
                            string path = Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, String.Format("{0}.json", str));
                            if (File.Exists(path))
                            {
                                try
                                {
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                }
                                catch { }
                            }
                            _lSettings.RemoveAt(index);

                            // Keeps the selection pointing at the same name after the removal. If
                            // index 3 is selected and index 1 is removed, the selection becomes 2.
                            // Removing the selected entry clears the selection.
                            if (SelectedLoadedSettings == index)
                            {
                                SelectedLoadedSettings = -1;
                            }
                            else if (SelectedLoadedSettings > index)
                            {
                                SelectedLoadedSettings--;
                            }

                            OnPropertyChanged(() => LSettings);
                            OnPropertyChanged(() => IsLoadedSettingsAny);

                        }
                    }
                });
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Merges serialized criteria into AllUserCriterions and returns false on any error.
        /// Deserializing comes before clearing, so malformed JSON leaves the list untouched. An
        /// error part way through the merge keeps the entries merged so far.
        /// </summary>
        private bool Load(Stream stream, bool isClear, bool isClearOldSelected)
        {
            if (stream == null)
            {
                return false;
            }

            try
            {

                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(RobustnessUserCriterionSerialize[]));
                var list = (RobustnessUserCriterionSerialize[])json.ReadObject(stream);

                // Clearing needs both the caller's request and IsCriterionChanged. Otherwise the
                // loaded entries are merged over the existing ones by description.
                if (isClear && IsCriterionChanged)
                {
                    AllUserCriterions.Clear();
                }

                if (isClearOldSelected)
                {
                    foreach (var cr in AllUserCriterions)
                    {
                        cr.IsSelected = false;
                    }
                }

                foreach (var criterion in list)
                {
                    var rCriterion = RobustnessBaseCriterion.GetCriterion(criterion.Criterion);
                    // Maps the stored operand onto a fresh operand of the built-in criterion. It
                    // must have the same operand kind, the same IsAll flag and the same number of
                    // parameters, and each stored parameter must match one of them by
                    // CompareSerialize. A stored criterion with no such operand is skipped.
                    var ops = rCriterion.Operands.Where(o => o.Operand == criterion.Operand.Operand && o.IsAll == criterion.Operand.IsAll && o.Params.Count() == criterion.Operand.Params.Count() && criterion.Operand.Params.All(p => o.Params.Any(p2 => p2.CompareSerialize(p))));

                    var ruserCriterion = new RobustnessUserCriterion()
                    {
                        Criterion = criterion.Criterion,
                        CreatedTime = criterion.CreatedTime,
                        Description = criterion.Description,
                        IsSelected = criterion.IsSelected,
                        IsView = criterion.IsView
                    };

                    if (ops.Any())
                    {
                        var op = ops.FirstOrDefault();
                        var paras = op.Params.Count();
                        // Copies the user's values by position, which assumes the stored parameter
                        // order matches the order of the built-in parameters.
                        for (int i = 0; i < paras; i++)
                        {
                            var para = op.Params.ElementAt(i);
                            var paraSer = criterion.Operand.Params.ElementAt(i);

                            para.OperationIndexSelected = paraSer.OperationIndexSelected;
                            para.Value = paraSer.Value;
                        }


                        // indexParam is the position that Save recorded for the selected
                        // parameter.
                        op.SelectedParam = op.Params.ElementAt(criterion.Operand.indexParam);

                        ruserCriterion.Operand = op;

                        // Matches by description with spaces ignored, so "A B" and "AB" count as
                        // the same. Entries merged earlier in this loop take part in the match.
                        // More than one match makes SingleOrDefault throw, which ends the load
                        // with false.
                        var ruscr = AllUserCriterions.SingleOrDefault(cr => cr.Description.Replace(" ", "") == ruserCriterion.Description.Replace(" ", ""));

                        int index = AllUserCriterions.Count;
                        if (ruscr != null)
                        {
                            // When IsCriterionChanged is set and the creation stamps differ, both
                            // entries are kept and each gets a " Created:" suffix so they can be
                            // told apart. The new one is appended at the end. In every other case
                            // the new entry replaces the old one at the same position.
                            if (IsCriterionChanged && String.Format("{0} {1}{2}", ruscr.CreatedTime.ToShortDateString(), ruscr.CreatedTime.ToLongTimeString(), ruscr.CreatedTime.Millisecond) != String.Format("{0} {1}{2}", ruserCriterion.CreatedTime.ToShortDateString(), ruserCriterion.CreatedTime.ToLongTimeString(), ruserCriterion.CreatedTime.Millisecond))
                            {
                                ruscr.Description += String.Format(" Created: {0} {1}:{2}", ruscr.CreatedTime.ToShortDateString(), ruscr.CreatedTime.ToLongTimeString(), ruscr.CreatedTime.Millisecond);
                                ruserCriterion.Description += String.Format(" Created: {0} {1}:{2}", ruserCriterion.CreatedTime.ToShortDateString(), ruserCriterion.CreatedTime.ToLongTimeString(), ruserCriterion.CreatedTime.Millisecond);
                            }
                            else
                            {
                                index = AllUserCriterions.IndexOf(ruscr);
                                AllUserCriterions.Remove(ruscr);
                            }
                        }

                        try
                        {
                            // Carries the Min and Max limits of the existing entry over to the
                            // loaded one when both have the same number of parameters. This keeps
                            // the current ranges instead of the ones that were stored.
                            if (ruscr != null && ruscr.Operand.Params.Count() == ruserCriterion.Operand.Params.Count())
                            {
                                for (int ix = 0; ix < ruserCriterion.Operand.Params.Count(); ix++)
                                {
                                    ruserCriterion.Operand.Params.ElementAt(ix).Min = ruscr.Operand.Params.ElementAt(ix).Min;
                                    ruserCriterion.Operand.Params.ElementAt(ix).Max = ruscr.Operand.Params.ElementAt(ix).Max;
                                }
                            }
                        }
                        catch(Exception exc)
                        {
                            Trace.TraceError("Load {0}", exc.Message);
                        }

                        AllUserCriterions.Insert(index, ruserCriterion);
                    }
                }

                OnPropertyChanged(() => AllUserCriterionsIsNotView);
                OnPropertyChanged(() => AllUserCriterionsIsView);

            }
            catch (Exception exc)
            {
                Trace.TraceError("{0}\r{1}", exc.Message, exc.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses IsCriterionChanged as the clear flag. If the file cannot be parsed, or if it is
        /// missing while IsCriterionChanged is set, the list is reset to the built-in defaults.
        /// </summary>
        private void Load(string path)
        {
            if (File.Exists(path))
            {
                using (var fStream = new FileStream(path, FileMode.Open))
                {
                    if (!Load(fStream, IsCriterionChanged, false))
                    {
                        initDef();
                    }
                }
            }
            else
            {
                if (IsCriterionChanged)
                {
                    initDef();
                }
            }
        }

        /// <summary>
        /// Writes the text as UTF-8, the StreamWriter default, and rewinds so that the JSON reader
        /// starts at the beginning. Blank input returns false without touching the list.
        /// </summary>
        public bool LoadByStringFormat(string str, bool isClear, bool isClearOldSelected)
        {
            if (!String.IsNullOrWhiteSpace(str))
            {
                var ms = new MemoryStream();
                var sw = new StreamWriter(ms);
                sw.Write(str);
                sw.Flush();
                ms.Position = 0;

                return Load(ms, isClear, isClearOldSelected);
            }
            return false;
        }

        /// <summary>
        /// Replaces the whole list with the built-in defaults. Each default is wired for change
        /// relay through the collection handler.
        /// </summary>
        private void initDef()
        {
            AllUserCriterions.Clear();

            var defaultCriterion = GetDefaultUserCriterion();

            foreach (var cr in defaultCriterion)
            {
                AllUserCriterions.Add(cr);
            }

            OnPropertyChanged(() => AllUserCriterionsIsNotView);
            OnPropertyChanged(() => AllUserCriterionsIsView);
        }

        /// <summary>
        /// Builds ten visible, unselected defaults, each using the first operand of a freshly
        /// created built-in criterion. The two SingleRunContribution entries differ only in which
        /// input parameter they select, and Single throws unless exactly one parameter has that
        /// input.
        /// </summary>
        private List<RobustnessUserCriterion> GetDefaultUserCriterion()
        {
            var list = new List<RobustnessUserCriterion>();

            var cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.StrategyNetProfit);

            var ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_TotalProfit,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 5000;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.ProfitFactor);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_ProfitFactor,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 3;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.NumOfProfitableRuns);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_NumOfProfitableRuns,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 60;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.SingleRunContribution);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_SingleRunContribution_TotalProfit,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.Single(p => p.Input == ERobustnessInput.TotalProfit);
            ur.Operand.SelectedParam.Value = 20;
            ur.Operand.SelectedParam.OperationIndexSelected = 0;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.SingleRunContribution);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_SingleRunContribution_ProfitableRunTotal,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.Single(p => p.Input == ERobustnessInput.ProfitableRunTotal);
            ur.Operand.SelectedParam.Value = 20;
            ur.Operand.SelectedParam.OperationIndexSelected = 0;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.MaxDrawDown);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_MaxDrawDown,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 500;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.MaxDDAnySingleRun);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_MaxDDAnySingleRun,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 30;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.NumberOfTrades);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_NumberOfTrades,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 30;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.Efficiency);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_Robustness,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 60;
            list.Add(ur);

            cr = RobustnessBaseCriterion.GetCriterion(ERobustnessCriterion.CustomFitnessFunction);
            ur = new RobustnessUserCriterion()
            {
                Criterion = cr.ECriterion,
                Description = Properties.Resources.Robustness_CustomFitnessFunction,
                IsSelected = false,
                IsView = true,
                Operand = cr.Operands.First()
            };
            ur.Operand.SelectedParam = ur.Operand.Params.First();
            ur.Operand.SelectedParam.Value = 0;
            list.Add(ur);

            return list;
        }

        /// <summary>
        /// An existing file is deleted first, so an empty list leaves no file at all. A missing
        /// folder is created and given access rights before the write.
        /// </summary>
        private void Save(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                FileHelper.GrantAccess(Path.GetDirectoryName(path), true, false, false);
            }

            if (AllUserCriterions.Any())
            {
                try
                {
                    using (var fStream = new FileStream(path, FileMode.CreateNew))
                    {
                        Save(this.AllUserCriterions, fStream);
                    }
                    FileHelper.GrantAccess(path, true, false, false);
                }
                catch (Exception exc)
                {
                    Trace.TraceError("{0}\r{1}", exc.Message, exc.StackTrace);
                }
            }
        }

        /// <summary>
        /// Flattens each criterion into its serializable form. indexParam stores the position of
        /// the selected parameter so that Load can restore the selection, and it is -1 if that
        /// parameter is not in the list.
        /// </summary>
        private bool Save(IEnumerable<RobustnessUserCriterion> list, Stream stream)
        {
            if (stream == null)
            {
                return false;
            }

            DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(RobustnessUserCriterionSerialize[]));

            var listS = list.Select(criterion => new RobustnessUserCriterionSerialize()
            {
                Criterion = criterion.Criterion,
                CreatedTime = criterion.CreatedTime,
                Description = criterion.Description,
                IsSelected = criterion.IsSelected,
                IsView = criterion.IsView,
                Operand = new RobustnessOperandSerialize()
                {
                    Operand = criterion.Operand.Operand,
                    IsAll = criterion.Operand.IsAll,
                    indexParam = criterion.Operand.Params.ToList().IndexOf(criterion.Operand.SelectedParam),
                    Params = criterion.Operand.Params.Select(param => new RobustnessBaseParamInSerialize()
                    {
                        Input = param.Input,
                        Max = param.Max,
                        Min = param.Min,
                        Name = param.Name,
                        OperationIndexSelected = param.OperationIndexSelected,
                        Operations = param.Operations.Select(op => op.Operation).ToArray(),
                        Value = param.Value
                    }).ToArray()
                }
            });

            try
            {
                json.WriteObject(stream, listS.ToArray());
                return true;
            }
            catch (Exception exc)
            {
                Trace.TraceError("{0}\r{1}", exc.Message, exc.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Returns the JSON text of the given criteria, or an empty string if serialization failed.
        /// The stream is rewound before it is read back.
        /// </summary>
        public string Save(IEnumerable<RobustnessUserCriterion> list)
        {
            string str = "";
            using (var ms = new MemoryStream())
            {
                if (Save(list, ms))
                {
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    str = sr.ReadToEnd();
                }
            }
            return str;
        }

        /// <summary>
        /// Writes the active criteria into the settings string of the optimizer that matches the
        /// current optimization type. It does nothing before Init(ref IOptimizeManager) and while
        /// _isInitialization is set, so loading from an optimizer never echoes back into it.
        /// </summary>
        public void SaveToContainer()
        {
            if (IOptAlgProps != null && !this._isInitialization)
            {
                switch (IOptAlgProps.OptimizationType)
                {
                    case EOptimizationType.eOT_WalkForward:

                        if (IWFOpt != null)
                        {
                            IWFOpt.RobustnessSettings = Save(AllUserCriterionsIsSelected);
                        }

                        break;
                    case EOptimizationType.eOT_Matrix:

                        if (IMOOpt != null)
                        {
                            IMOOpt.RobustnessSettings = Save(AllUserCriterionsIsSelected);
                        }

                        break;
                }
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Renames a tracked settings entry in memory only when the old name exists and the new
        /// name is not already used. If the renamed entry is the selected one, the selection is
        /// assigned to itself so that the name-derived properties are raised again.
        /// </summary>
        public void RenameSettings(string oldName, string newName)
        {
            if (_lSettings.Any(n => n == oldName) && !_lSettings.Any(n => n == newName))
            {
                _lSettings[_lSettings.IndexOf(oldName)] = newName;
                OnPropertyChanged(() => LSettings);

                if (newName == NameSelectedLoadedSettings)
                {
                    SelectedLoadedSettings = this.SelectedLoadedSettings;
                }
            }
        }

        /// <summary>
        /// Builds a name from the settings caption and a local timestamp, then strips the
        /// characters that Windows does not allow in file names.
        /// </summary>
        public static string MakeDefaultFileName()
        {
            StringBuilder originalName = new StringBuilder();
            originalName.Append(Properties.Resources.RobustnessSettings).Append(" ");
            originalName.Append(DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            return originalName.ToString().Trim().Replace("*", "").Replace("|", "").Replace(@"\", "").Replace(":", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("/", "");
        }

        #endregion

        #region Notify
        /// <summary>
        /// Attaches the change relay to each added criterion and detaches it from each removed one.
        /// Detaching depends on the item's isPropertyChanged flag.
        /// </summary>
        private void AllUserCriterions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var item in e.NewItems)
                {
                    (item as RobustnessUserCriterion).PropertyChanged += RobustnessUserCriterion_PropertyChanged;
                }
            }
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (RobustnessUserCriterion item in e.OldItems)
                {
                    if (item.isPropertyChanged)
                    {
                        item.PropertyChanged -= RobustnessUserCriterion_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards each of three kinds of criterion change as a notification from the manager:
        /// operand changes, parameter changes and IsSelected changes. With IsOnChangeActiveOnly
        /// set, an operand edit on an unselected criterion is not forwarded, while toggling
        /// IsSelected always is.
        /// </summary>
        void RobustnessUserCriterion_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var rUsCr = sender as RobustnessUserCriterion;
            if (rUsCr != null)
            {
                if (!this.IsOnChangeActiveOnly || e.PropertyName == Notify.GetPropertyName(() => rUsCr.IsSelected) || rUsCr.IsSelected)
                {
                    if (e.PropertyName == "OnChangeRobustnessOperand")
                    {
                        OnPropertyChanged(() => "OnChangeRobustnessOperand");
                    }
                    else if (e.PropertyName == "OnChangeRobustnessBaseParamIn")
                    {
                        OnPropertyChanged(() => "OnChangeRobustnessBaseParamIn");
                    }
                    else if (e.PropertyName == Notify.GetPropertyName(() => rUsCr.IsSelected))
                    {
                        OnPropertyChanged(() => "OnChangeRobustnessIsSelected");
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// Auto-saves before anything is cleared, so the file receives the full list. It then
        /// detaches the handlers, disposes and clears the criteria, and releases each cached
        /// optimizer COM reference, nulling the field so that a later read casts again.
        /// </summary>
        public override void Dispose()
        {
            if (_isSaveAuto)
            {
                Save(_fileNameCriterionsPath);
            }

            AllUserCriterions.CollectionChanged -= AllUserCriterions_CollectionChanged;
            foreach (var cr in AllUserCriterions)
            {
                if (cr.isPropertyChanged)
                {
                    cr.PropertyChanged -= RobustnessUserCriterion_PropertyChanged;
                }
                cr.Dispose();
            }
            AllUserCriterions.Clear();

            IOptManager = null;

            COMUtils.ReleaseComRef(_iOptAlgProps);
            this._iOptAlgProps = null;

            COMUtils.ReleaseComRef(_iWFOpt);
            this._iWFOpt = null;

            COMUtils.ReleaseComRef(_iMOOpt);
            this._iMOOpt = null;
        }
    }
}
