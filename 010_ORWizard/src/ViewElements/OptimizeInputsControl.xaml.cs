/*
 * Lists optimization inputs with a header check box that mirrors and sets each input's IsRange
 * flag. When Inputs is replaced, handlers move from the old collection and its items to the new
 * ones, and items added or removed later are subscribed or unsubscribed. The box shows true when
 * every input is a range, false when none is, and indeterminate when they are mixed.
 * isSetCheckedByInput stops the box and the inputs from updating each other in a loop. Resizing
 * the list re-applies each column's width.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ORWizard.Model;
using BrineLia;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using BrineLia.SyraRia;

namespace ORWizard.ViewElements
{
    /// <summary>
    /// Logique d'interaction pour OptimizeInputsControl.xaml
    /// </summary>
    public partial class OptimizeInputsControl : System.Windows.Controls.UserControl
    {
        #region Property
        /// <summary>
        /// The change callback rewires the event handlers and recomputes the header box.
        /// </summary>
        public static readonly DependencyProperty InputsProperty = DependencyProperty.Register("Inputs", typeof(ObservableCollection<Input>), typeof(OptimizeInputsControl), new UIPropertyMetadata(null, InputsPropertyChanged));
        public ObservableCollection<Input> Inputs
        {
            get { return (ObservableCollection<Input>)GetValue(InputsProperty); }
            set { SetValue(InputsProperty, value); }
        }

        private static void InputsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = obj as OptimizeInputsControl;
            if (ctrl != null)
            {
                var oldInputs = e.OldValue as ObservableCollection<Input>;
                if (oldInputs != null)
                {
                    // Detaching from the old collection and its items stops them from updating
                    // this control after it has been replaced.
                    oldInputs.CollectionChanged -= ctrl.Inputs_CollectionChanged;
                    foreach (var input in oldInputs)
                    {
                        if (input.isPropertyChanged==true)
                            input.PropertyChanged -= ctrl.input_PropertyChanged;
                    }
                }
                var newInputs = e.NewValue as ObservableCollection<Input>;
                if (newInputs != null)
                {
                    newInputs.CollectionChanged += ctrl.Inputs_CollectionChanged;
                    // ctrl.Inputs already holds the new value here, so this iterates the same
                    // collection that was just subscribed.
                    foreach (var input in ctrl.Inputs)
                    {
                        input.PropertyChanged += ctrl.input_PropertyChanged;
                    }
                }

                // For an empty collection, All returns true, so the box becomes checked. A null
                // collection leaves the box indeterminate.
                bool? isChecked = null;
                if (ctrl.Inputs != null)
                {
                    if (ctrl.Inputs.All(i => i.IsRange == true))
                    {
                        isChecked = true;
                    }
                    else if (ctrl.Inputs.All(i => i.IsRange == false))
                    {
                        isChecked = false;
                    }
                }
                // Setting the flag keeps the box's Checked handler from pushing this value back
                // into every input.
                ctrl.isSetCheckedByInput = true;
                ctrl.CheckAllInputs.IsChecked = isChecked;
                ctrl.isSetCheckedByInput = false;
            }
        }

        /// <summary>
        /// Re-entrancy guard shared by the collection, item and check box handlers.
        /// </summary>
        bool isSetCheckedByInput = false;
        #endregion Property

        #region Constructor
        public OptimizeInputsControl()
        {
            InitializeComponent();
        }
        #endregion Constructor
        
        #region Handle sizing Fix columns width

        private void TableInputsListViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var myGridView =  listView.View as GridView; 
            foreach (var column in myGridView.Columns)
            {
                // Setting Auto and then the previous value changes WidthProperty twice, so
                // anything reacting to it runs again on each resize, unless the previous value was
                // itself Auto.
                var previousWidth = column.GetValue(GridViewColumnWidthHelper.WidthProperty);
                column.SetValue(GridViewColumnWidthHelper.WidthProperty, System.Windows.GridLength.Auto);
                column.SetValue(GridViewColumnWidthHelper.WidthProperty, previousWidth);
            }
        }
        #endregion
        
        /// <summary>
        /// Keeps the per-item IsRange subscriptions in step with items added to or removed from the
        /// current collection.
        /// </summary>
        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var inputs = sender as ObservableCollection<Input>;
            if (inputs != null)
            {
                if (e.OldItems != null)
                {
                    foreach (Input input in e.OldItems)
                    {
                        if (input.isPropertyChanged==true)
                            input.PropertyChanged -= input_PropertyChanged;
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (Input input in e.NewItems)
                    {
                        input.PropertyChanged += input_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the header box's tri-state value whenever one input's IsRange changes.
        /// </summary>
        void input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isSetCheckedByInput == false)
            {
                // The flag also stops CheckAllInputs_Checked, which setting IsChecked can trigger,
                // from rewriting every input.
                isSetCheckedByInput = true;
                var input = sender as Input;
                if (input != null)
                {
                    if (e.PropertyName == Notify.GetPropertyName(() => input.IsRange))
                    {
                        bool? isChecked = null;
                        if (this.Inputs != null)
                        {
                            if (this.Inputs.All(i => i.IsRange == true))
                            {
                                isChecked = true;
                            }
                            else if (this.Inputs.All(i => i.IsRange == false))
                            {
                                isChecked = false;
                            }
                        }
                        this.CheckAllInputs.IsChecked = isChecked;
                    }
                }
                isSetCheckedByInput = false;
            }
        }

        /// <summary>
        /// An indeterminate box is forced to false first, and then every input's IsRange is set to
        /// the box's value. For example, mixed inputs with the box set to false all become
        /// non-ranges.
        /// </summary>
        private void CheckAllInputs_Checked(object sender, RoutedEventArgs e)
        {
            if (isSetCheckedByInput == false)
            {
                // The flag keeps input_PropertyChanged from recomputing during the loop, when the
                // inputs are briefly mixed and would set the box to indeterminate.
                isSetCheckedByInput = true;
                if (this.CheckAllInputs.IsChecked == null)
                    this.CheckAllInputs.IsChecked = false;
                if (this.Inputs != null)
                {
                    foreach (var input in this.Inputs)
                    {
                        input.IsRange = this.CheckAllInputs.IsChecked.Value;
                    }
                }
                isSetCheckedByInput = false;
            }
        }
    }
}
