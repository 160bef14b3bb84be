using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BrineLia;
using ORWizard.Robustness.Enums;
using ORWizard.Robustness.Model.SerializeModel;
using ORWizard.Properties;

namespace ORWizard.Robustness.Model
{
    /// <summary>
    /// Base class for input paramerters
    /// </summary>
    public class RobustnessBaseParamIn : Notify
    {
        private double _value;
        /// <summary>
        /// Specific(local) input value 
        /// </summary>
        public double Value
        {
            get { return _value; }
            set 
            { 
                _value = value;

                OnPropertyChanged(() => Value);
            }
        }
        /// <summary>
        /// Name of the parameter
        /// </summary>
        public virtual string Name
        {
            get;
            protected set;
        }
        /// <summary>
        /// Minimum of the parameter
        /// </summary>
        public double Min { get; set; }
        /// <summary>
        /// Maxinmum of the parameter
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Contains list of operations that can be computed
        /// </summary>
        public List<OperationHelper> Operations { get; private set; }

        private int _operationIndexSelected;
        /// <summary>
        /// Specific index from serie of operations
        /// </summary>
        public int OperationIndexSelected
        {
            get { return _operationIndexSelected; }
            set
            {
                _operationIndexSelected = value;

                OnPropertyChanged(() => OperationIndexSelected);
            }
        }

        /// <summary>
        /// Determines whether operations list conatins more thant one element
        /// </summary>
        public bool IsOperationsChange
        {
            get { return (Operations != null && Operations.Count > 1); }
        }

        /// <summary>
        /// Value of the refering of Optimization List<param name="Item2"></param> (obsolete Local, Model, Global)
        /// </summary>
        public ERobustnessInput Input
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the refering of Optimization List<param name="Item2"></param>
        /// </summary>
        public string InputName
        {
            get { return Resources.ResourceManager.GetString(Input.ToString()); }
        }

        /// <summary>
        /// Determines whether the value of input type is not ERobustnessInput.None
        /// </summary>
        public bool IsInput
        {
            get { return Input != ERobustnessInput.None; }
        }

        /// <summary>
        /// Inicialized instance of input base class
        /// </summary>
        /// <param name="value">specific value</param>
        /// <param name="name">name of the parameter</param>
        /// <param name="min">number minimum value</param>
        /// <param name="max">number maximum value</param>
        /// <param name="operations">posible operations</param>
        public RobustnessBaseParamIn(double value, string name, double min, double max, IEnumerable<ERobustnessOperation> operations, ERobustnessInput input = ERobustnessInput.None)
        {
            Value = value;
            Name = name;
            Min = min;
            Max = max;

            Operations = new List<OperationHelper>();
            if (operations != null)
            {
                foreach (ERobustnessOperation _enum in operations)
                {
                    Operations.Add(new OperationHelper(_enum));
                }

                OperationIndexSelected = 0;
            }

            Input = input;

            base.OnPropertyChanged(() => IsOperationsChange);
        }

        /// <summary>
        /// Compares specific instance with RobustnessBaseParamInSerialize instance
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool CompareSerialize(RobustnessBaseParamInSerialize param)
        {
            if (param == null)
            {
                return false;
            }

            return (Name == param.Name && Input == param.Input && Operations.All(o => param.Operations.Contains(o.Operation)));
        }
    }
}
