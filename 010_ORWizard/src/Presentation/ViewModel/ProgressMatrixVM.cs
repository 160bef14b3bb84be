/*
 * Polls a multi-run optimizer in a background loop and publishes its progress as bindable counters
 * and time strings. Every COM interface used is a lazy cast of IOptManager.MOOptimizer.
 * JobProgress refreshes overall case counts, the position within the workflow-by-run matrix, the
 * current run, the cases within that run, and the elapsed, estimated and remaining times every 200
 * ms under syncProgressEntity. The loop ends when IsFinished is set or a required interface is
 * missing, and the window then closes. Dispose releases the two interfaces this class caches.
 */
using OptimizeManager.interop;
using ORWizard.Properties;
using BrineLia;
using System;
using System.Threading;

namespace ORWizard.ViewModel
{
    public class ProgressMatrixVM : ProgressBaseVM
    {
        #region Fields

        private IMOProgressInfo _iMOOProgress;
        private IWFProgressInfo _iWFRunProgress;

        /// <summary>
        /// Each total starts at 1 and each current value at 0, so before the first poll every pair
        /// reads 0 of 1 rather than 0 of 0.
        /// </summary>
        private uint _currentRun = 0;

        private uint _totalRun = 1;

        private uint _currentMO = 0;
        private uint _totalMO = 1;

        private ulong _totalMOLen = 1;
        private ulong _currentMOLen = 0;

        private ulong _currentCaseRun = 0;
        private ulong _totalCaseRun = 1;

        #endregion

        #region Extended Properties

        /// <summary>
        /// A null cast result is not stored, so the cast is tried again on each access until it
        /// succeeds. After that the cached reference is returned for good.
        /// </summary>
        protected override IOptimizableEntity ProgressEntity
        {
            get
            {
                if (_progressEntity == null && IOptManager != null)
                {
                    _progressEntity = IOptManager.MOOptimizer as IOptimizableEntity;
                }
                return _progressEntity;
            }
        }

        protected override IProgressInfo ProgressInfo
        {
            get
            {
                if (_progressInfo == null && IOptManager != null)
                {
                    _progressInfo = IOptManager.MOOptimizer as IProgressInfo;
                }
                return _progressInfo;
            }
        }

        #endregion

        #region Known COM Refs.

        /// <summary>
        /// The cached reference is released in Dispose. ProgressEntity and ProgressInfo are cached
        /// in base fields and are not released here.
        /// </summary>
        private IMOProgressInfo IMOOProgress
        {
            get
            {
                if (_iMOOProgress == null && IOptManager != null)
                {
                    _iMOOProgress = IOptManager.MOOptimizer as IMOProgressInfo;
                }
                return _iMOOProgress;
            }
        }

