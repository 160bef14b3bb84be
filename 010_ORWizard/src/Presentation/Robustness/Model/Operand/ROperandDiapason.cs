/*
 * Models a closed range operand as a pair of bound parameters, a lower bound tested with
 * MoreEqually and an upper bound tested with LessEqually, both limited by the same min and max.
 * IsAll is fixed to true and Copy rebuilds an equal operand from the stored parameters.
 */
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Interface;
using ORWizard.Properties;
using System.Collections.Generic;
using System.Linq;

namespace ORWizard.Robustness.Model.Operand
{
    /// <summary>
    /// Apply to Diapasone
    /// </summary>
    public class ROperandDiapason : ROperandBase
    {
        #region Properties

        public override ERobustnessOperand Operand
        {
            get { return Enums.ERobustnessOperand.Diapasone; }
        }

        public override bool IsAll
        {
            get { return true; }
        }

        #endregion
        /// <summary>
        /// The list order is a contract: index 0 holds the lower bound and index 1 the upper bound,
        /// and Copy reads them back by those positions.
        /// </summary>
        public ROperandDiapason(double from, double to, double min, double max)
        {
            Params = new List<RobustnessBaseParamIn>()
            {
                new RobustnessBaseParamIn(from, Resources.From, min, max, 
                    new List<ERobustnessOperation>(){ERobustnessOperation.MoreEqually}, Enums.ERobustnessInput.None),
                new RobustnessBaseParamIn(to, Resources.To, min, max,
                    new List<ERobustnessOperation>(){ERobustnessOperation.LessEqually}, Enums.ERobustnessInput.None)
            };
        }

        #region Public methods

        /// <summary>
        /// Min and Max come from the first parameter only, which matches the second because the
        /// constructor gives both the same limits.
        /// </summary>
        public override IRobustnessOperand Copy()
        {
            return new ROperandDiapason(
                (double)this.Params.ElementAt(0).Value,
                (double)this.Params.ElementAt(1).Value,
                this.Params.ElementAt(0).Min,
                this.Params.ElementAt(0).Max);
        }

        #endregion
    }
}
