using System.Linq;

using OptimizationAlgoritms.interop;

namespace ORWizard.Model
{
    /// <summary>
    /// Informations about GA
    /// </summary>
    public class GAProperties
    {
        #region Fields

        /// <summary>
        /// Number of candidates in the generation
        /// </summary>
        private uint _poulationSize = 6;
        /// <summary>
        /// Number of candidates in the generation
        /// </summary>
        public uint PopulationSize
        {
            get { return _poulationSize; }
            set
            {
                if (value >= 6)
                {
                    _poulationSize = value;
                }
            }
        }

        /// <summary>
        /// Initialized value of _poulationSize
        /// </summary>
        private uint _poulationSizeInit;

        /// <summary>
        /// Cross over probability
        /// </summary>
        private double _crossOverProbability = 0.95;

        /// <summary>
        /// Cross over probability
        /// </summary>
        public double CrossOverProbability
        {
            get { return _crossOverProbability; }
            set
            {
                if (value >= 1e-16 && value <= 1.0)
                {
                    _crossOverProbability = value;
                }
            }
        }
        /// <summary>
        /// Initialized value of _crossOverProbability
        /// </summary>
        private double _crossOverProbabilityInit;

        /// <summary>
        /// Mutation probability
        /// </summary>
        private double _mutationProbability = 0.05;

        /// <summary>
        /// Mutation probability
        /// </summary>
        public double MutationProbability
        {
            get { return _mutationProbability; }
            set
            {
                if (value >= 1e-16 && value <= 1.0)
                {
                    _mutationProbability = value;
                }
            }
        }

        /// <summary>
        /// Initialized value of _mutationProbability
        /// </summary>
        private double _mutationProbabilityInit;

        /// <summary>
        /// Convergence type
        /// </summary>
        private bool _isConvergenceTypeNumberInit;

        /// <summary>
        /// Convergence type
        /// </summary>
        public bool IsConvergenceTypeNumber { get; set; }

        /// <summary>
        /// Number of estimations
        /// </summary>
        private uint _generationCount = 2;

        /// <summary>
        /// Initialized value of _generationCount
        /// </summary>
        private uint _generationCountInit;

        /// <summary>
        /// Number of estimations
        /// </summary>
        public uint GenerationCount
        {
            get { return _generationCount; }
            set
            {
                if (value >= 1)
                {
                    _generationCount = value;
                }
            }
        }

        /// <summary>
        /// estimations 
        /// </summary>
        private uint _minGenerationCount = 1;

        /// <summary>
        /// estimations 
        /// </summary>
        public uint MinGenerationCount
        {
            get { return _minGenerationCount; }
            set
            {
                if (value >= 1 && value <= _generationCount)
                {
                    _minGenerationCount = value;
                }
            }
        }

        /// <summary>
        /// Initialized value of _minGenerationCount
        /// </summary>
        private uint _minGenerationCountInit;

        /// <summary>
        /// Criteria change
        /// </summary>
        private double _convergenceRate = 0.99;

        /// <summary>
        /// Criteria change
        /// </summary>
        public double ConvergenceRate
        {
            get { return _convergenceRate; }
            set
            {
                if (value >= 1e-16 && value <= 1.0)
                {
                    _convergenceRate = value;
                }
            }
        }

        /// <summary>
        /// Initialized value of _convergenceRate
        /// </summary>
        private double _convergenceRateInit;

        /// <summary>
        /// Specifies the replacement scheme applied of the global properties.
        /// </summary>
        private bool _isEnableElitism = true;

        /// <summary>
        /// Initialized value of _isEnableElitism
        /// </summary>
        private bool _isEnableElitismInit;

        /// <summary>
        /// Specifies the replacement scheme applied of the global properties.
        /// </summary>
        public bool IsEnableElitism
        {
            get { return _isEnableElitism; }
            set
            {
                _isEnableElitism = value;
            }
        }

        /// <summary>
        /// Initialized value of _replacementSchemeInit
        /// </summary>
        private EReplacementScheme _replacementSchemeInit;

        /// <summary>
        /// Specifies the replacement scheme applied of the global properties.
        /// </summary>
        private EReplacementScheme _replacementScheme;

        /// <summary>
        /// Specifies the replacement scheme applied of the global properties.
        /// </summary>
        public EReplacementScheme ReplacementScheme
        {
            get { return _replacementScheme; }
            set { _replacementScheme = value; }
        }

        /// <summary>
        /// Initialized value of _offspringNumber
        /// </summary>
        private uint _offspringNumberInit;


        /// <summary>
        /// This member is only valid if ReplacementScheme is set to
        /// SteadyStateWithChildReplacement and SteadyStateWithParentReplacement
        /// </summary>
        private uint _offspringNumber = 2;

        /// <summary>
        /// This member is only valid if ReplacementScheme is set to
        /// SteadyStateWithChildReplacement and SteadyStateWithParentReplacement
        /// </summary>
        public uint OffspringNumber
        {
            get { return _offspringNumber; }
            set
            {
                if (value >= 2 && value <= _poulationSize)
                {
                    _offspringNumber = value;
                }
            }
        }

        #endregion

        #region Methods

        #region RevertToInitValues

        /// <summary>
        /// Revert all values from the initialized values
        /// </summary>
        public void RevertToInitValues()
        {
            _poulationSize = _poulationSizeInit;
            _crossOverProbability = _crossOverProbabilityInit;
            _mutationProbability = _mutationProbabilityInit;
            IsConvergenceTypeNumber = _isConvergenceTypeNumberInit;
            _generationCount = _generationCountInit;
            _minGenerationCount = _minGenerationCountInit;
            _convergenceRate = _convergenceRateInit;
            _isEnableElitism = _isEnableElitismInit;
            _replacementScheme = _replacementSchemeInit;

            _offspringNumber = _offspringNumberInit;
        }

        #endregion

        #region ApplyNewInitValue

        /// <summary>
        /// Applying current values to initialized values
        /// </summary>
        public void ApplyNewInitValue()
        {
            _poulationSizeInit = _poulationSize;
            _crossOverProbabilityInit = _crossOverProbability;
            _mutationProbabilityInit = _mutationProbability;
            _isConvergenceTypeNumberInit = IsConvergenceTypeNumber;
            _generationCountInit = _generationCount;
            _minGenerationCountInit = _minGenerationCount;
            _convergenceRateInit = _convergenceRate;
            _isEnableElitismInit = _isEnableElitism;
            _replacementSchemeInit = _replacementScheme;

            _offspringNumberInit = _offspringNumber;
        }

        #endregion

        #endregion
    }
}
