/*
 * Polls a running classic optimizer and copies its progress into the view model's bound
 * properties. The progress entity, progress info and optimizer interfaces are each obtained lazily
 * by casting IOptManager.ClassicOptimizer and are then cached. JobProgress repeats every 200 ms
 * under syncProgressEntity until IsFinished is set or until either progress interface is
 * unavailable, and then closes the main window. Dispose releases the cached COM reference to the
 * optimizer.
 */
using OptimizeManager.interop;

using BrineLia;

using System.Diagnostics;
using System.Threading;

namespace ORWizard.ViewModel
{
	using ORWizard.Properties;

	public class ProgressOptimizeVM : ProgressBaseVM
	{
		private IOptimizer _iOpt;

		protected override IOptimizableEntity ProgressEntity
		{
			get
			{
				// The value is cached only when the cast succeeds, so a null result is retried on
				// the next access.
				if (_progressEntity == null && IOptManager != null)
				{
					_progressEntity = IOptManager.ClassicOptimizer as IOptimizableEntity;
				}

				return _progressEntity;
			}
		}

		#region protected IProgressInfo ProgressInfo : IProgressInfo

		protected override IProgressInfo ProgressInfo
		{
			get
			{
				if (_progressInfo == null && IOptManager != null)
				{
					_progressInfo = IOptManager.ClassicOptimizer as IProgressInfo;
				}

				return _progressInfo;
			}
		}

		#endregion

		private IOptimizer IOpt
		{
			get
			{
				if (_iOpt == null && IOptManager != null)
				{
					_iOpt = IOptManager.ClassicOptimizer as IOptimizer;
				}

				return _iOpt;
			}
		}

		public override string Title
		{
			get { return (IsPaused) ? Properties.Resources.TitleOptPaused : Properties.Resources.TitleOptProgress; }
		}

		public override string MsgBreak
		{
			get
			{
				return Properties.Resources.MsgBreakOptimization;
			}
		}

		public override string MsgNotDataToRun
		{
			get
			{
				return Properties.Resources.MsgNotDataToRunOptimization;
			}
		}

		protected override void JobProgress()
		{
			while (IsFinished == false)
			{
				lock (syncProgressEntity)
				{
					try
					{
						// If either interface is missing, the loop ends and the window is closed.
						if (ProgressEntity != null && ProgressInfo != null)
						{
							TotalCase = ProgressEntity.TotalCaseCount;
							CurrentCase = ProgressEntity.CurrentCase;
							var estTime = ProgressInfo.EstimatedTime;
							var elaTime = ProgressInfo.ElapsedTime;

							ElapsedTime = GetFormatTimeStringByObj(elaTime);
							try
							{
								// A null or negative estimate, or an overflow while computing,
								// shows dashes; otherwise remaining is estimate minus elapsed, so
								// an estimate of 120 and an elapsed time of 45 give 75.
								if (estTime != null && (double)estTime >= 0)
								{
									EstimatedTime = GetFormatTimeStringByObj(estTime);
									RemainingTime = GetFormatTimeStringByTimeSpan(GetTimeSpanByObj(estTime) - GetTimeSpanByObj(elaTime));
								}
								else
								{
									EstimatedTime = "-";
									RemainingTime = "-";
								}
							}
							catch (System.OverflowException)
							{
								EstimatedTime = "-";
								RemainingTime = "-";
							}

							var curValObj = ProgressInfo.CurrentValue;
							// Any value other than a boxed double is shown as NaN.
							CurrentValue = ((curValObj != null) && (curValObj is double)) ? (double)curValObj : double.NaN;

							var indexesObj = ProgressInfo.BestInputIndexes;
							if (indexesObj != null)
							{
								if (!IsViewInputsInfo)
									IsViewInputsInfo = true;

								try
								{
									var indexesArray = (uint[])indexesObj;
									for (int i = 0; i < indexesArray.Length; i++)
									{
										// Indexes beyond the known inputs are ignored.
										if (i < Inputs.Count)
											Inputs[i].IndexBest = indexesArray[i];
									}
								}
								catch (System.Exception ex)
								{
									Trace.TraceError(ex.Message);
								}
							}
							else if (IsViewInputsInfo)
								IsViewInputsInfo = false;
						}
						else break;
					}
					catch (System.Exception ex)
					{
						Trace.TraceError(ex.Message);
					}
				}

				Thread.Sleep(200);
			}

			CloseMainWindow();
		}

		// Освобождение ресурсов при закрытии окна
		public override void Dispose()
		{
			base.Dispose();

			#region Close iOpt

			// Releases the COM reference cached by IOpt and clears the field.
			_iOpt.ReleaseComRef();
			_iOpt = null;

			#endregion
		}
	}
}
