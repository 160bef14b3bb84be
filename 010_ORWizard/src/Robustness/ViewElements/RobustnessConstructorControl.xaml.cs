/*
 * Code-behind of a WPF control that edits the selected user criterion of a RobustnessManager data
 * context: its description, criterion, operand and parameter, plus a grid of generated spinners
 * and combo boxes for the parameter values. Choices flow down a chain of dependency-property
 * callbacks. Setting CriterionSelected fills Operands, which selects the first operand, which
 * selects its first param, which rebuilds OperationGrid; each step also writes the choice into
 * Context.AllUserCriterionsSelected. When the manager reports a new selected user criterion,
 * context_PropertyChanged raises isUpdate and replays the same chain from the stored values, so
 * the callbacks read the model instead of overwriting it and the grid is built once at the end.
 * The description is edited through three commands that share IsEditDescription and the saved
 * previous text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using ORWizard.Helper;
using ORWizard.Methods;
using ORWizard.Model;
using ORWizard.Properties;
using ORWizard.Robustness.Interface;
using ORWizard.Robustness.Model;
using ORWizard.Robustness.ViewModel;
using BrineLia;
using Xceed.Wpf.Toolkit;

namespace ORWizard.Robustness.ViewElements
{
    /// <summary>
    /// Logique d'interaction pour RobustnessConstructorControl.xaml
    /// </summary>
    public partial class RobustnessConstructorControl
    {
        #region Attributes
        /// <summary>
        /// Text of Description captured when edit mode starts; CancelDescriptionCommand puts it
        /// back.
        /// </summary>
        private String _oldDescription = String.Empty;

        /// <summary>
        /// True only while context_PropertyChanged loads a stored user criterion into the control.
        /// The property callbacks then skip writing back to the model, except to fill a missing
        /// operand or selected param, and skip rebuilding the grid.
        /// </summary>
        private Boolean isUpdate;
        /// <summary>
        /// True while InitOperationGrid attaches the ParamSelected bindings, so
        /// ParamSelectedPropertyChanged ignores the changes those bindings cause and does not clear
        /// the grid in the middle of building it.
        /// </summary>
        private Boolean isBindingUpdate;
        #endregion

        #region Properties

        #region Description

        /// <summary>
        ///Description.
        /// </summary>
        public String Description
        {
            get { return (String)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Description"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description",
                                        typeof(String),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(String.Empty, DescriptionPropertyChanged));
        /// <summary>
        /// Pushes each change of Description straight into the selected user criterion, so applying
        /// an edit needs no separate write. During isUpdate the value came from the model and is
        /// not written back.
        /// </summary>
        private static void DescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RobustnessConstructorControl c = obj as RobustnessConstructorControl;

            if (c != null)
                if (c.Context.AllUserCriterionsSelected != null)
                    if (!c.isUpdate)
                        c.Context.AllUserCriterionsSelected.Description = c.Description;
        }
        #endregion

        #region CriterionSelected

        /// <summary>
        ///Criterion selected.
        /// </summary>
        public RobustnessBaseCriterion CriterionSelected
        {
            get { return (RobustnessBaseCriterion)GetValue(CriterionSelectedProperty); }
            set { SetValue(CriterionSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="CriterionSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CriterionSelectedProperty =
            DependencyProperty.Register("CriterionSelected",
                                        typeof(RobustnessBaseCriterion),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(null, CriterionSelectedPropertyChanged));

        /// <summary>
        /// First link of the selection chain: stores the criterion's ECriterion in the selected
        /// user criterion (unless loading), reloads Operands and sets the three visibility flags.
        /// Clearing the criterion sets all three flags to false.
        /// </summary>
        private static void CriterionSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RobustnessConstructorControl c = obj as RobustnessConstructorControl;
            if (c != null)
            {
                if (c.CriterionSelected != null)
                {
                    if (c.Context.AllUserCriterionsSelected != null)
                        if (!c.isUpdate)
                            c.Context.AllUserCriterionsSelected.Criterion = c.CriterionSelected.ECriterion;

                    // Init les paramètres des opérandes
                    c.Operands = null;
                    // The null assignment just before this line matters because a dependency
                    // property callback runs only when the value actually changes. Reassigning the
                    // same collection would otherwise skip OperandsPropertyChanged and leave the
                    // previous operand selected.
                    c.Operands = c.CriterionSelected.Operands;

                    // Init l'IHM (visuellement)
                    c.IsCriterionSelected = true;
                    // Example: three operands give Many = true and One = false; one operand gives
                    // One = true and Many = false.
                    if (c.Operands.Count() > 1)
                    {
                        c.IsCriterionSelectedAndOperandMany = true;
                        c.IsCriterionSelectedAndOperandOne = false;
                    }
                    else
                    {
                        c.IsCriterionSelectedAndOperandOne = true;
                        c.IsCriterionSelectedAndOperandMany = false;
                    }
                }
                else
                    c.IsCriterionSelected = c.IsCriterionSelectedAndOperandMany = c.IsCriterionSelectedAndOperandOne = false;
            }
        }

        /// <summary>
        ///Is criterion are selected.
        /// </summary>
        public Boolean IsCriterionSelected
        {
            get { return (Boolean)GetValue(IsCriterionSelectedProperty); }
            private set { SetValue(IsCriterionSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsCriterionSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCriterionSelectedProperty =
            DependencyProperty.Register("IsCriterionSelected",
                                        typeof(Boolean),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(false));

        /// <summary>
        ///Is criterion are selected and there are many operands.
        /// </summary>
        public Boolean IsCriterionSelectedAndOperandMany
        {
            get { return (Boolean)GetValue(IsCriterionSelectedAndOperandManyProperty); }
            private set { SetValue(IsCriterionSelectedAndOperandManyProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsCriterionSelectedAndOperandMany"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCriterionSelectedAndOperandManyProperty =
            DependencyProperty.Register("IsCriterionSelectedAndOperandMany",
                                        typeof(Boolean),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(false));

        /// <summary>
        ///Is criterion are selected and there is one operand.
        /// </summary>
        public Boolean IsCriterionSelectedAndOperandOne
        {
            get { return (Boolean)GetValue(IsCriterionSelectedAndOperandOneProperty); }
            private set { SetValue(IsCriterionSelectedAndOperandOneProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsCriterionSelectedAndOperandOne"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCriterionSelectedAndOperandOneProperty =
            DependencyProperty.Register("IsCriterionSelectedAndOperandOne",
                                        typeof(Boolean),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(false));
        #endregion

        #region Operands

        /// <summary>
        ///Operands.
        /// </summary>
        public IEnumerable<IRobustnessOperand> Operands
        {
            get { return (IEnumerable<IRobustnessOperand>)GetValue(OperandsProperty); }
            set { SetValue(OperandsProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Operands"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OperandsProperty =
            DependencyProperty.Register("Operands",
                                        typeof(IEnumerable<IRobustnessOperand>),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(null, OperandsPropertyChanged));

        /// <summary>
        /// Selects the first operand whenever the list changes and is non-empty, and clears the
        /// selection for a null or empty list.
        /// </summary>
        private static void OperandsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RobustnessConstructorControl c = obj as RobustnessConstructorControl;

            if (c != null)
            {
                if (c.Operands != null && c.Operands.Any())
                {
                    // Nulling first makes OperandSelectedPropertyChanged run even when the first
                    // operand is the same object as before.
                    c.OperandSelected = null;
                    c.OperandSelected = c.Operands.ElementAt(0);
                }
                else
                    c.OperandSelected = null;

            }
        }
        #endregion

        #region OperandSelected

        /// <summary>
        ///Operand selected.
        /// </summary>
        public IRobustnessOperand OperandSelected
        {
            get { return (IRobustnessOperand)GetValue(OperandSelectedProperty); }
            set { SetValue(OperandSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="OperandSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OperandSelectedProperty =
            DependencyProperty.Register("OperandSelected",
                                        typeof(IRobustnessOperand),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(null, OperandSelectedPropertyChanged));

        /// <summary>
        /// Stores OperandSelected.Copy() in the user criterion rather than the listed operand
        /// itself. While loading a stored criterion, that copy is made only if the criterion has no
        /// operand yet, so a saved operand is kept. It then selects the operand's first param,
        /// which requires Params to hold at least one entry.
        /// </summary>
        private static void OperandSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RobustnessConstructorControl c = obj as RobustnessConstructorControl;
            if (c != null)
            {
                if (c.OperandSelected != null)
                {
                    if (c.Context.AllUserCriterionsSelected != null)
                        if (!c.isUpdate || c.Context.AllUserCriterionsSelected.Operand == null)
                            c.Context.AllUserCriterionsSelected.Operand = c.OperandSelected.Copy();

                    // Affiche la description
                    c.OperandSelectedDesc = c.OperandSelected.ViewDesc;

                    // On réinitialise les paramètres de configuration des opérandes
                    BindingOperations.ClearBinding(c, ParamSelectedProperty);
                    // Clearing the binding detaches ParamSelected from the SelectedParam that
                    // InitOperationGrid bound for the previous operand. The null assignment then
                    // makes the param callback run even when the first param is unchanged.
                    c.ParamSelected = null;

                    // Init les paramètres des opérandes
                    c.ParamSelected = c.OperandSelected.Params.ElementAt(0);
                    // Drives the operand panel's visibility together with IsCriterionSelected.
                    c.IsOperandSelected = true;
                }
                else
                {
                    // With no operand, only the description and the panel flag are reset;
                    // ParamSelected keeps its last value.
                    c.OperandSelectedDesc = String.Empty;
                    c.IsOperandSelected = false;
                }
            }
        }

        /// <summary>
        ///Operand selected.
        /// </summary>
        public String OperandSelectedDesc
        {
            get { return (String)GetValue(OperandSelectedDescProperty); }
            private set { SetValue(OperandSelectedDescProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="OperandSelectedDesc"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OperandSelectedDescProperty =
            DependencyProperty.Register("OperandSelectedDesc",
                                        typeof(String),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(String.Empty));

        /// <summary>
        ///Operand is selected.
        /// </summary>
        public Boolean IsOperandSelected
        {
            get { return (Boolean)GetValue(IsOperandSelectedProperty); }
            private set { SetValue(IsOperandSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsOperandSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOperandSelectedProperty =
            DependencyProperty.Register("IsOperandSelected",
                                        typeof(Boolean),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(false));
        #endregion

        #region ParamSelected

        /// <summary>
        ///Param selected.
        /// </summary>
        public RobustnessBaseParamIn ParamSelected
        {
            get { return (RobustnessBaseParamIn)GetValue(ParamSelectedProperty); }
            set { SetValue(ParamSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="ParamSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ParamSelectedProperty =
            DependencyProperty.Register("ParamSelected",
                                        typeof(RobustnessBaseParamIn),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(null, ParamSelectedPropertyChanged));

        /// <summary>
        /// Turns the chosen param into the user criterion's SelectedParam and, outside loading,
        /// rebuilds the grid. Changes raised while InitOperationGrid attaches bindings, and null
        /// values, are ignored.
        /// </summary>
        private static void ParamSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RobustnessConstructorControl c = obj as RobustnessConstructorControl;
            if (c != null && !c.isBindingUpdate && c.ParamSelected != null)
            {
                if (c.Context.AllUserCriterionsSelected != null)
                    if (!c.isUpdate || (c.Context.AllUserCriterionsSelected.Operand.SelectedParam == null))
                    {
                        // Finds the position of ParamSelected with == in the listed operand's
                        // Params. If the search runs to the end (idx equals the count), it
                        // searches the copy's Params instead. The copy's param at that position
                        // becomes SelectedParam, so both lists must keep the same order. Example:
                        // with three params and the second chosen, idx is 1 and the copy's second
                        // param is stored. When ParamSelected already comes from the copy through
                        // the SelectedParam binding, the first loop ends at 3 and the second finds
                        // its own index.
                        Int32 idx = 0;
                        foreach (RobustnessBaseParamIn p in c.OperandSelected.Params)
                        {
                            if (p == c.ParamSelected)
                                break;
                            idx++;
                        }
                        if (idx == c.OperandSelected.Params.Count())
                        {
                            idx = 0;
                            foreach (RobustnessBaseParamIn p in c.Context.AllUserCriterionsSelected.Operand.Params)
                            {
                                if (p == c.ParamSelected)
                                    break;
                                idx++;
                            }
                        }
                        // ParamSelected must be in one of the two lists. Otherwise idx equals the
                        // copy's count, and ElementAt throws ArgumentOutOfRangeException.
                        c.Context.AllUserCriterionsSelected.Operand.SelectedParam = c.Context.AllUserCriterionsSelected.Operand.Params.ElementAt(idx);
                    }
                // While loading, the rebuild waits for context_PropertyChanged, which calls
                // InitOperationGrid once after every selection is restored.
                if (!c.isUpdate)
                    c.InitOperationGrid();
            }
        }
        #endregion

        #region Description it's edit
        /// <summary>
        /// Does this view is edit ?
        /// </summary>
        public Boolean IsEditDescription
        {
            get { return (Boolean)GetValue(IsEditDescriptionProperty); }
            private set { SetValue(IsEditDescriptionProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsEditDescription"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditDescriptionProperty =
            DependencyProperty.Register("IsEditDescription",
                                        typeof(Boolean),
                                        typeof(RobustnessConstructorControl),
                                        new UIPropertyMetadata(false));
        #endregion

        /// <summary>
        /// Gets the contect.
        /// </summary>
        private RobustnessManager Context
        {
            // Null whenever DataContext is not a RobustnessManager.
            get { return this.DataContext as RobustnessManager; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RobustnessConstructorControl"/> class.
        /// </summary>
        public RobustnessConstructorControl()
        {
            InitializeComponent();

            // The constructor check below covers only a DataContext present at construction; later
            // assignments, including inherited ones, go through this handler.
            this.DataContextChanged += RobustnessConstructorControl_DataContextChanged;
            if (Context != null)
                Context.PropertyChanged += context_PropertyChanged;

            // Événement à l'initialisation du contrôle
            this.Loaded += RobustnessConstructorControl_Loaded;
        }
        #endregion

        #region Method

        /// <summary>
        /// Rebuilds OperationGrid from scratch for the selected operand. Children, rows and columns
        /// are cleared first, so each call replaces the previous controls. Nothing is added when
        /// there is no operand or it has no params. Columns are added in step with the column index
        /// i, so each control gets its own column.
        /// </summary>
        private void InitOperationGrid()
        {
            OperationGrid.Children.Clear();
            OperationGrid.RowDefinitions.Clear();
            OperationGrid.ColumnDefinitions.Clear();
            if (this.OperandSelected != null && this.OperandSelected.Params.Any())
            {
                Int32 i = 0;

                // When a user criterion is selected, the params of its operand copy are shown, so
                // the spinners edit the stored values. Without one, the listed operand's own
                // params are used.
                var list = Context.AllUserCriterionsSelected == null ? this.OperandSelected.Params : Context.AllUserCriterionsSelected.Operand.Params;

                // IsAll layout: one label and one spinner per param, two columns each, with an
                // Auto column for the label and a star column for the spinner. Example: two params
                // fill columns 0 to 3.
                if (this.OperandSelected.IsAll)
                {
                    foreach (RobustnessBaseParamIn p in list)
                    {
                        OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        // Only the first label has i equal to 0 and so no left margin; every
                        // spinner is placed after i has been incremented and gets 5.
                        TextBlock t = new TextBlock { Text = p.Name, Margin = new Thickness(i > 0 ? 5 : 0, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                        Grid.SetColumn(t, i);
                        i++;
                        OperationGrid.Children.Add(t);
                        OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // The step is one hundredth of the range, capped at 1. Example: Min 0 and
                        // Max 50 give 0.5; Min 0 and Max 1000 give 10, which is capped to 1.
                        Double incrementResult = (p.Max - p.Min) / 100;
                        if (incrementResult > 1)
                            incrementResult = 1;
                        DoubleUpDown d = new DoubleUpDown { Tag = p, Minimum = p.Min, Maximum = p.Max, Value = p.Value, Increment = incrementResult, Margin = new Thickness(i > 0 ? 5 : 0, 0, 0, 0) };
                        // The spinner edits p.Value directly, and the PropertyChanged trigger
                        // pushes each change as it happens rather than on focus loss.
                        d.SetBinding(DoubleUpDown.ValueProperty, new Binding("Value") { Source = p, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        Grid.SetColumn(d, i);
                        i++;
                        OperationGrid.Children.Add(d);

                    }
                }
                else
                {
                    // On affiche le premier nom de variable dans un TextBlock et un ComboBox
                    OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // Single-param layout, left to right: operations combo, value spinner,
                    // optional name label, then either the input combo or the input name. The Auto
                    // column added above holds the operations combo at column 0. The input combo
                    // is built here but placed in the grid only at the end, and only if it lists
                    // more than one param.
                    ComboBox cbInput = new ComboBox { Margin = new Thickness(5, 0, 0, 0), ItemsSource = list, DisplayMemberPath = "InputName", Style = (Style)FindResource("ComboBoxStyle") };

                    // The flag keeps ParamSelectedPropertyChanged from reacting to the value these
                    // bindings assign, which would otherwise write SelectedParam again and
                    // re-enter this method while the grid is half built.
                    isBindingUpdate = true;
                    if (Context.AllUserCriterionsSelected != null)
                    {
                        BindingOperations.ClearBinding(this, ParamSelectedProperty);
                        // ParamSelected follows the copy's SelectedParam, and the input combo's
                        // selection is bound to ParamSelected, so the combo shows the param stored
                        // in the user criterion.
                        this.SetBinding(ParamSelectedProperty, new Binding("SelectedParam") { Source = Context.AllUserCriterionsSelected.Operand, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    }
                    cbInput.SetBinding(ComboBox.SelectedItemProperty, new Binding("ParamSelected") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    isBindingUpdate = false;
                    ComboBox cbOperations = new ComboBox { MinWidth = 80, Style = (Style)FindResource("ComboBoxStyle"), DisplayMemberPath = "Name" };
                    // The operation choice is stored as an index on the param object. Without a
                    // user criterion this is the listed param; with one, it is the copy's
                    // SelectedParam, so the choice is saved with the criterion.
                    if (Context.AllUserCriterionsSelected == null)
                    {
                        cbOperations.ItemsSource = ParamSelected.Operations;
                        cbOperations.SetBinding(ComboBox.SelectedIndexProperty, new Binding("OperationIndexSelected") { Source = ParamSelected, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    }
                    else
                    {
                        cbOperations.ItemsSource = Context.AllUserCriterionsSelected.Operand.SelectedParam.Operations;
                        cbOperations.SetBinding(ComboBox.SelectedIndexProperty, new Binding("OperationIndexSelected") { Source = Context.AllUserCriterionsSelected.Operand.SelectedParam, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    }
                    Grid.SetColumn(cbOperations, i);
                    i++;
                    OperationGrid.Children.Add(cbOperations);

                    // On affiche un numeric spinner
                    OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // Same step rule as in the IsAll branch: one hundredth of the range, at most
                    // 1.
                    Double incrementResult = (ParamSelected.Max - ParamSelected.Min) / 100;
                    if (incrementResult > 1)
                        incrementResult = 1;

                    DoubleUpDown d = new DoubleUpDown { Tag = ParamSelected, Minimum = ParamSelected.Min, Maximum = ParamSelected.Max, Value = ParamSelected.Value, Increment = incrementResult, Margin = new Thickness(5, 0, 0, 0), MinWidth = 50 };
                    // As with the operations combo, the value is bound to the copy's SelectedParam
                    // when a user criterion exists, otherwise to ParamSelected.
                    if (Context.AllUserCriterionsSelected == null)
                        d.SetBinding(DoubleUpDown.ValueProperty, new Binding("Value") { Source = ParamSelected, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    else
                        d.SetBinding(DoubleUpDown.ValueProperty, new Binding("Value") { Source = Context.AllUserCriterionsSelected.Operand.SelectedParam, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    Grid.SetColumn(d, i);
                    i++;
                    OperationGrid.Children.Add(d);

                    // On affiche le deuxième nom de la variable dans un TextBlock
                    if (!String.IsNullOrWhiteSpace(ParamSelected.Name))
                    {
                        OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        // Example: Name "x" with IsInput true shows "x of"; with IsInput false it
                        // shows "x".
                        TextBlock t = new TextBlock { Text = String.Format("{0}{1}", ParamSelected.Name, ParamSelected.IsInput ? " of" : ""), Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                        Grid.SetColumn(t, i);
                        i++;
                        OperationGrid.Children.Add(t);
                    }

                    // The input combo appears only when there is more than one param to choose
                    // from. With a single param, an input param shows its InputName as plain text
                    // instead, and a non-input param adds nothing.
                    if (cbInput.Items.Count > 1)
                    {
                        OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        Grid.SetColumn(cbInput, i);
                        i++;
                        OperationGrid.Children.Add(cbInput);
                    }
                    else
                    {
                        if (ParamSelected.IsInput)
                        {
                            OperationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            TextBlock t = new TextBlock { Text = ParamSelected.InputName, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                            Grid.SetColumn(t, i);
                            i++;
                            OperationGrid.Children.Add(t);
                        }
                    }
                }
            }
        }
        #endregion

        #region Event
        /// <summary>
        /// Handles the <see cref="E:RenderSizeChanged"/> event.
        /// </summary>
        /// <param name="sizeInfo">The <see cref="System.Windows.SizeChangedInfo"/> instance containing the event data.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Example: a GridList height of 200 gives a MaxHeight of 175; a height of 10 gives
            // -15, which is clamped to 0.
            base.OnRenderSizeChanged(sizeInfo);

            // On prend la hauteur du GridList - 25 (25 = hauteur de la fleche + marge)
            Double maxHeight = this.GridList.ActualHeight - 25;
            if (maxHeight < 0)
                maxHeight = 0;

            this.UseListCriteria.MaxHeight = maxHeight;
            this.UseListCriteria.InvalidateVisual();
        }
        /// <summary>
        /// Moves the PropertyChanged subscription from the old manager to the new one. The old
        /// manager is unsubscribed only when its isPropertyChanged flag is set.
        /// </summary>
        private void RobustnessConstructorControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //On se retire de l'event sur l'ancien context
            RobustnessManager context = e.OldValue as RobustnessManager;
            if (context != null)
                if (context.isPropertyChanged)
                    context.PropertyChanged -= context_PropertyChanged;
            context = e.NewValue as RobustnessManager;

            if (context != null)
            {
                context.PropertyChanged += context_PropertyChanged;

                // Selects the first user criterion, or null when there are none. If the manager
                // raises PropertyChanged for this, context_PropertyChanged loads it into the
                // control.
                context.AllUserCriterionsSelected = context.AllUserCriterions.FirstOrDefault();
            }
        }

        /// <summary>
        /// Reacts only to a change of the selected user criterion, matched by the property name
        /// taken from the lambda, and only when the new value is not null.
        /// </summary>
        void context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Notify.GetPropertyName(() => Context.AllUserCriterionsSelected))
                if (Context.AllUserCriterionsSelected != null)
                {
                    // With isUpdate set, the cascade below reads the stored criterion into the
                    // control instead of overwriting it. The ParamSelected binding to the previous
                    // criterion's operand is removed first.
                    isUpdate = true;
                    BindingOperations.ClearBinding(this, ParamSelectedProperty);
                    this.Description = Context.AllUserCriterionsSelected.Description;
                    this.CriterionSelected = null;
                    // Single requires exactly one criterion with the stored ECriterion; none or
                    // several throws InvalidOperationException. Setting it runs the whole callback
                    // chain, which may first give a criterion without an operand a copy of the
                    // first operand.
                    this.CriterionSelected = Context.AllCriterions.Single(c => c.ECriterion == Context.AllUserCriterionsSelected.Criterion);
                    if (Context.AllUserCriterionsSelected.Operand != null)
                    {
                        OperandSelected = null;
                        // The stored operand is matched to the listed one by its Operand value;
                        // nulling first forces the callback to run even if that operand is already
                        // selected.
                        OperandSelected = this.Operands.Single(o => o.Operand == Context.AllUserCriterionsSelected.Operand.Operand);
                        if (Context.AllUserCriterionsSelected.Operand.SelectedParam != null)
                        {
                            ParamSelected = null;
                            // A param matches when it has the same Input and each of its
                            // operations has a counterpart with the same Operation in the stored
                            // SelectedParam. Single again requires exactly one such param.
                            ParamSelected = OperandSelected.Params.Single(p => p.Input == Context.AllUserCriterionsSelected.Operand.SelectedParam.Input && p.Operations.All(oP => Context.AllUserCriterionsSelected.Operand.SelectedParam.Operations.Any(soP => soP.Operation == oP.Operation)));
                        }
                    }
                    // Builds the grid once, after all selections are restored, then reopens normal
                    // write-back.
                    this.InitOperationGrid();
                    isUpdate = false;
                }
        }

        /// <summary>
        /// Window.GetWindow gives null when the control is not in a window; no closing hook is
        /// attached then.
        /// </summary>
        private void RobustnessConstructorControl_Loaded(object sender, RoutedEventArgs e)
        {
            // L'application n'est pas une singleton et nous gérons un état global donc on en profite 
            // pour attendre la fermeture de la vue pour mettre à jour les données
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
                parentWindow.Closing += window_Closing;
        }
        /// <summary>
        /// Reverts an unfinished edit on close: while IsEditDescription is true, Description
        /// returns to the text saved when editing began. DescriptionPropertyChanged then writes
        /// that text back into the selected user criterion.
        /// </summary>
        private void window_Closing(Object sender, CancelEventArgs e)
        {
            // On applique la description du critère si elle en a une
            if (CancelDescriptionCommand.CanExecute(null))
                CancelDescriptionCommand.Execute(null);
        }

        #region HyperLink Event
        /// <summary>
        /// Valide l'application du cmd avec un clavier
        /// </summary>
        private void Hyperlink_KeyDown(Object sender, KeyEventArgs e)
        {
            // Space runs the hyperlink's command with its parameter, but only when the command
            // allows it; other keys are ignored.
            Hyperlink hyper = sender as Hyperlink;

            if (hyper != null && (e.Key == Key.Space && hyper.Command.CanExecute(hyper.CommandParameter)))
                hyper.Command.Execute(hyper.CommandParameter);
        }
        private void hyperRobustness_Click(Object sender, RoutedEventArgs e)
        {
            // The URI is read from the resources under the key "<ECriterion>_uri".
            // ResourceManager.GetString returns null for a missing key, so nothing is opened when
            // the criterion has no entry or a blank one.
            var test = ORWizard.Properties.Resources.ResourceManager.GetString(string.Format("{0}_uri", CriterionSelected.ECriterion.ToString()));
            if (!String.IsNullOrWhiteSpace(test))
                Process.Start(new ProcessStartInfo(test));
        }
        #endregion
        #endregion

        #region ICommand

        #region EditDescription
        /// <summary>
        /// Fait passer la vue en mode edition.
        /// </summary>
        public ICommand EditDescriptionCommand
        {
            get
            {
                // Each read of this property builds a new command from an action and a can-execute
                // check. Entering edit mode saves the current Description for a later cancel, and
                // is allowed only when not already editing.
                return new BaseCommand(() =>
                                          {
                                              IsEditDescription = true;
                                              _oldDescription = this.Description;
                                          },
                                      () => !IsEditDescription);
            }
        }
        #endregion
        #region ApplyDescription
        /// <summary>
        /// Replace le texte saisi dans l'ancien et passe en mode normal.
        /// </summary>
        public ICommand ApplyDescriptionCommand
        {
            get
            {
                // Leaving edit mode is all that applying needs, because DescriptionPropertyChanged
                // already wrote each change into the selected user criterion. It is allowed only
                // in edit mode with non-blank text that, after removing spaces, matches no other
                // user criterion's description. Example: "Test 1" is refused when another
                // criterion is named "Test1". The comparison is case-sensitive and removes only
                // ordinary spaces.
                return new BaseCommand(() =>
                {
                    IsEditDescription = false;
                },
                          () => IsEditDescription && !String.IsNullOrWhiteSpace(this.Description) && (Context == null || (Context != null && !Context.AllUserCriterions.Where(c => c != Context.AllUserCriterionsSelected).Select(s => s.Description.Replace(" ", "")).Any(t => t == this.Description.Replace(" ", "")))));
            }
        }
        #endregion

        #region CancelDescription
        /// <summary>
        /// Annule l'opération d'edition de la Description et repasse en mode normal.
        /// </summary>
        public ICommand CancelDescriptionCommand
        {
            get
            {
                // Restores the saved text and leaves edit mode. The restored value is written back
                // into the selected user criterion through DescriptionPropertyChanged.
                return new BaseCommand(() =>
                                          {
                                              this.Description = this._oldDescription;
                                              IsEditDescription = false;
                                          },
                                      () => IsEditDescription);
            }
        }
        #endregion
        #endregion
    }
}
