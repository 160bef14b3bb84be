/*
 * Wraps an optimization manager's algorithm settings as bindable properties for a WPF wizard step:
 * the choice between exhaustive and genetic search (optimal or custom), plus genetic-algorithm
 * parameters for a basic and an incremental subtype. Each subtype has a local GAProperties copy,
 * and most parameter properties read and write the copy chosen by IsGASubTypeBasic. Init stores
 * the manager, loads its values through InitDefParams and snapshots them with ApplyNewInitValue.
 * RevertToInitValues restores that snapshot, and SaveToContainer writes the local values back to
 * the manager's interfaces. Dispose releases the cached interface views and detaches from the step
 * view model.
 */
using OptimizationAlgoritms.interop;
using OptimizeManager.interop;
using ORWizard.Enums;
using ORWizard.ViewModel;
using BrineLia;
using BrineLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace ORWizard.Model
{
    public class OptimizeMethod : Notify, IDisposable
    {
        /// <summary>
        /// Starts as true, so CurrentGAProperties selects the basic copy until InitDefParams reads
        /// the manager's current algorithm.
        /// </summary>
        private bool _isGASubTypeBasic = true;
        /// <summary>
        /// Cached interface views of IOptManager, filled on first access by the getters below and
        /// released in Dispose.
        /// </summary>
        private OptimizeManager.interop.IOptAlgorithmProps _iOptAlgProps = null;
        private OptimizeManager.interop.IGAOptAlgorithmPropertiesSelector _iGAOptAlgProps = null;
        /// <summary>
        /// Holds one local copy per subtype; GA_TypeCount has no entry, which is why both loops
        /// over the enum skip it.
        /// </summary>
        private Dictionary<OptimizeManager.interop.EGAAlorithmType, GAProperties> _gaProperties = new Dictionary<OptimizeManager.interop.EGAAlorithmType, GAProperties>
        { { OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic, new GAProperties() },
          { OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental, new GAProperties() }};
        /// <summary>
        /// Upper bound used by MaxOffSpring; Init replaces it with the manager's
        /// MaxOffspringNumber.
        /// </summary>
        private uint _maxOffSpringConst = 10;
        /// <summary>
        /// Snapshot taken by ApplyNewInitValue and restored by RevertToInitValues, together with
        /// _isGASubTypeBasicInit.
        /// </summary>
        private EOptAlgGroupType _optAlgGroupInit;
        private EOptAlgGroupType _optAlgGroup;

        private bool _isGASubTypeBasicInit;
        /// <summary>
        /// True only while InitDefParams runs; it stops the IsGASubTypeBasic setter from saving and
        /// recomputing, and makes SaveToContainer a no-op.
        /// </summary>
        private bool _isInitialization;
        /// <summary>
        /// Supplies InputsStepCount for MaxPopulationSize; stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private OptimizeStepVM _optVM;

        private OptimizeManager.interop.IOptimizeManager IOptManager { get; set; }
        /// <summary>
        /// Lazily casts the manager; if the cast fails the field stays null and the cast is retried
        /// on the next read.
        /// </summary>
        private OptimizeManager.interop.IOptAlgorithmProps IOptAlgProps
        {
          get 
          {
            if (_iOptAlgProps == null)
              _iOptAlgProps = IOptManager as OptimizeManager.interop.IOptAlgorithmProps;
            return _iOptAlgProps;
          }
        }
        private OptimizeManager.interop.IGAOptAlgorithmPropertiesSelector IGAOptAlgProps
        {
          get 
          {
            if (_iGAOptAlgProps == null)
              _iGAOptAlgProps = IOptManager as OptimizeManager.interop.IGAOptAlgorithmPropertiesSelector;
            return _iGAOptAlgProps;
          }
        }

        /// <summary>
        /// The setter does no equality check and raises change notifications for every flag derived
        /// from the group, so all bound radio buttons refresh together.
        /// </summary>
        public EOptAlgGroupType OptAlgGroup 
        {
          get { return _optAlgGroup; }
          set 
          { 
            _optAlgGroup = value;
            OnPropertyChanged(() => IsExhaustive);
            OnPropertyChanged(() => IsGenetic_Optimal);
            OnPropertyChanged(() => IsGenetic_Custom);
            OnPropertyChanged(() => UsingGA);
            OnPropertyChanged(() => IsGenethic);
            OnPropertyChanged(() => IsGenethicToggle);
          }
        }

        /// <summary>
        /// Radio-button style: only a true value while not already exhaustive changes the group,
        /// and a false value is ignored, so unchecking never leaves the group undefined.
        /// </summary>
        public bool IsExhaustive
        {
          get { return OptAlgGroup == EOptAlgGroupType.Exhaustive; }
          set
          {
            if (!IsExhaustive)
            {
              if (value)
              {
                OptAlgGroup = EOptAlgGroupType.Exhaustive;
              }
            }
          }
        }

        /// <summary>
        /// Any non-exhaustive group counts as genetic; choosing genetic from exhaustive always
        /// starts in optimal mode.
        /// </summary>
        public bool IsGenethic
        {
          get { return !(OptAlgGroup == EOptAlgGroupType.Exhaustive); }
          set
          {
            if (!IsGenethic)
            {
              if (value)
              {
                IsGenetic_Optimal = true;
              }
            }
          }
        }

        /// <summary>
        /// True selects custom mode and false selects optimal mode. Setting false while exhaustive
        /// therefore also switches to Genetic_Optimal.
        /// </summary>
        public bool IsGenethicToggle
        {
          get { return (OptAlgGroup == EOptAlgGroupType.Genetic_Custom); }
          set
          {
            if (value)
            {
              IsGenetic_Custom = true;
            }
            else
            {
              IsGenetic_Optimal = true;
            }
          }
        }

        /// <summary>
        /// Entering optimal mode clears the manager's custom flag and asks it to compute optimal
        /// parameters. The computed values are reloaded through InitDefParams only when that call
        /// succeeds; the error message is discarded. InitDefParams keeps the group, because UsingGA
        /// is already true.
        /// </summary>
        public bool IsGenetic_Optimal
        {
          get { return OptAlgGroup == EOptAlgGroupType.Genetic_Optimal; }
          set
          {
            if (!IsGenetic_Optimal)
            {
              if (value)
              {
                OptAlgGroup = EOptAlgGroupType.Genetic_Optimal;
                if (IGAOptAlgProps != null)
                {
                  IGAOptAlgProps.IsCustomParams = false;
                  string errMessage;
                  if (IGAOptAlgProps.CalculateOptimalParams(out errMessage))
                    InitDefParams();
                }
              }
            }
          }
        }

        /// <summary>
        /// Entering custom mode only sets the manager's flag; the local parameter values stay as
        /// they are.
        /// </summary>
        public bool IsGenetic_Custom
        {
          get { return OptAlgGroup == EOptAlgGroupType.Genetic_Custom; }
          set
          {
            if (!IsGenetic_Custom)
            {
              if (value)
              {
                OptAlgGroup = EOptAlgGroupType.Genetic_Custom;
                if (IGAOptAlgProps != null)
                  IGAOptAlgProps.IsCustomParams = true;
              }
            }
          }
        }

        public bool UsingGA
        {
          get
          {
            return !(OptAlgGroup == EOptAlgGroupType.Exhaustive);
          }
        }

        /// <summary>
        /// Population size bounds MaxOffSpring. For the incremental subtype, offspring is clamped
        /// to the new maximum. Example: with MaxOffSpringConst 10, population 12 gives a maximum of
        /// 6, so an offspring count of 8 becomes 6.
        /// </summary>
        public uint PopulationSize
        {
          get { return CurrentGAProperties.PopulationSize; }
          set
          {
            CurrentGAProperties.PopulationSize = value;
            OnPropertyChanged(() => PopulationSize);
            OnPropertyChanged(() => MaxOffSpring);

            if (!IsGASubTypeBasic)
            {
              if (GAPropertiesIncremental.OffspringNumber > MaxOffSpring)
              {
                GAPropertiesIncremental.OffspringNumber = MaxOffSpring;
                OnPropertyChanged(() => OffspringNumber);
              }
            }
          }
        }

        public double CrossOverProbability
        {
          get { return CurrentGAProperties.CrossOverProbability; }
          set
          {
            CurrentGAProperties.CrossOverProbability = value;
            OnPropertyChanged(() => CrossOverProbability);
          }
        }

        public double MutationProbability
        {
          get { return CurrentGAProperties.MutationProbability; }
          set
          {
            CurrentGAProperties.MutationProbability = value;
            OnPropertyChanged(() => MutationProbability);
          }
        }

        public bool IsConvergenceTypeNumber
        {
          get { return CurrentGAProperties.IsConvergenceTypeNumber; }
          set
          {
            CurrentGAProperties.IsConvergenceTypeNumber = value;
            
            OnPropertyChanged(() => IsConvergenceTypeNumber);
          }
        }
        
        /// <summary>
        /// Keeps MinGenerationCount no larger than GenerationCount. Example: setting 50 while the
        /// minimum is 80 lowers the minimum to 50 and notifies it.
        /// </summary>
        public uint GenerationCount
        {
          get { return CurrentGAProperties.GenerationCount; }
          set
          {
            CurrentGAProperties.GenerationCount = value;
            if (CurrentGAProperties.MinGenerationCount > CurrentGAProperties.GenerationCount)
            {
              CurrentGAProperties.MinGenerationCount = CurrentGAProperties.GenerationCount;
              OnPropertyChanged(() => MinGenerationCount);
            }
            OnPropertyChanged(() =>GenerationCount);
          }
        }

        /// <summary>
        /// Always reads and writes the incremental copy, whatever subtype is selected.
        /// </summary>
        public uint OffspringNumber
        {
          get { return GAPropertiesIncremental.OffspringNumber; }
          set
          {
            GAPropertiesIncremental.OffspringNumber = value;
            OnPropertyChanged(() => OffspringNumber);
          }
        }

        public uint MinGenerationCount
        {
          get { return CurrentGAProperties.MinGenerationCount; }
          set
          {
            CurrentGAProperties.MinGenerationCount = value;
            OnPropertyChanged(() => MinGenerationCount);
          }
        }

        public double ConvergenceRate
        {
          get { return CurrentGAProperties.ConvergenceRate; }
          set
          {
            CurrentGAProperties.ConvergenceRate = value;
            OnPropertyChanged(() => ConvergenceRate);
          }
        }

        /// <summary>
        /// Outside initialization, a subtype switch in optimal mode first writes the state to the
        /// manager without taking a snapshot, so CurrentAlgorithm reflects the new subtype. It then
        /// recomputes and reloads the optimal parameters. All GA properties are re-notified because
        /// they now read the other copy.
        /// </summary>
        public bool IsGASubTypeBasic
        {
          get { return _isGASubTypeBasic; }
          set
          {
            _isGASubTypeBasic = value;
            if (!_isInitialization)
            {
              if (IsGenetic_Optimal)
              {
                SaveToContainer(false);
                if (CalculateOptimalParams())
                  InitDefParams();
              }
              OnChangeGAProperties();
            }
            OnPropertyChanged(() => IsGASubTypeBasic);
          }

        }

        /// <summary>
        /// Returns false when the manager exposes no GA selector. The subtype flag is saved and
        /// restored around the manager call.
        /// </summary>
        public bool CalculateOptimalParams()
        {
          bool result = false;
          bool isGASubTypeBasic = _isGASubTypeBasic; 
          string errMessage = "";

          if (IGAOptAlgProps != null)
            result = IGAOptAlgProps.CalculateOptimalParams(out errMessage);
          _isGASubTypeBasic = isGASubTypeBasic;
          return result;
        }

        /// <summary>
        /// Basic copy when IsGASubTypeBasic is true, otherwise incremental; every shared GA
        /// property routes through this.
        /// </summary>
        private GAProperties CurrentGAProperties
        {
          get { return _gaProperties[IsGASubTypeBasic ? OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic :
                                                        OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental]; }
        }

        private GAProperties GAPropertiesBasic
        {
          get { return _gaProperties[OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic]; }
        }

        private GAProperties GAPropertiesIncremental
        {
          get { return _gaProperties[OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental]; }
        }

        /// <summary>
        /// Elitism exists only on the basic copy.
        /// </summary>
        public bool IsEnableElitism
        {
          get { return GAPropertiesBasic.IsEnableElitism; }
          set
          {
            GAPropertiesBasic.IsEnableElitism = value;
            OnPropertyChanged(() => IsEnableElitism);
          }
        }

        /// <summary>
        /// Backed by the incremental copy; the setter notifies only the three radio flags derived
        /// from the scheme.
        /// </summary>
        public EReplacementScheme ReplacementScheme
        {
          get { return GAPropertiesIncremental.ReplacementScheme; }
          set
          {
            GAPropertiesIncremental.ReplacementScheme = value;
            OnPropertyChanged(() => IsRSRandom);
            OnPropertyChanged(() => IsRSParent);
            OnPropertyChanged(() => IsRSWorst);
          }
        }

        /// <summary>
        /// Radio-button pattern, as in IsExhaustive: only a true value that changes the scheme is
        /// applied.
        /// </summary>
        public bool IsRSRandom
        {
          get { return ReplacementScheme == EReplacementScheme.eRandom; }
          set
          {
            if (!IsRSRandom)
            {
              if (value)
                ReplacementScheme = EReplacementScheme.eRandom;
            }
          }
        }

        public bool IsRSParent
        {
          get { return ReplacementScheme == EReplacementScheme.eParent; }
          set
          {
            if (!IsRSParent)
            {
              if (value)
                ReplacementScheme = EReplacementScheme.eParent;
            }
          }
        }

        public bool IsRSWorst
        {
          get { return ReplacementScheme == EReplacementScheme.eWorst; }
          set
          {
            if (!IsRSWorst)
            {
              if (value)
                ReplacementScheme = EReplacementScheme.eWorst;
            }
          }
        }

        public uint MaxOffSpringConst
        {
          get { return _maxOffSpringConst; }
          set
          {
            _maxOffSpringConst = value;
            OnPropertyChanged(() => MaxOffSpringConst);
            OnPropertyChanged(() => MaxOffSpring); 
          }
        }

        /// <summary>
        /// The smaller of half the population (integer division) and MaxOffSpringConst, but never
        /// below 2. Examples: population 30 with a constant of 10 gives 10; population 3 gives 1,
        /// which is raised to 2.
        /// </summary>
        public uint MaxOffSpring
        {
          get
          {
            uint val = (PopulationSize / 2) < MaxOffSpringConst ? PopulationSize / 2 : MaxOffSpringConst;
            if (val < 2)
              val = 2;
            return val;
          }
        }

        /// <summary>
        /// Without a view model, or when InputsStepCount falls outside the uint range, there is no
        /// practical limit and uint.MaxValue is returned. Otherwise the value is at least 6: a
        /// count of 4 gives 6, and 40 gives 40.
        /// </summary>
        public uint MaxPopulationSize
        {
          get
          {
            if (_optVM == null || _optVM.InputsStepCount < 0 || _optVM.InputsStepCount > uint.MaxValue)
              return uint.MaxValue;
            if (_optVM.InputsStepCount < 6)
              return 6;
            return (uint)_optVM.InputsStepCount;
          }
        }

        /// <summary>
        /// Subscribes to the step view model so population limits follow InputsStepCount; Dispose
        /// removes the handler.
        /// </summary>
        public OptimizeMethod(OptimizeStepVM optVM)
        {
          _optVM = optVM;
          _optVM.PropertyChanged += _optVM_PropertyChanged;
        }

        public OptimizeMethod()
        {
        }

        /// <summary>
        /// Initialization
        /// </summary>
        public void Init(ref OptimizeManager.interop.IOptimizeManager iOptManager)
        {
          // Order matters: the manager must be set before MaxOffSpringConst reads from it, and
          // values must be loaded before ApplyNewInitValue snapshots them as the revert point.
          IOptManager = iOptManager;
          MaxOffSpringConst = IOptManager.MaxOffspringNumber;
          InitDefParams();
          ApplyNewInitValue();
        }

        /// <summary>
        /// Restores backing fields directly instead of going through setters, so nothing is sent to
        /// the manager and no optimal recalculation runs. With isNotify true, every bound property
        /// is raised so the view reflects the restored state.
        /// </summary>
        public void RevertToInitValues(bool isNotify)
        {
          _optAlgGroup = _optAlgGroupInit;
          _isGASubTypeBasic = _isGASubTypeBasicInit;
          foreach (var gaProperty in _gaProperties.Values)
          {
            gaProperty.RevertToInitValues();
          }
          if (isNotify)
          {
            OnPropertyChanged(() => IsGASubTypeBasic);
            OnPropertyChanged(() => IsRSRandom);
            OnPropertyChanged(() => IsRSParent);
            OnPropertyChanged(() => IsRSWorst);
            OnPropertyChanged(() => IsEnableElitism);
            OnPropertyChanged(() => ConvergenceRate);
            OnPropertyChanged(() => IsExhaustive);
            OnPropertyChanged(() => IsGenetic_Optimal);
            OnPropertyChanged(() => IsGenetic_Custom);
            OnPropertyChanged(() => UsingGA);
            OnPropertyChanged(() => IsGenethic);
            OnPropertyChanged(() => IsGenethicToggle);
            OnPropertyChanged(() => PopulationSize);
            OnPropertyChanged(() => MaxOffSpring);
            OnPropertyChanged(() => OffspringNumber);
            OnPropertyChanged(() => CrossOverProbability);
            OnPropertyChanged(() => MutationProbability);
            OnPropertyChanged(() => IsConvergenceTypeNumber);
            OnPropertyChanged(() => GenerationCount);
            OnPropertyChanged(() => OffspringNumber);
            OnPropertyChanged(() => MinGenerationCount);
          }
        }

        /// <summary>
        /// Marks the current group, subtype and both parameter copies as the state that
        /// RevertToInitValues returns to.
        /// </summary>
        public void ApplyNewInitValue()
        {
          _optAlgGroupInit = _optAlgGroup;
          _isGASubTypeBasicInit = _isGASubTypeBasic;
          foreach (var gaProperty in _gaProperties.Values)
          {
            gaProperty.ApplyNewInitValue();
          }
        }

        /// <summary>
        /// Raised after the active copy changes, either through a subtype switch or a reload, since
        /// every GA-bound property may now give a different value.
        /// </summary>
        private void OnChangeGAProperties()
        {
            OnPropertyChanged(() => PopulationSize);
            OnPropertyChanged(() => CrossOverProbability);
            OnPropertyChanged(() => MutationProbability);
            OnPropertyChanged(() => IsConvergenceTypeNumber);
            OnPropertyChanged(() => GenerationCount);
            OnPropertyChanged(() => MinGenerationCount);
            OnPropertyChanged(() => ConvergenceRate);
            OnPropertyChanged(() => IsEnableElitism);
            OnPropertyChanged(() => ReplacementScheme);
            OnPropertyChanged(() => MaxOffSpring);
            OnPropertyChanged(() => OffspringNumber);
            
            OnPropertyChanged(() => IsRSRandom);
            OnPropertyChanged(() => IsRSParent);
            OnPropertyChanged(() => IsRSWorst);
        }

        /// <summary>
        /// Copies the manager's state into the local fields. The group is taken from the manager
        /// only while the local group is exhaustive, so a genetic mode already chosen is kept. Both
        /// subtype copies are filled, not just the active one.
        /// </summary>
        public void InitDefParams()
        {
          // Must be set before the IsGASubTypeBasic assignment below, otherwise that setter would
          // save to the manager and recalculate in the middle of loading.
          _isInitialization = true;
          
          if (IOptAlgProps != null)
          {
            if (!UsingGA)
              OptAlgGroup = IOptAlgProps.OptAlgorithmGroup == EAlgorithmGroup.AG_Genetic ?
                              (IGAOptAlgProps.IsCustomParams ? EOptAlgGroupType.Genetic_Custom : EOptAlgGroupType.Genetic_Optimal) :
                              EOptAlgGroupType.Exhaustive;

            if (IGAOptAlgProps != null)
            {
              OptimizeManager.interop.EGAAlorithmType algType = IGAOptAlgProps.CurrentAlgorithm;

              // Current GA Type
              IGeneticAlgorithmProperties algProps = (IGeneticAlgorithmProperties)IGAOptAlgProps.GetAlgorithmProperties(algType);
              // Goes through the setter for its notification; the initialization flag suppresses
              // its save and recalculation.
              IsGASubTypeBasic = (IGAOptAlgProps.CurrentAlgorithm == OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic);

              ISimpleGAProperties simpleProps;
              IIncrementaGAProperties incrementalProps;

              foreach (OptimizeManager.interop.EGAAlorithmType gaType in Enum.GetValues(typeof(OptimizeManager.interop.EGAAlorithmType)))
              {
                // GA_TypeCount is a count marker with no properties object and no dictionary
                // entry.
                if (gaType == OptimizeManager.interop.EGAAlorithmType.GA_TypeCount)
                  continue;

                switch (gaType)
                {
                  case OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic:
                    // The returned object is used as ISimpleGAProperties, and its convergence type
                    // is folded into a bool: true means a generation limit.
                    simpleProps = IGAOptAlgProps.GetAlgorithmProperties(gaType) as ISimpleGAProperties;
                    GAPropertiesBasic.PopulationSize = simpleProps.GetPopulationSize();
                    GAPropertiesBasic.CrossOverProbability = simpleProps.GetCrossOverProbability();
                    GAPropertiesBasic.MutationProbability = simpleProps.GetMutationProbability();
                    GAPropertiesBasic.IsConvergenceTypeNumber = (simpleProps.GetConvergenceType() == EGeneticAlgorithmConvergenceType.EGenerationLimit);
                    GAPropertiesBasic.GenerationCount = simpleProps.GetGenerationCount();
                    GAPropertiesBasic.MinGenerationCount = simpleProps.GetMinGenerationCount();
                    GAPropertiesBasic.ConvergenceRate = simpleProps.GetConvergenceRate();
                    GAPropertiesBasic.IsEnableElitism = simpleProps.GetEnableElitism();
                    // Each properties object fetched from the manager is released once its values
                    // are copied.
                    BrineLia.COMUtils.ReleaseComRef(simpleProps);
                    break;
                  case OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental:
                    incrementalProps = IGAOptAlgProps.GetAlgorithmProperties(gaType) as IIncrementaGAProperties;
                    GAPropertiesIncremental.PopulationSize = incrementalProps.GetPopulationSize();
                    GAPropertiesIncremental.CrossOverProbability = incrementalProps.GetCrossOverProbability();
                    GAPropertiesIncremental.MutationProbability = incrementalProps.GetMutationProbability();
                    GAPropertiesIncremental.IsConvergenceTypeNumber = (incrementalProps.GetConvergenceType() == EGeneticAlgorithmConvergenceType.EGenerationLimit);
                    GAPropertiesIncremental.GenerationCount = incrementalProps.GetGenerationCount();
                    GAPropertiesIncremental.MinGenerationCount = incrementalProps.GetMinGenerationCount();
                    GAPropertiesIncremental.ConvergenceRate = incrementalProps.GetConvergenceRate();
                    GAPropertiesIncremental.ReplacementScheme = incrementalProps.GetReplacementScheme();
                    GAPropertiesIncremental.OffspringNumber = incrementalProps.GetOffspringNumber();
                    BrineLia.COMUtils.ReleaseComRef(incrementalProps);
                    break;
                }
              }
              // Releases the object fetched for the current algorithm type at the start of this
              // block.
              BrineLia.COMUtils.ReleaseComRef(algProps);

              OnChangeGAProperties();
            }
          }
          _isInitialization = false;
        }

        /// <summary>
        /// Pushes local state to the manager. With isApplyInitValues true it first snapshots, so a
        /// later revert returns to what was saved. It does nothing during initialization. In
        /// exhaustive mode only the group is written; in genetic mode both subtype copies are
        /// written along with the current subtype.
        /// </summary>
        public void SaveToContainer(bool isApplyInitValues)
        {
          if (isApplyInitValues)
            ApplyNewInitValue();

          if (IOptAlgProps != null)
          {
            if (!_isInitialization)
            {
              IOptAlgProps.OptAlgorithmGroup = UsingGA ? EAlgorithmGroup.AG_Genetic : EAlgorithmGroup.AG_Exhaustive;
              if (UsingGA)
              {
                IGAOptAlgProps.CurrentAlgorithm = IsGASubTypeBasic ? OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic :
                                                   OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental;

                IGeneticAlgorithmProperties algProps;
                ISimpleGAProperties simpleProps;
                IIncrementaGAProperties incrementalProps;

                foreach (OptimizeManager.interop.EGAAlorithmType gaType in Enum.GetValues(typeof(OptimizeManager.interop.EGAAlorithmType)))
                {
                  if (gaType == OptimizeManager.interop.EGAAlorithmType.GA_TypeCount)
                    continue;

                  algProps = (IGeneticAlgorithmProperties)IGAOptAlgProps.GetAlgorithmProperties(gaType);

                  switch (gaType)
                  {
                    case OptimizeManager.interop.EGAAlorithmType.GA_TypeBasic:
                      // The population count model depends on mode: custom mode passes
                      // POCM_CustomPopulationAndOffspringSize, and optimal mode passes
                      // POCM_NotUsed.
                      algProps.SetPopulationSize(GAPropertiesBasic.PopulationSize, IsGenetic_Custom ? 
                          (uint)EParamOptimizationCountModel.POCM_CustomPopulationAndOffspringSize : 
                          (uint) EParamOptimizationCountModel.POCM_NotUsed);
                      algProps.SetCrossOverProbability(GAPropertiesBasic.CrossOverProbability);
                      algProps.SetMutationProbability(GAPropertiesBasic.MutationProbability);
                      algProps.SetConvergenceType(GAPropertiesBasic.IsConvergenceTypeNumber ? 
                        EGeneticAlgorithmConvergenceType.EGenerationLimit : 
                        EGeneticAlgorithmConvergenceType.EGenerationRate);
                      algProps.SetGenerationCount(GAPropertiesBasic.GenerationCount);
                      algProps.SetMinGenerationCount(GAPropertiesBasic.MinGenerationCount);
                      algProps.SetConvergenceRate(GAPropertiesBasic.ConvergenceRate);                   

                      // Elitism is set through the ISimpleGAProperties view of the same object;
                      // that view and algProps are each released.
                      simpleProps = algProps as ISimpleGAProperties;
                      simpleProps.SetEnableElitism(GAPropertiesBasic.IsEnableElitism);
                      BrineLia.COMUtils.ReleaseComRef(simpleProps);
                      break;
                    case OptimizeManager.interop.EGAAlorithmType.GA_TypeIncremental:
                      algProps.SetPopulationSize(GAPropertiesIncremental.PopulationSize, IsGenetic_Custom ? 
                          (uint)EParamOptimizationCountModel.POCM_CustomPopulationAndOffspringSize : 
                          (uint)EParamOptimizationCountModel.POCM_NotUsed);
                      algProps.SetCrossOverProbability(GAPropertiesIncremental.CrossOverProbability);
                      algProps.SetMutationProbability(GAPropertiesIncremental.MutationProbability);
                      algProps.SetConvergenceType(GAPropertiesIncremental.IsConvergenceTypeNumber ? 
                        EGeneticAlgorithmConvergenceType.EGenerationLimit : 
                        EGeneticAlgorithmConvergenceType.EGenerationRate);
                      algProps.SetGenerationCount(GAPropertiesIncremental.GenerationCount);
                      algProps.SetMinGenerationCount(GAPropertiesIncremental.MinGenerationCount);
                      algProps.SetConvergenceRate(GAPropertiesIncremental.ConvergenceRate);
                      
                      // Replacement scheme and offspring count are set through the
                      // IIncrementaGAProperties view of the object fetched above.
                      incrementalProps = algProps as IIncrementaGAProperties;
                      incrementalProps.SetReplacementScheme(GAPropertiesIncremental.ReplacementScheme);
                      incrementalProps.SetOffspringNumber(GAPropertiesIncremental.OffspringNumber);
                      BrineLia.COMUtils.ReleaseComRef(incrementalProps);
                      break;
                  }
                  // Runs for each subtype after its switch case, releasing the object fetched at
                  // the top of the loop.
                  BrineLia.COMUtils.ReleaseComRef(algProps);
                }
              }
            }
          }
        }

        /// <summary>
        /// Reacts only to InputsStepCount changes. In custom mode the population is clamped through
        /// the PopulationSize setter, which in turn clamps offspring for the incremental subtype.
        /// </summary>
        private void _optVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          OptimizeStepVM vm = sender as OptimizeStepVM;
          if (vm != null && e.PropertyName == Notify.GetPropertyName(() => vm.InputsStepCount))
          {
            OnPropertyChanged(() => MaxPopulationSize);
            if (IsGenetic_Custom && PopulationSize > MaxPopulationSize)
              PopulationSize = MaxPopulationSize;
          }
        }

        /// <summary>
        /// Drops the manager reference and releases both cached interface views. The view-model
        /// handler is removed only when _optVM.isPropertyChanged is true.
        /// </summary>
        public void Dispose()
        {
          IOptManager = null;
          BrineLia.COMUtils.ReleaseComRef(_iOptAlgProps);
          _iOptAlgProps = null;
          BrineLia.COMUtils.ReleaseComRef(_iGAOptAlgProps);
          _iGAOptAlgProps = null;
          if (_optVM != null)
          {
            if (_optVM.isPropertyChanged)
              _optVM.PropertyChanged -= _optVM_PropertyChanged;
            _optVM = null;
          }
        }
    }
}
