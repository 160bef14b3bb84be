/*
 * Holds the optimization-criterion settings that a WPF view binds to: the list of criteria,
 * whether to maximize or minimize, a custom criterion script and an iteration limit. Init(ref
 * manager) fills the list from the COM criteria interface, appends a custom entry last, reads the
 * current values and then snapshots them with ApplyNewInitValue. RevertToInitValues restores that
 * snapshot, and SaveToContainer writes the current values back to the interface. Limits are shown
 * only when the step view model has optimization selected and the method view model is exhaustive,
 * and handlers on both re-raise IsViewLimits. Dispose detaches those handlers and releases the COM
 * reference.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ORWizard.ViewModel;
using ORWizard.Views;
using OptimizeManager.interop;
using BrineLia;
using System.ComponentModel;
using BrineLia;

namespace ORWizard.Model
{
    public class Criterions : Notify, IDisposable
    {
        #region Fields
        /// <summary>
        /// Default text, also restored by EditCCriteriaCommand when the editor is cancelled and
        /// there is no criteria interface.
        /// </summary>
        private string _criteriaScript = "No Script";
        /// <summary>
        /// Default limit, kept until Init(ref) reads the value from the interface.
        /// </summary>
        private int _limits = 10000;
        /// <summary>
        /// Cached result of the cast in IOptCrit, released through COMUtils in Dispose.
        /// </summary>
        private OptimizeManager.interop.IOptCriteries _iOptCrit;

        // For Initialization // // // // 

        private uint _selectedCriterionInit;
        private uint _selectedCriterion;
        private uint _selectedTypeCriterionInit;
        private uint _selectedTypeCriterion;
        private string _criteriaScriptInit;
        
        /// <summary>
        /// True only while Init(ref) is loading values, and SaveToContainer writes nothing to the
        /// interface while it is set.
        /// </summary>
        private bool _isInitialization;
        private ViewModel.OptimizeStepVM _optStepVM;

        //for Limits
        private int _limitsInit;

        private bool _isLimitsInit;
        #endregion Fields

        #region PrivateProperty

        private OptimizeManager.interop.IOptimizeManager IOptManager { get; set; }

        /// <summary>
        /// Lazily casts the manager to the criteria interface and caches the result. It stays null
        /// while IOptManager is null or does not implement the interface, and in that case the cast
        /// is tried again on the next access.
        /// </summary>
        private OptimizeManager.interop.IOptCriteries IOptCrit
        {
            get
            {
                if (_iOptCrit == null)
                    _iOptCrit = this.IOptManager as OptimizeManager.interop.IOptCriteries;
                return _iOptCrit;
            }
        }

        #endregion PrivateProperty
        #region Property
        public ObservableCollection<string> LCriterions { get; set; }
        public ObservableCollection<string> LTypeCriterions { get; set; }

        /// <summary>
        /// Also raises IsViewCustomCriteria, because that value depends on the selected index.
        /// </summary>
        public uint SelectedCriterion
        {
            get { return _selectedCriterion; }
            set 
            { 
                _selectedCriterion = value;
                
                OnPropertyChanged(() => SelectedCriterion);
                OnPropertyChanged(() => IsViewCustomCriteria);
            }
        }

        /// <summary>
        /// True when the selected index is the last entry, which is the custom criterion. For
        /// example, with the 17 defaults from Init(), index 16 gives true and any lower index gives
        /// false.
        /// </summary>
        public bool IsViewCustomCriteria
        {
            get 
            {
                return LCriterions.Any() && SelectedCriterion == (LCriterions.Count - 1);
            }
        }

        public uint SelectedTypeCriterion
        {
            get { return _selectedTypeCriterion; }
            set { _selectedTypeCriterion = value; OnPropertyChanged(() => SelectedTypeCriterion); }
        }

        public string CriteriaScript
        {
            get { return _criteriaScript; }
            set { _criteriaScript = value; OnPropertyChanged(() => CriteriaScript); }
        }

        
        #region Limits

        private OptimizeMethod _optMethodVM;

        /// <summary>
        /// Both view models must be present. The parameterless constructor passes nulls, so for
        /// that instance this value is always false.
        /// </summary>
        public bool IsViewLimits
        {
            get
            {
                return _optStepVM != null && _optStepVM.IsSelectOptimize == true
                    && _optMethodVM != null && _optMethodVM.IsExhaustive == true;
            }
        }
        public int Limits
        {
            get
            {
                return _limits;
            }
            set
            {
                _limits = value;
                 OnPropertyChanged(() => Limits);
            }
        }

        private bool _isLimits;
        public bool IsLimits
        {
            get { return _isLimits; }
            set
            {
                _isLimits = value;
                OnPropertyChanged(() => IsLimits);
            }
        }

        #endregion Limits

        #endregion Property

        #region Constructor
        /// <summary>
        /// Builds an instance with no linked view models, so IsViewLimits stays false and no
        /// handlers are attached.
        /// </summary>
        public Criterions()
            : this(null, null)
        {
        }

        /// <summary>
        /// Subscribes to both view models so that IsViewLimits is re-raised when they change, and
        /// Dispose removes those subscriptions. Init() runs so that the bindings have placeholder
        /// lists before Init(ref) supplies the real ones.
        /// </summary>
        public Criterions(ORWizard.ViewModel.OptimizeStepVM optStepVM, OptimizeMethod optMethodVM)
        {
            _optStepVM = optStepVM;
            if (_optStepVM != null)
                _optStepVM.PropertyChanged += _optStepVM_PropertyChanged;

            _optMethodVM = optMethodVM;
            if (_optMethodVM != null)
                _optMethodVM.PropertyChanged += _optMethodVM_PropertyChanged;

            Init();
        }
        #endregion Constructor

        public void Init()
        {
            // Creates new collections each call. The type list order gives the index stored in
            // SelectedTypeCriterion: 0 for the first entry and 1 for the second.
            LCriterions = new ObservableCollection<string>();
            LTypeCriterions = new ObservableCollection<string>();
            LTypeCriterions.Add(Properties.Resources.Maximal);
            LTypeCriterions.Add(Properties.Resources.Minimal);

            LCriterions.Clear();
            LCriterions.Add("Net Profit");
            LCriterions.Add("Gross Profil");
            LCriterions.Add("Gross Loss");
            LCriterions.Add("Net Profit2");
            LCriterions.Add("Gross Profil2");
            LCriterions.Add("Gross Loss2");
            LCriterions.Add("Net Profit3");
            LCriterions.Add("Gross Profil3");
            LCriterions.Add("Gross Loss3");
            LCriterions.Add("Net Profit4");
            LCriterions.Add("Gross Profil4");
            LCriterions.Add("Gross Loss4");
            LCriterions.Add("Net Profit5");
            LCriterions.Add("Gross Profil5");
            LCriterions.Add("Gross Loss5");
            LCriterions.Add("Net Profit6");
            // The custom entry goes last, so index Count-1 selects the custom criterion in every
            // method here.
            LCriterions.Add(Properties.Resources.CustomCriteria);
        }

        #region optManagerFunctions

        /// <summary>
        /// Replaces the placeholder list with the interface's criteria and loads the current
        /// settings. It then takes the revert snapshot, all while _isInitialization blocks
        /// SaveToContainer.
        /// </summary>
        public void Init(ref OptimizeManager.interop.IOptimizeManager iOptManager)
        {
            _isInitialization = true;
            this.IOptManager = iOptManager;

            // The list is cleared even when no interface is available, which leaves it empty.
            // IsViewCustomCriteria is then false.
            LCriterions.Clear();
            if (IOptCrit != null)
            {
                // Adds one entry per interface criterion in index order, so a list index below
                // Count-1 equals the interface criterion number.
                for (uint i = 0; i < IOptCrit.CriteriaCount; i++)
                {
                    LCriterions.Add(IOptCrit.GetCriterionName(i));
                }
                LCriterions.Add(Properties.Resources.CustomCriteria);


                OptimizeManager.interop.ECriterionFunctorType type;
                var critNumb = IOptCrit.GetCurrentOptCriterion(out type);
                // Object category selects the interface's current criterion number, and any other
                // category selects the custom entry. For example, 5 criteria give 6 entries, so
                // custom is index 5.
                SelectedCriterion = (IOptCrit.CriteriaCategory == OptimizeManager.interop.ECriterionCategory.eCC_Object)
                    ? critNumb
                    : (uint)(LCriterions.Count - 1);
                // Greater maps to Maximal, and every other functor type maps to Minimal.
                SelectedTypeCriterion = (type == OptimizeManager.interop.ECriterionFunctorType.eCFT_Greater) ? (uint)ECriterionType.Maximal : (uint)ECriterionType.Minimal;
                CriteriaScript = IOptCrit.CFF;
                IsLimits = IOptCrit.IsUseLimits;
                Limits = IOptCrit.Limits;
            }
            // The snapshot is taken after loading, so a later revert returns to the values read
            // from the interface.
            ApplyNewInitValue();
            _isInitialization = false;
        }

        /// <summary>
        /// Writes the backing fields directly so that no notification fires per field. isNotify
        /// false restores the values silently, and true raises every affected property once.
        /// </summary>
        public void RevertToInitValues(bool isNotify)
        {
            _selectedCriterion = _selectedCriterionInit;
            _selectedTypeCriterion = _selectedTypeCriterionInit;
            _criteriaScript = _criteriaScriptInit;
            _limits = _limitsInit;
            _isLimits = _isLimitsInit;

            if (isNotify)
            {
                OnPropertyChanged(() => IsLimits);
                OnPropertyChanged(() => Limits);
                OnPropertyChanged(() => CriteriaScript);
                OnPropertyChanged(() => SelectedTypeCriterion);
                OnPropertyChanged(() => SelectedCriterion);
                OnPropertyChanged(() => IsViewCustomCriteria);
            }
        }

        /// <summary>
        /// Makes the current values the new revert point.
        /// </summary>
        public void ApplyNewInitValue()
        {
            _selectedCriterionInit = _selectedCriterion;
            _selectedTypeCriterionInit = _selectedTypeCriterion;
            _criteriaScriptInit = _criteriaScript;
            _limitsInit = _limits;
            _isLimitsInit = _isLimits;
        }

        /// <summary>
        /// With isApplyInitValues true, the saved values also become the new revert point.
        /// </summary>
        public void SaveToContainer(bool isApplyInitValues)
        {
            if (isApplyInitValues)
                ApplyNewInitValue();

            if (IOptCrit != null && _isInitialization == false)
            {
                // Limits are enabled in the interface only when they are checked and also visible,
                // so hidden limits are saved as off.
                IOptCrit.IsUseLimits = this.IsLimits && this.IsViewLimits;
                IOptCrit.Limits = this.Limits;

                // The custom category is stored when the last entry is selected, and the object
                // category otherwise.
                IOptCrit.CriteriaCategory = (SelectedCriterion == (LCriterions.Count - 1))
                    ? OptimizeManager.interop.ECriterionCategory.eCC_Custom
                    : OptimizeManager.interop.ECriterionCategory.eCC_Object;

                // A real criterion passes its own index. For the custom entry, criterion 0 is
                // passed only to carry the max/min direction; for example, Minimal gives
                // eCFT_Less.
                if (SelectedCriterion < (LCriterions.Count - 1))
                    IOptCrit.SetCurrentOptCriterion(SelectedCriterion,
                        (SelectedTypeCriterion == (int)ECriterionType.Maximal)
                            ? OptimizeManager.interop.ECriterionFunctorType.eCFT_Greater
                            : OptimizeManager.interop.ECriterionFunctorType.eCFT_Less);
                else
                    IOptCrit.SetCurrentOptCriterion(0,
                        (SelectedTypeCriterion == (int)ECriterionType.Maximal)
                            ? OptimizeManager.interop.ECriterionFunctorType.eCFT_Greater
                            : OptimizeManager.interop.ECriterionFunctorType.eCFT_Less);
            }
        }
        #endregion optManagerFunctions

        #region Methods
        /// <summary>
        /// Returns true with an empty error when there is no interface, and otherwise returns the
        /// interface's verification of the current script.
        /// </summary>
        public bool IsVerifyCFF(out string error)
        {
            bool b = true;
            if (IOptCrit != null)
                b = IOptCrit.VerifyCFF(CriteriaScript, out error);
            else
                error = "";
            return b;
        }

        #endregion Methods

        #region eventHandler
        /// <summary>
        /// Re-raises IsViewLimits when the step's IsSelectOptimize changes, because the visibility
        /// depends on it.
        /// </summary>
        private void _optStepVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as ORWizard.ViewModel.OptimizeStepVM;
            if(vm != null)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => vm.IsSelectOptimize))
                    OnPropertyChanged(() => IsViewLimits);
            }
        }

        /// <summary>
        /// Re-raises IsViewLimits when the method's IsExhaustive changes.
        /// </summary>
        private void _optMethodVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = sender as OptimizeMethod;
            if (vm != null)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => vm.IsExhaustive))
                    OnPropertyChanged(() => IsViewLimits);
            }
        }
        #endregion eventHandler

        #region Commands

        /// <summary>
        /// Each get builds a new command. The script is reloaded from the interface first, so the
        /// editor, bound to this instance, starts from the stored text.
        /// </summary>
        public ICommand EditCCriteriaCommand
        {
            get
            {
                return new BaseCommand(
                    x =>
                    {
                        if (IOptCrit != null)
                            CriteriaScript = IOptCrit.CFF;
                        var dlg = new CustomCriteriaEditorView
                            {Owner = x as System.Windows.Window, DataContext = this};
                        bool? result = dlg.ShowDialog();
                        // Cancel discards edits by reloading the stored script, OK writes the
                        // edited script to the interface, and a null result changes nothing.
                        if (result != null && result.Value == false)
                            CriteriaScript = (IOptCrit != null) ? IOptCrit.CFF : "No Script";
                        else if (result != null && result.Value == true && IOptCrit != null)
                            IOptCrit.CFF = CriteriaScript;
                    },
                    null);
            }
        }
        #endregion Commands

        #region IDisposable Members

        /// <summary>
        /// Detaches each handler only when that view model's isPropertyChanged is true, then drops
        /// the references and releases the cached COM interface.
        /// </summary>
        public void Dispose()
        {
            if (_optStepVM != null)
            {
                if (_optStepVM.isPropertyChanged == true)
                    _optStepVM.PropertyChanged -= _optStepVM_PropertyChanged;
                _optStepVM = null;
            }

            if (_optMethodVM != null)
            {
                if (_optMethodVM.isPropertyChanged==true)
                    _optMethodVM.PropertyChanged -= _optMethodVM_PropertyChanged;
                _optMethodVM = null;
            }

            IOptManager = null;
            COMUtils.ReleaseComRef(_iOptCrit);
            _iOptCrit = null;
        }

        #endregion
    }
}
