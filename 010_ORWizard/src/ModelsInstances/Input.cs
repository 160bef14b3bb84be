/*
 * Holds one optimizable input's settings, either a single current value or a start/end/step range,
 * for a WPF view, and writes them to an interop container. Value setters floor the value when the
 * input is integer with auto-rounding, then clamp it into MinValue..MaxValue. Range setters call
 * AllChange, which clears the cached StepCount and raises notifications for every range-derived
 * property. The constructor stores the values as the "init" snapshot, which RevertToInitValues
 * restores and SaveToContainer can replace. The IDataErrorInfo indexer checks each field, and
 * SaveToContainer writes only when GetHasErrors finds no message.
 */
using OptimizeManager.interop;

using BrineLia;
using BrineLia;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace ORWizard.Model
{
	public class Input : Notify, IDisposable, IDataErrorInfo
	{
		#region Item

		#region SignalName : string

		public string SignalName
		{
			get { return _signalName; }
			set
			{
				_signalName = value;
				OnPropertyChanged(() => SignalName);
			}
		}

		#endregion

		#region InputName : string

		public string InputName
		{
			get { return _inputName; }
			set
			{
				_inputName = value;
				OnPropertyChanged(() => InputName);
			}
		}

		#endregion

		#region IndexBest : uint

		/// <summary>
		/// BestValue is derived from this index, so its change is raised here as well.
		/// </summary>
		public uint IndexBest
		{
			get { return _indexBest; }
			set
			{
				_indexBest = value;
				OnPropertyChanged(() => IndexBest);
				OnPropertyChanged(() => BestValue);
			}
		}

		#endregion

		#region BestValue : double

		public double BestValue
		{
			// Recomputed on every read by walking the range in GetBestValueByIndex; nothing is
			// cached.
			get { return GetBestValueByIndex(IndexBest); }
		}

		#endregion

		#region MaxValue : double

		public double MaxValue
		{
			get { return _maxValue; }
			set
			{
				_maxValue = value;
				OnPropertyChanged(() => MaxValue);
				// Lowering the maximum drags the minimum with it: with Min 5, setting Max to 3
				// also makes Min 3. Existing Current/Start/End values are not re-clamped.
				if (_minValue > value)
				{
					_minValue = value;
					OnPropertyChanged(() => MinValue);
				}
			}
		}

		#endregion

		#region MinValue : double

		public double MinValue
		{
			get { return _minValue; }
			set
			{
				_minValue = value;
				OnPropertyChanged(() => MinValue);
				// Mirror of MaxValue: with Max 3, setting Min to 5 also makes Max 5.
				if (_maxValue < value)
				{
					_maxValue = value;
					OnPropertyChanged(() => MaxValue);
				}
			}
		}

		#endregion

		#region CurrentValue : double

		public double CurrentValue
		{
			get { return _currentValue; }
			set
			{
				// Math.Floor rounds toward negative infinity for integer auto-rounded inputs, so
				// 3.7 becomes 3 and -2.5 becomes -3. The result is then clamped against the
				// current bounds.
				double v = (!IsFloating && IsAutoRound) ? Math.Floor(value) : value;
				
				if (v > MaxValue)
					v = MaxValue;

				if (v < MinValue)
					v = MinValue;

				_currentValue = v;
				
				OnPropertyChanged(() => CurrentValue);
			}
		}

		#endregion

		#region StartValue : double

		public double StartValue
		{
			get { return _startValue; }
			set
			{
				double v = (!IsFloating && IsAutoRound) ? Math.Floor(value) : value;

				if (v > MaxValue)
					v = MaxValue;

				if (v < MinValue)
					v = MinValue;

				// AllChange runs only when the rounded and clamped value differs, so re-entering
				// the same value leaves the cached StepCount intact.
				if (_startValue != v)
				{
					_startValue = v;
					AllChange();
				}
			}
		}

		#endregion

		#region StartNumFormat : string

		public string StartNumFormat
		{
			get
			{
				// The helper's result becomes the digit count of a fixed-point format, so a count
				// of 2 yields "F2".
				return String.Format(
					"F{0}",
					StringHelpers.GetStringFormatDoubleCountForValue(
						StartValue,
						countIntMin: 0,
						countIntMax: 15,
						countFloatMax: 0));
			}
		}

		#endregion

		#region EndValue : double

		public double EndValue
		{
			get { return _endValue; }
			set
			{
				double v = (!IsFloating && IsAutoRound) ? Math.Floor(value) : value;

				if (v > MaxValue)
					v = MaxValue;

				if (v < MinValue)
					v = MinValue;

				if (_endValue != v)
				{
					_endValue = v;
					AllChange();
				}
			}
		}

		#endregion

		#region EndNumFormat : string

		public string EndNumFormat
		{
			get
			{
				return String.Format(
					"F{0}",
					StringHelpers.GetStringFormatDoubleCountForValue(
						EndValue,
						countIntMin: 0,
						countIntMax: 15,
						countFloatMax: 0));
			}
		}

		#endregion

		#region Step : double

		public double Step
		{
			// A range whose start equals its end reports a step of 0 even though _step keeps its
			// stored value.
			get { return StartValue == EndValue ? 0 : _step; }
			set
			{
				// When start equals end the new step is dropped, but AllChange still runs.
				if (StartValue != EndValue)
					_step = (!IsFloating && IsAutoRound) ? Math.Floor(value) : value;
				AllChange();
			}
		}

		#endregion

		#region StepNumFormat : string

		public string StepNumFormat
		{
			get
			{
				return String.Format(
					"F{0}",
					StringHelpers.GetStringFormatDoubleCountForValue(
						Step,
						countIntMin: 0,
						countIntMax: 15,
						countFloatMax: 0));
			}

		}

		#endregion

		#region IsCategory : bool

		public bool IsCategory
		{
			get { return _isCategory; }
			set
			{
				_isCategory = value;
				OnPropertyChanged(() => IsCategory);
			}
		}

		#endregion

		#region IsRange : bool

		public bool IsRange
		{
			get { return _isRange; }
			set
			{
				_isRange = value;
				OnPropertyChanged(() => IsRange);
				// StepCount depends on IsRange, so the cache must be reset here too.
				AllChange();
			}
		}

		#endregion

		#region IsFloating : bool

		public bool IsFloating
		{
			get { return _isFloating; }
			// Private setter; only the constructor assigns it.
			private set
			{
				_isFloating = value;
				OnPropertyChanged(() => IsFloating);
			}
		}

		#endregion

		#region IsAutoRound : bool

		public bool IsAutoRound
		{
			get { return _isAutoRound; }
			private set
			{
				_isAutoRound = value;
				OnPropertyChanged(() => IsAutoRound);
			}
		}

		#endregion

		#region Increment : double

		public double Increment
		{
			// 0.5 for floating inputs, 1 for integer inputs.
			get { return IsFloating ? 0.5 : 1; }
		}

		#endregion

		#region MaxStepCount : decimal

		/// <summary>
		/// Raises no notification. It is read only by the Step validation in the indexer.
		/// </summary>
		public decimal MaxStepCount
		{
			get { return _maxStepCount; }
			set
			{
				_maxStepCount = value;
			}
		}

		#endregion

		#region StepCount : decimal

		public decimal StepCount
		{
			get
			{
				// A negative value means "not computed yet". AllChange resets it to -1, and this
				// getter fills it in once.
				if (_stepCount < 0)
				{
					if (IsCategory)
					{
						_stepCount = 1;
					}

					decimal calcStep = 0;
					int countIntAndFraction = StringHelpers.GetOptimizeStringFormatDoubleCountForValues(
						new double[] { _step, _startValue, _endValue },
						intWithFormatF1: true);

					// If the step is zero, or the three values need more than 7 digits, the count
					// falls back to 1.
					if (_step != 0 && countIntAndFraction <= 7) // если в пределах разумного (7+8 = 15)
					{
						// The remainder test below compares with exact zero. Decimal arithmetic
						// keeps that reliable for values such as 0.1, which double cannot
						// represent exactly.
						decimal bgStartValue = ((decimal)_startValue);
						decimal bgStep = ((decimal)_step);
						decimal bgEndValue = ((decimal)_endValue);

						if (bgStartValue < bgEndValue && bgStep > 0)
						{
							// если отрицательные числа
							if (bgStartValue < 0)
							{
								// Shifts the range so it starts at 0: start -2, end 3 becomes
								// start 0, end 5. With step 1 that gives 5/1 = 5 and a count of 6
								// (-2 through 3).
								bgEndValue += Math.Abs(bgStartValue);
								bgStartValue = 0;
							}
							else
							{
								// Start 1, end 5, step 2: the end becomes 4, and 4/2 = 2 exactly,
								// so the count is 2+1 = 3 (1, 3, 5). With step 3, 4/3 = 1.33, so
								// the count is 1+2 = 3, counting the shorter last step.
								bgEndValue -= bgStartValue;
								bgStartValue = 0;
							}

							// 1 2 3
							// 1 3 5
							decimal result = bgEndValue / bgStep;

							// если есть остаток, то делений будет + еще одно на остаток
							calcStep = Math.Floor(result) + ((result - Math.Floor(result) == 0) ? 1 : 2);
						}
						else if (bgStartValue > bgEndValue && bgStep < 0)
						{
							// если отрицательные числа
							if (bgEndValue < 0)
							{
								// Descending range that ends below zero: start 3, end -2 becomes
								// start 5, end 0.
								bgStartValue += Math.Abs(bgEndValue);
								bgEndValue = 0;
							}
							else
							{
								// Start 5, end 1, step -2: the start becomes 4, and 4/2 = 2
								// exactly, so the count is 3 (5, 3, 1).
								bgStartValue -= bgEndValue;
								bgEndValue = 0;
							}

							// 5 3 1
							// 1 3 5
							// -2
							decimal result = bgStartValue / Math.Abs(bgStep);

							// если есть остаток, то делений будет + еще одно на остаток
							calcStep = Math.Floor(result) + ((result - Math.Floor(result) == 0) ? 1 : 2);
						}
					}
					else
						calcStep = 1;


					// A single-value input always counts 1 step. A zero result, such as when the
					// step points away from the end, is also raised to 1.
					_stepCount = IsRange ? (calcStep > 0 ? calcStep : 1) : 1;
				}

				return _stepCount;
			}
		}

		#endregion
		#endregion


		#region Private vars

		private string _signalName;
		private string _inputName;
		private uint _indexBest;

		/// <summary>
		/// The full double range, so clamping has no effect until bounds are set.
		/// </summary>
		private double _maxValue = double.MaxValue;
		private double _minValue = double.MinValue;

		/// <summary>
		/// The *Init fields hold the snapshot taken by ApplyNewInitValue and restored by
		/// RevertToInitValues.
		/// </summary>
		private double _currentValueInit;
		private double _currentValue;

		private double _startValueInit;
		private double _startValue;

		private double _endValueInit;
		private double _endValue;

		private double _stepInit;
		private double _step = 1;

		private bool _isCategory;
		private bool _isRangeInit;
		private bool _isRange;
		private bool _isFloating = true;
		private bool _isAutoRound;

		private decimal _maxStepCount;
		private decimal _stepCount = -1;

		private uint _indexSignal;

		#endregion
		#region Private methods

		/// <summary>
		/// Multiplies by 10^countZnak, then casts, truncating toward zero: 2.345 with countZnak 2
		/// gives 234. With 0 it simply truncates, so -3.9 gives -3.
		/// </summary>
		private long GetDoubleToLongCorrect(double val, int countZnak)
		{
			int m = 1;
			for (int i = 0; i < countZnak; i++)
			{
				m *= 10;
			}

			return (long)(val * m);
		}

		#endregion

		private IOptimazableInputContainer _objSignal { get; set; }

		/// <summary>
		/// Values pass through their setters before IsFloating and IsAutoRound are assigned. At
		/// that point the defaults (floating, no auto-round) apply, so nothing is floored. Clamping
		/// uses whatever bounds hold at that time.
		/// </summary>
		public Input(string signalName, string inputName, double currentValue, double startValue, double endValue, double step, bool isRange, bool isFloating, bool isAutoRound, ref IOptimazableInputContainer objSignal, uint indexSignal = 0)
		{
			SignalName = signalName;
			InputName = inputName;
			CurrentValue = currentValue;
			StartValue = startValue;
			EndValue = endValue;
			// Assigned directly, bypassing the Step setter, so the step is kept even when start
			// equals end.
			_step = step;
			OnPropertyChanged(() => Step);
			IsRange = isRange;
			IsFloating = isFloating;
			IsAutoRound = isAutoRound;

			AllChange();

			_objSignal = objSignal;
			_indexSignal = indexSignal;

			// The values as constructed become the baseline that RevertToInitValues returns to.
			ApplyNewInitValue();
		}

		/// <summary>
		/// The cache reset comes before the notifications, so bindings that re-read StepCount get a
		/// fresh count.
		/// </summary>
		private void AllChange()
		{
			// чтобы новое количество вычислилось
			_stepCount = -1;

			OnPropertyChanged(() => StartNumFormat);
			OnPropertyChanged(() => StartValue);

			OnPropertyChanged(() => EndValue);
			OnPropertyChanged(() => EndNumFormat);

			OnPropertyChanged(() => StepNumFormat);
			OnPropertyChanged(() => Step);
			OnPropertyChanged(() => StepCount);

			OnPropertyChanged(() => "InputAllChange");
		}

		// отменить изменения
		public void RevertToInitValues(bool isNotify)
		{
			// Writes fields directly, without clamping or per-property notifications. With
			// isNotify false, the cached StepCount is left as it was.
			_isRange = _isRangeInit;
			_currentValue = _currentValueInit;
			_startValue = _startValueInit;
			_endValue = _endValueInit;
			_step = _stepInit;

			if (isNotify) AllChange();
		}

		// применить новые "начальные" значения
		private void ApplyNewInitValue()
		{
			// Copies the current working values into the snapshot fields.
			_isRangeInit = _isRange;
			_currentValueInit = _currentValue;
			_startValueInit = _startValue;
			_endValueInit = _endValue;
			_stepInit = _step;
		}

		public void SaveToContainer(bool isApplyInitValues)
		{
			// When requested, the values being saved also become the new revert baseline, even if
			// the write below is skipped.
			if (isApplyInitValues)
			{
				ApplyNewInitValue();
			}

			// Skipped entirely when there is no container (for example after Dispose) or when any
			// field has a validation message.
			if ((_objSignal != null) && (GetHasErrors() == false))
			{
				try
				{
					// The range flag is sent as 1 or 0. Range mode sends start/end/step; single
					// mode sends only the current value.
					_objSignal.set_IsInputOptimizable(_indexSignal, (IsRange) ? 1 : 0);

					if (!IsRange)
					{
						// Integer inputs are sent truncated: 7.9 is written as "7".
						var curValue = (IsFloating) ? CurrentValue.ToString() : GetDoubleToLongCorrect(CurrentValue, 0).ToString();
						_objSignal.set_LocalCurrentValue(_indexSignal, curValue);
					}
					else
					{
						var startValue = (IsFloating) ? StartValue.ToString() : GetDoubleToLongCorrect(StartValue, 0).ToString();
						var endValue = (IsFloating) ? EndValue.ToString() : GetDoubleToLongCorrect(EndValue, 0).ToString();
						// A zero step, such as when start equals end, is written as "1".
						var step = (Step == 0) ? "1" : ((IsFloating) ? Step.ToString() : GetDoubleToLongCorrect(Step, 0).ToString());
						_objSignal.PutInputValues(_indexSignal, startValue, endValue, step);
					}
				}
				catch (Exception ex)
				{
					// Container failures are only traced and not rethrown, so callers get no
					// signal that the write failed.
					Trace.TraceError("{0}\r{1}", ex.Message, ex.StackTrace);
				}
			}
		}

		public double GetBestValueByIndex(uint index)
		{
			// Single-value inputs, and ranges with a zero step, return CurrentValue.
			double val = CurrentValue;

			if (IsRange)
			{
				uint curIndex = 0;

				// Index 0 is the start value. Start 1, end 5, step 2, index 1: the loop visits 1,
				// then 3, where curIndex becomes 2 and exceeds 1, so it returns 3. An index past
				// the last value returns the last value not beyond the end (5).
				if (_step > 0)
				{
					double i = _startValue;
					while (i <= _endValue)
					{
						val = i;
						curIndex++;

						if (i > _endValue)
							val = _endValue;

						if (curIndex > index)
							break;

						i += _step;
					}
				}
				else if (_step < 0)
				{
					// Same walk for descending ranges. Start 5, end 1, step -2, index 2 returns 1.
					double i = _startValue;
					while (i >= _endValue)
					{
						val = i;
						curIndex++;

						if (curIndex > index)
							break;

						i += _step;
					}
				}
			}

			return val;
		}

		public void Dispose()
		{
			// ReleaseComRef is called once. Nulling the field makes a repeated Dispose and a later
			// SaveToContainer skip the container.
			if (_objSignal != null)
				_objSignal.ReleaseComRef();
			_objSignal = null;
		}

		// for IDataErrorInfo
		public string Error
		{
			// No object-level error; all validation is per property via the indexer.
			get { return ""; }
		}

		public string this[string columnName]
		{
			get
			{
				// An empty string means the column is valid.
				string result = string.Empty;

				// In single-value mode only CurrentValue is checked. In range mode only
				// StartValue, EndValue and Step are checked.
				if (columnName == GetPropertyName(() => CurrentValue) && !IsRange)
				{
					int countIntAndFraction = StringHelpers.GetStringFormatDoubleCountForValue(
						CurrentValue,
						countIntMin: 0,
						countIntMax: 15,
						countFloatMax: 0);

					// For integer inputs a nonzero helper result counts as a fractional part and
					// is reported before the digit limit.
					if (!IsFloating && countIntAndFraction > 0)
						result = Properties.Resources.ErrorOnlyInteger;
					else if (countIntAndFraction > 7)
						result = Properties.Resources.Error7Digits;
				}
				else if (IsRange)
				{
					if (columnName == GetPropertyName(() => StartValue))
					{
						int countIntAndFraction = StringHelpers.GetStringFormatDoubleCountForValue(
													StartValue,
													countIntMin: 0,
													countIntMax: 15,
													countFloatMax: 0);

						// Checks run in order and the first match wins: direction conflict, then
						// the integer rule, then the 7-digit limit.
						if (StartValue > EndValue && Step > 0)
							result = Properties.Resources.ErrorStartValue;
						else if (StartValue < EndValue && Step < 0)
							result = Properties.Resources.ErrorStartValueInvert;
						else if (!IsFloating && countIntAndFraction > 0)
							result = Properties.Resources.ErrorOnlyInteger;
						else if (countIntAndFraction > 7)
							result = Properties.Resources.Error7Digits;

					}
					else if (columnName == GetPropertyName(() => EndValue))
					{
						int countIntAndFraction = StringHelpers.GetStringFormatDoubleCountForValue(
													EndValue,
													countIntMin: 0,
													countIntMax: 15,
													countFloatMax: 0);

						if (StartValue > EndValue && Step > 0)
							result = Properties.Resources.ErrorEndValue;
						else if (StartValue < EndValue && Step < 0)
							result = Properties.Resources.ErrorEndValueInvert;
						else if (!IsFloating && countIntAndFraction > 0)
							result = Properties.Resources.ErrorOnlyInteger;
						else if (countIntAndFraction > 7)
							result = Properties.Resources.Error7Digits;
					}
					else if (columnName == GetPropertyName(() => Step))
					{
						int countIntAndFraction = StringHelpers.GetStringFormatDoubleCountForValue(
													Step,
													countIntMin: 0,
													countIntMax: 15,
													countFloatMax: 0);

						if (StartValue > EndValue && Step >= 0)
							result = Properties.Resources.ErrorStepValueByRangeInvert;
						else if (StartValue < EndValue && Step <= 0)
							result = Properties.Resources.ErrorStepValueByRange;
						else if (MaxStepCount > 0 && StepCount > MaxStepCount)
						{
							// Suggests a step that would fit within MaxStepCount. Start 0, end
							// 100, max 10: 99/10 = 9.9 is fractional, so it retries with 99/9 =
							// 11, which is already whole, and 11 is reported.
							var needStep = (EndValue - StartValue - 1) / (double)MaxStepCount;

							if (needStep - Math.Ceiling(needStep) < 0 && MaxStepCount > 1)
							{
								needStep = (EndValue - StartValue - 1) / (double)(MaxStepCount - 1);
							}

							if (Math.Ceiling(needStep) != 0)
								needStep = Math.Ceiling(needStep);

							result = string.Format(Properties.Resources.ErrorStepValue, needStep);
						}
						else if (!IsFloating && countIntAndFraction > 0)
							result = Properties.Resources.ErrorOnlyInteger;
						else if (countIntAndFraction > 7)
							result = Properties.Resources.Error7Digits;
					}
				}

				return result;
			}
		}

		public bool GetHasErrors()
		{
			// The same four columns the indexer checks, so any message on any of them blocks
			// SaveToContainer.
			var props = new string[] { GetPropertyName(() => CurrentValue), GetPropertyName(() => StartValue), GetPropertyName(() => EndValue), GetPropertyName(() => Step) };
			return props.Any(s =>
			{
				return !string.IsNullOrWhiteSpace(this[s]);
			});
		}

	}
}
