/*
 * User-defined robustness criterion: a criterion type plus an operand whose params hold
 * thresholds. It builds a short text summary and tests arrays of values against the selected
 * param. When the operand's IsAll is set, it uses an inclusive Min–Max range; otherwise it uses
 * the param's selected comparison. It listens to the operand and to each of its params, re-raises
 * two named notifications and refreshes MiniDescription. The Operand setter moves these
 * subscriptions, and Dispose removes them and disposes the operand.
 */
using BrineLia;
using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

using ORWizard.Robustness.Interface;

using ORWizard.Robustness.Enums;

using VisualLibrary.Converters;
using System.Globalization;

namespace ORWizard.Robustness.Model
{
    public class RobustnessUserCriterion : Notify, IDisposable
    {
        /// <summary>
        /// Formats param values as currency for Money operands and as plain numbers otherwise.
        /// </summary>
        DigitsFormatViewConverter _dfvConv = new DigitsFormatViewConverter();

        DateTime _createdTime = DateTime.Now;
        public DateTime CreatedTime { get { return _createdTime; } set { _createdTime = value; OnPropertyChanged(() => CreatedTime); } }

        string _description;
        public string Description { get { return _description; } set { _description = value; OnPropertyChanged(() => Description); } }

        ERobustnessCriterion _criterion;
        /// <summary>
        /// MiniDescription and NameCriterion both derive from Criterion, so they are raised here as
        /// well.
        /// </summary>
        public ERobustnessCriterion Criterion { get { return _criterion; } set { _criterion = value; OnPropertyChanged(() => Criterion); OnPropertyChanged(() => MiniDescription); OnPropertyChanged(() => NameCriterion); } }

        public string NameCriterion { get { return RobustnessBaseCriterion.NameCriterionOfType(Criterion); } }

        IRobustnessOperand _operand;
        public IRobustnessOperand Operand
        {
            get { return _operand; }
            set
            {
                // The old operand is unsubscribed before the field is replaced and the new one
                // subscribed. Otherwise the old operand would keep refreshing this object.
                Unsubscribe();
                _operand = value;
                Subscribe();
                OnPropertyChanged(() => MiniDescription);
                OnPropertyChanged(() => this.Operand);
            }
        }

        bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged(() => IsSelected); } }

        bool _isView;
        public bool IsView { get { return _isView; } set { _isView = value; OnPropertyChanged(() => IsView); } }

        /// <summary>
        /// Built fresh on each read and needs a non-null Operand. Example: criterion "X" with
        /// operation "≥", value 5 and param "P" gives "X ≥ 5 P", with " of" plus the input name
        /// added when the param is an input.
        /// </summary>
        public string MiniDescription
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("{0} ", NameCriterion));
                if (Operand.IsAll)
                {
                    for (int i = 0; i < Operand.Params.Count(); i++)
                    {
                        RobustnessBaseParamIn param = Operand.Params.ElementAt(i);
                        sb.Append(string.Format("{0} {1}", param.Name, _dfvConv.Convert(param.Value, typeof(double), Operand.Operand == ERobustnessOperand.Money ? "currency" : "number", CultureInfo.CurrentCulture)));
                        // The comma goes only between params, never after the last one.
                        if (i < Operand.Params.Count() - 1)
                            sb.Append(", ");
                    }
                }
                else
                {
                    RobustnessBaseParamIn param = Operand.SelectedParam;
                    if (param != null)
                    {
                        sb.Append(string.Format("{0} {1} {2}", param.Operations[param.OperationIndexSelected].Name, _dfvConv.Convert(param.Value, typeof(double), Operand.Operand == ERobustnessOperand.Money ? "currency" : "number", CultureInfo.CurrentCulture), param.Name));
                        if (param.IsInput)
                            sb.Append(string.Format(" of {0}", param.InputName));
                    }
                }
                return sb.ToString();
            }
        }

        void Subscribe()
        {
            if (_operand != null)
            {
                // The operand is hooked only when it derives from Notify. Each param is hooked on
                // its own, and all go to the same handler.
                Notify opNotify = _operand as Notify;
                if (opNotify != null) opNotify.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RobustnessOperand_PropertyChanged);
                if (_operand != null && _operand.Params != null)
                {
                    foreach (var param in _operand.Params)
                        param.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RobustnessOperand_PropertyChanged);
                }
            }
        }

        void Unsubscribe()
        {
            if (_operand != null)
            {
                if (_operand.Params != null)
                {
                    // Removing with a new delegate still works because delegates compare equal by
                    // target and method.
                    foreach (var param in _operand.Params)
                        if (param.isPropertyChanged) param.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(RobustnessOperand_PropertyChanged);
                }
                Notify opNotify = _operand as Notify;
                if (opNotify != null)
                    if (opNotify.isPropertyChanged) opNotify.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(RobustnessOperand_PropertyChanged);
            }
        }

        /// <summary>
        /// Null or empty input returns false. Every value must pass, and any NaN fails the test.
        /// Example with IsAll, Min 0 and Max 10: {3, 10} passes but {3, 11} fails.
        /// </summary>
        public bool GetIsPassedRobustness(double[] values)
        {
            bool isPassed = false;
            if (values != null && values.Any())
            {
                if (Operand.IsAll)
                    isPassed = values.All(v => !double.IsNaN(v) && v >= Operand.SelectedParam.Min && v <= Operand.SelectedParam.Max);
                else
                {
                    // Example: with Less and Value 5, {1, 4} passes but {1, 5} fails. An operation
                    // not listed in the switch leaves the result false.
                    ERobustnessOperation op = Operand.SelectedParam.Operations[Operand.SelectedParam.OperationIndexSelected].Operation;
                    switch (op)
                    {
                        case ERobustnessOperation.Equally: isPassed = values.All(v => !double.IsNaN(v) && v == Operand.SelectedParam.Value); break;
                        case ERobustnessOperation.Less: isPassed = values.All(v => !double.IsNaN(v) && v < Operand.SelectedParam.Value); break;
                        case ERobustnessOperation.LessEqually: isPassed = values.All(v => !double.IsNaN(v) && v <= Operand.SelectedParam.Value); break;
                        case ERobustnessOperation.More: isPassed = values.All(v => !double.IsNaN(v) && v > Operand.SelectedParam.Value); break;
                        case ERobustnessOperation.MoreEqually: isPassed = values.All(v => !double.IsNaN(v) && v >= Operand.SelectedParam.Value); break;
                    }
                }
            }
            return isPassed;
        }

        void RobustnessOperand_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool isChanged = false;
            // Only these two notification names are passed on; each is followed by a
            // MiniDescription refresh. Other names are ignored.
            if (e.PropertyName == "OnChangeRobustnessOperand")
            {
                OnPropertyChanged(() => "OnChangeRobustnessOperand");
                isChanged = true;
            }
            else if (e.PropertyName == "OnChangeRobustnessBaseParamIn")
            {
                OnPropertyChanged(() => "OnChangeRobustnessBaseParamIn");
                isChanged = true;
            }
            if (isChanged)
                OnPropertyChanged(() => MiniDescription);

        }

        public void Dispose()
        {
            // Handlers are removed before the operand is disposed, so disposing it cannot call
            // back into this object.
            Unsubscribe();
            IDisposable opIDisposable = Operand as IDisposable;
            if (opIDisposable != null) opIDisposable.Dispose();
        }
		}
}
