/*
 * Code-behind for the optimization wizard window. It restores the window size saved in the
 * registry and passes an optional optimize manager to the view model. On resize it caps the height
 * of the method panel. When the wizard step changes it moves keyboard focus once, to either Next
 * or Run. On closing it saves the current size and disposes the view model.
 */
using BrineLia;
using BrineLia;
using BrineLia.SyraRia;
using System;
using System.ComponentModel;
using System.Windows;

namespace ORWizard.Views
{
    /// <summary>
    /// Interaction logic for OptimizeStepView.xaml
    /// </summary>
    public partial class OptimizeStepView : Window
    {
        /// <summary>
        /// Registry section name shared by the size reads in BaseInit and the size writes in
        /// OnClosing.
        /// </summary>
        private const string RegMain = "Optimization Wizard Window";
        /// <summary>
        /// Cleared when Step changes and set again once focus has moved, so focus is moved at most
        /// once per step change.
        /// </summary>
        private bool isFocused = true;

        public OptimizeStepView()
        {
            BaseInit();
            ViewModel.OptimizeStepVM vm = DataContext as ViewModel.OptimizeStepVM;
            if (vm != null)
            {
                vm.Init();
            }
        }

        public OptimizeStepView(ref OptimizeManager.interop.IOptimizeManager iOptManager)
        {
            BaseInit();
            ViewModel.OptimizeStepVM vm = DataContext as ViewModel.OptimizeStepVM;
            if (vm != null)
            {
                vm.Init(ref iOptManager);
            }
        }

        /// <summary>
        /// Both constructors read DataContext only after this has run InitializeComponent.
        /// </summary>
        private void BaseInit()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(OptimizeStepView_SizeChanged);
                
            ButtonsHidder.CreateHidder(this);
            // Stored sizes below 580 high or 800 wide are ignored, and the size from the XAML
            // stays. For example, a stored height of "500" is dropped. Missing entries default to
            // 580 and 1105.
            int dpiMaxHeight = 580/*Min Height*/, dpiMaxWidth = 800/*Min Width*/;
            int minHeigth = 580, maxWidth = 1105;
            string strVal = "";
            int nVal = 0;
            RegHelpers.ReadRegistryString(RegMain, "Wizard_Height", ref strVal, minHeigth.ToString());
            if (int.TryParse(strVal, out nVal))
            {
                if (nVal >= dpiMaxHeight)
                {
                    this.Height = nVal;
                }
            }
            // strVal is reused, and the read replaces it with the stored width or with the
            // default.
            RegHelpers.ReadRegistryString(RegMain, "Wizard_Width", ref strVal, maxWidth.ToString());
            if (int.TryParse(strVal, out nVal))
            {
                if (nVal >= dpiMaxWidth)
                {
                    this.Width = nVal;
                }
            }
            btnNext.Focus();

            ViewModel.OptimizeStepVM vm = DataContext as ViewModel.OptimizeStepVM;
            if (vm != null)
            {
                vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);
            }
        }

        /// <summary>
        /// Gives the method panel whatever height the criterion panel, the info panel, 150 of
        /// padding and 20 of margin leave free. Example: 700 - (150 + 200 + 80 + 20) = 250. A
        /// result of zero or less leaves the previous MaxHeight in place.
        /// </summary>
        private void OptimizeStepView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!Double.IsNaN(OptPanel.ActualHeight) &&
                !Double.IsNaN(OptInputsCtrl.ActualHeight) &&
                !Double.IsNaN(OptCriterionCtrl.ActualHeight) &&
                !Double.IsNaN(InfoCombinationsPanel.ActualHeight))
            {
                const double padding = 150d /*Grid padding 20 + Stack Padding 10 y delete polygon 120 */,
                               margin = 20d;
                double maxHeight = OptPanel.ActualHeight - (padding + OptCriterionCtrl.ActualHeight + InfoCombinationsPanel.ActualHeight + margin);
                if (maxHeight > 0)
                {
                    OptMethodCtrl.MaxHeight = maxHeight;
                }
            }
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ViewModel.OptimizeStepVM vm = sender as ViewModel.OptimizeStepVM;
            if (vm != null)
            {
                if (e.PropertyName == Notify.GetPropertyName(() => vm.Step))
                {
                    isFocused = false;
                }
                if (!isFocused)
                {
                    // Next gets focus only once IsNextStep has become true after a step change.
                    if (e.PropertyName == Notify.GetPropertyName(() => vm.IsNextStep))
                    {
                        if (vm.IsNextStep)
                        {
                            btnNext.Focus();
                            isFocused = true;
                        }
                    }
                    // A change to isEnableRun focuses Run, but only when there is no next step,
                    // which makes Run the final action.
                    if (e.PropertyName == Notify.GetPropertyName(() => vm.isEnableRun))
                    {
                        if (!vm.IsNextStep)
                        {
                            btnRun.Focus();
                            isFocused = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The size is saved from the actual size, cut to whole numbers, before the view model is
        /// disposed and the base closing runs.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            RegHelpers.SaveRegistryString(RegMain, "Wizard_Height", ((int)this.ActualHeight).ToString());
            RegHelpers.SaveRegistryString(RegMain, "Wizard_Width", ((int)this.ActualWidth).ToString());
            IDisposable vm = this.DataContext as IDisposable;
            if (vm != null)
            {
                vm.Dispose();
            }
            base.OnClosing(e);
        }
    }
}
