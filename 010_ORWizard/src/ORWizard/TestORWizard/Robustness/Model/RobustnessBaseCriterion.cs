/*
 * Builds a criterion object for one robustness criterion value, pairing it with a display name
 * from the resources and a preset list of operands chosen by the criterion kind. Callers go
 * through GetCriterion because the constructor is private. The constructor fills the operand list
 * once from OperandsOfCriterionType and keeps it for the object's lifetime. Name is looked up
 * again on every read rather than stored. Operands is handed out as an IEnumerable over that same
 * internal list.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using ORWizard.Properties;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;
using ORWizard.Robustness.Model.Operand;
using VisualLibrary.Common;

namespace ORWizard.Robustness.Model
{
    public class RobustnessBaseCriterion
    {
        private List<IRobustnessOperand> _operands;
        public ERobustnessCriterion ECriterion { get; private set; }
        /// <summary>
        /// Recomputed on each access from the stored ECriterion, so it follows the current resource
        /// culture.
        /// </summary>
        public string Name { get { return NameCriterionOfType(ECriterion); } }
        public IEnumerable<IRobustnessOperand> Operands { get { return _operands; } }
        private RobustnessBaseCriterion(ERobustnessCriterion eCriterion)
        {
            ECriterion = eCriterion;
            _operands = OperandsOfCriterionType(eCriterion);
        }
        public static RobustnessBaseCriterion GetCriterion(ERobustnessCriterion eCriterion)
        {
            return new RobustnessBaseCriterion(eCriterion);
        }
        public static string NameCriterionOfType(ERobustnessCriterion ERCriterion)
        {
            // The resource key is the enum member's name, e.g. ERobustnessCriterion.NetProfit
            // looks up the key "NetProfit"; ResourceManager.GetString returns null when no such
            // key exists.
            return Resources.ResourceManager.GetString(ERCriterion.ToString());
        }
        /// <summary>
        /// Each listed case adds exactly one operand, so the result has one element for those
        /// criteria. The default case leaves the list empty, so any other criterion value yields a
        /// criterion with no operands.
        /// </summary>
        private static List<IRobustnessOperand> OperandsOfCriterionType(ERobustnessCriterion ERCriterion)
        {
            List<IRobustnessOperand> _result = new List<IRobustnessOperand>();
            switch (ERCriterion)
            {
                // Money and plain-number operands offer a single comparison: MoreEqually for the
                // profit-type criteria and LessEqually for the drawdown one. The third argument is
                // int.MaxValue in every money case.
                case ERobustnessCriterion.StrategyNetProfit:
                    _result.Add(new ROperandMoney(0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.NetProfit:
                    _result.Add(new ROperandMoney(0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.MaxDrawDown:
                    _result.Add(new ROperandMoney(0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.LessEqually }));
                    break;

                case ERobustnessCriterion.NumberOfTrades:
                    _result.Add(new ROperandNumber("", 0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.Efficiency:
                    // The two percent criteria here pass 100 as the third argument, while
                    // SingleRunContribution and MaxDDAnySingleRun below pass int.MaxValue.
                    _result.Add(new ROperandPercent(0, 0, 100, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.NumOfProfitableRuns:
                    _result.Add(new ROperandPercent(0, 0, 100, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.SingleRunContribution:
                    // Only this case and MaxDDAnySingleRun pass a list of ERobustnessInput values
                    // to the operand; the other cases use the shorter constructor.
                    _result.Add(new ROperandPercent(0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.LessEqually },
                        new List<ERobustnessInput>{ERobustnessInput.TotalProfit, ERobustnessInput.ProfitableRunTotal}));
                    break;
                case ERobustnessCriterion.MaxDDAnySingleRun:
                    _result.Add(new ROperandPercent(0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.LessEqually },
                        new List<ERobustnessInput> { ERobustnessInput.NetProfit}));
                    break;
                case ERobustnessCriterion.ProfitFactor:
                    _result.Add(new ROperandNumber("", 0, 0, int.MaxValue, new ERobustnessOperation[] { ERobustnessOperation.MoreEqually }));
                    break;
                case ERobustnessCriterion.CustomFitnessFunction:
                    // The only case that uses int.MinValue as the third argument and offers all
                    // five comparison operations.
                    _result.Add(new ROperandNumber("",0,int.MinValue,int.MaxValue,
                        new[] { ERobustnessOperation.More, ERobustnessOperation.MoreEqually, ERobustnessOperation.Equally, ERobustnessOperation.LessEqually, ERobustnessOperation.Less}));
                    break;
                default:
                    break;
            }
            return _result;
        }

    }
}
