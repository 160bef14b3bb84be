using OptimizeManager.interop;
using ORWizard.Properties;
using BrineLia;
using System;
using System.Threading;

namespace ORWizard.ViewModel
{
    /// <summary>
    /// Walk-forward optimization progress: the runs of the WFO (IWFProgressInfo) and the cases of the current run.
    /// </summary>
    public class ProgressWFOVM : ProgressBaseVM
    {
        private IWFProgressInfo _iWFProgress;

        private uint _currentRun = 0;
        private uint _totalRun = 1;
        private ulong _currentCaseRun = 0;
        private ulong _totalCaseRun = 1;

        protected override IOptimizableEntity ProgressEntity
        {
            get
            {
                if (_progressEntity == null && IOptManager != null)
                {
                    _progressEntity = IOptManager.WFOptimizer as IOptimizableEntity;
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
                    _progressInfo = IOptManager.WFOptimizer as IProgressInfo;
                }
                return _progressInfo;
            }
        }

        private IWFProgressInfo IWFProgress
        {
            get
            {
                if (_iWFProgress == null && IOptManager != null)
                {
                    _iWFProgress = IOptManager.WFOptimizer as IWFProgressInfo;
                }
                return _iWFProgress;
            }
        }

        public override string Title
        {
            get { return (!IsPaused) ? Resources.TitleWFAProgress : Resources.TitleWFAPaused; }
        }

        public override string MsgBreak
        {
            get { return Resources.MsgBreakWFA; }
        }

        public override string MsgNotDataToRun
        {
            get { return Resources.MsgNotDataToRunWFA; }
        }

        public uint CurrentRun
        {
            get { return _currentRun; }
            set
            {
                _currentRun = value;
                OnPropertyChanged(() => CurrentRun);
            }
        }

        public uint TotalRun
        {
            get { return _totalRun; }
            set
            {
                _totalRun = value;
                OnPropertyChanged(() => TotalRun);
            }
        }

        public ulong CurrentCaseRun
        {
            get { return _currentCaseRun; }
            set
            {
                _currentCaseRun = value;
                OnPropertyChanged(() => CurrentCaseRun);
            }
        }

        public ulong TotalCaseRun
        {
            get { return _totalCaseRun; }
            set
            {
                _totalCaseRun = value;
                OnPropertyChanged(() => TotalCaseRun);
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
                        if ((ProgressEntity != null) && (ProgressInfo != null) && (IWFProgress != null))
                        {
                            TotalCase = ProgressEntity.TotalCaseCount;
                            CurrentCase = ProgressEntity.CurrentCase;

                            TotalRun = IWFProgress.RunCount;
                            uint currentRun = IWFProgress.CurrentRun + 1;
                            CurrentRun = (TotalRun > 0 && currentRun > TotalRun) ? TotalRun : currentRun;
                            IProgressInfo iProgressInfo = IWFProgress.RunProgressInfo;
                            if (iProgressInfo != null)
                            {
                                TotalCaseRun = iProgressInfo.TotalCaseCount;
                                ulong currentCase = iProgressInfo.CurrentCase + 1;
                                CurrentCaseRun = (TotalCaseRun > 0 && currentCase > TotalCaseRun) ? TotalCaseRun : currentCase;
                                COMUtils.ReleaseComRef(iProgressInfo);
                            }

                            Object estimatedTime = ProgressInfo.EstimatedTime;
                            Object elapsedTime = ProgressInfo.ElapsedTime;
                            ElapsedTime = GetFormatTimeStringByObj(elapsedTime);
                            try
                            {
                                if ((estimatedTime != null) && ((double)estimatedTime >= 0))
                                {
                                    EstimatedTime = GetFormatTimeStringByObj(estimatedTime);
                                    RemainingTime = GetFormatTimeStringByTimeSpan(GetTimeSpanByObj(estimatedTime) - GetTimeSpanByObj(elapsedTime));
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
                Thread.Sleep(200);
            }
            CloseMainWindow();
        }

        public override void Dispose()
        {
            base.Dispose();
            COMUtils.ReleaseComRef(_iWFProgress);
            _iWFProgress = null;
        }
    }
}