        /// <summary>
        /// IWFRunProgress is optional. When this cast fails, JobProgress skips the per-run counters
        /// and still updates everything else.
        /// </summary>
        private IWFProgressInfo IWFRunProgress
        {
            get
            {
                if (_iWFRunProgress == null && IOptManager != null)
                {
                    _iWFRunProgress = IOptManager.MOOptimizer as IWFProgressInfo;
                }
                return _iWFRunProgress;
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// The title follows IsPaused on each read.
        /// </summary>
        public override string Title
        {
            get
            {
                return ((!IsPaused) ? Resources.TitleMOProgress : Resources.TitleMOPaused);
            }
        }

        public override string MsgBreak
        {
            get
            {
                return Resources.MsgBreakMO;
            }
        }

        public override string MsgNotDataToRun
        {
            get
            {
                return Resources.MsgNotDataToRunMO;
            }
        }

        #endregion

        #region MO Progress Properties

        /// <summary>
        /// Each setter raises change notification on every assignment, even when the value is
        /// unchanged, so bound views are notified on every 200 ms poll.
        /// </summary>
        public uint CurrentRun
        {
            get
            {
                return _currentRun;
            }
            set
            {
                _currentRun = value;
                OnPropertyChanged(() => CurrentRun);
            }
        }

        public uint TotalRun
        {
            get
            {
                return _totalRun;
            }
            set
            {
                _totalRun = value;
                OnPropertyChanged(() => TotalRun);
            }
        }

        public uint CurrentMO
        {
            get
            {
                return _currentMO;
            }
            set
            {
                _currentMO = value;
                OnPropertyChanged(() => CurrentMO);
            }
        }

        public uint TotalMO
        {
            get
            {
                return _totalMO;
            }
            set
            {
                _totalMO = value;
                OnPropertyChanged(() => TotalMO);
            }
        }

        public ulong TotalMOLength
        {
            get
            {
                return _totalMOLen;
            }
            set
            {
                _totalMOLen = value;
                OnPropertyChanged(() => TotalMOLength);
            }
        }

        public ulong CurrentMOLength
        {
            get
            {
                return _currentMOLen;
            }
            set
            {
                _currentMOLen = value;
                OnPropertyChanged(() => CurrentMOLength);
            }
        }

        public ulong CurrentCaseRun
        {
            get
            {
                return _currentCaseRun;
            }
            set
            {
                _currentCaseRun = value;
                OnPropertyChanged(() => CurrentCaseRun);
            }
        }

        public ulong TotalCaseRun
        {
            get
            {
                return _totalCaseRun;
            }
            set
            {
                _totalCaseRun = value;
                OnPropertyChanged(() => TotalCaseRun);
            }
        }

        #endregion

        #region Job progress methods

        /// <summary>
        /// The loop only exits when IsFinished becomes true or when one of the three required
        /// interfaces is null. Exceptions do not end it.
        /// </summary>
        protected override void JobProgress()
        {
            while (IsFinished == false)
            {
                lock (syncProgressEntity)
                {
                    try
                    {
                        // If any required interface is missing, the break leaves the loop and goes
                        // straight to CloseMainWindow.
                        if ((ProgressEntity != null) && (ProgressInfo != null) && (IMOOProgress != null))
                        {
                            // The chained assignment gives the base TotalCase and TotalMOLength
                            // the same value, and CurrentCase and CurrentMOLength likewise below.
                            TotalMOLength =
                                TotalCase =
                                ProgressEntity.TotalCaseCount;
                            CurrentMOLength =
                                CurrentCase =
                                ProgressEntity.CurrentCase;

                            uint nCount;
                            uint nRunCount;
                            uint nIndex;
                            uint nRun = 0;
                            IMOOProgress.GetWFRunCount(out nCount, out nRunCount);
                            IMOOProgress.GetCurrentWFRun(out nIndex, out nRun);
                            // Runs are laid out as nCount workflows repeated nRunCount times, and
                            // CurrentMO is 1-based. Example: nCount 3 and nRunCount 4 give TotalMO
                            // 12; nRun 2 and nIndex 1 give CurrentMO 2*3+2 = 8.
                            TotalMO = nCount * nRunCount; //total
                            CurrentMO = nRun * nCount + (nIndex + 1); //current
                            if (IWFRunProgress != null)
                            {
                                TotalRun = IWFRunProgress.RunCount;
                                // The 0-based index becomes 1-based and is clamped to TotalRun.
                                // With RunCount 5, a CurrentRun of 5 gives 6 and is shown as 5.
                                // When RunCount is 0, CurrentRun is also 0.
                                uint currentRun = IWFRunProgress.CurrentRun + 1;
                                CurrentRun = (TotalRun > 0) ?
                                             currentRun > TotalRun ?
                                             TotalRun :
                                             currentRun :
                                             TotalRun;
                                // The per-run progress interface is fetched again on every poll
                                // and released right after use, so no reference to it is held
                                // between polls.
                                IProgressInfo iProgressInfo = IWFRunProgress.RunProgressInfo;
                                if (iProgressInfo != null)
                                {
                                    TotalCaseRun = iProgressInfo.TotalCaseCount;
                                    ulong currentCase = iProgressInfo.CurrentCase + 1;
                                    // This uses the same 1-based clamp as CurrentRun. With
                                    // TotalCaseCount 100 and CurrentCase 99, the result is 100.
                                    CurrentCaseRun = (TotalCaseRun > 0) ?
                                                     currentCase > TotalCaseRun ?
                                                     TotalCaseRun :
                                                     currentCase :
                                                     TotalCaseRun;
                                    COMUtils.ReleaseComRef(iProgressInfo);
                                    iProgressInfo = null;
                                }
                            }
                            Object estimatedTime = ProgressInfo.EstimatedTime;
                            Object elapsedTime = ProgressInfo.ElapsedTime;
                            // Elapsed time is always shown. Estimated and remaining times depend
                            // on the estimate being usable.
                            ElapsedTime = GetFormatTimeStringByObj(elapsedTime);

                            try
                            {
                                // A null or negative estimate means none is available yet, so both
                                // fields show "-". Remaining time is estimated minus elapsed.
                                if ((estimatedTime != null) && ((double)estimatedTime >= 0))
                                {
                                    EstimatedTime = GetFormatTimeStringByObj(estimatedTime);
                                    RemainingTime = GetFormatTimeStringByTimeSpan(GetTimeSpanByObj(estimatedTime) - GetTimeSpanByObj(elapsedTime));/*EstimatedTime - ElapsedTime*/
                                }
                                else
                                {
                                    EstimatedTime = "-";
                                    RemainingTime = "-";
                                }
                            }
                            catch (OverflowException)
                            {
                                EstimatedTime = "-";
                                RemainingTime = "-";
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.Message);
                    }
                }
                // The sleep is outside the lock, so other code that locks syncProgressEntity can
                // run between polls.
                Thread.Sleep(200);
            }
            CloseMainWindow();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The base is disposed first. The two cached interfaces are then released and nulled so
        /// this class no longer holds them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            COMUtils.ReleaseComRef(_iMOOProgress);
            _iMOOProgress = null;
            COMUtils.ReleaseComRef(_iWFRunProgress);
            _iWFRunProgress = null;
        }

        #endregion
    }
}
