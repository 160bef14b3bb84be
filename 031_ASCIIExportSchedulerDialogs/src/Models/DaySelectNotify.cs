/*
 * Wraps a DaySelect so a day-of-week choice can be bound in WPF. Each property reads from and
 * writes to the private DaySelect instance, and the setters then call OnPropertyChanged from the
 * Notify base. Compare and the static day lookup pass straight through to DaySelect.
 */
using System;
using BrineLia;
using TaskSchedulerLib.Interfaces;
using TaskSchedulerLib.Model;
using TaskSchedulerLib.EnumTypes;

namespace ASCIIExportSchedulerDialogs.Models
{
    public class DaySelectNotify : BrineLia.Notify, IDaySelect
    {
        #region Constructors
        public DaySelectNotify(TypeDays typeDays, bool isSelect)
            : base()
        {
            this._daySelect = new DaySelect();
            this.TypeDays = typeDays;
            this.IsSelect = isSelect;

        }
        #endregion

        #region Statics
        public static TypeDays GetTypeDaysByDayOfWeek(DayOfWeek dayOfWeek)
        {
            return DaySelect.GetTypeDaysByDayOfWeek(dayOfWeek);
        }
        #endregion

        #region Private properties
        private DaySelect _daySelect { get; set; }
        #endregion

        #region Properties

        public TypeDays TypeDays
        {
            get
            {
                return _daySelect.TypeDays;
            }

            set
            {
                _daySelect.TypeDays = value;
                // Name has no setter and is read from the wrapped DaySelect, so changing TypeDays
                // must also raise a change for Name, or bound labels would keep showing the old
                // day's name.
                OnPropertyChanged(() => TypeDays);
                OnPropertyChanged(() => Name);
            }
        }
        public string Name { get { return _daySelect.Name; } }
        public bool IsSelect
        {
            get
            {
                return _daySelect.IsSelect;
            }
            set
            {
                _daySelect.IsSelect = value;
                OnPropertyChanged(() => IsSelect);
            }
        }
        #endregion

        #region IDaySelect Members

        public bool Compare(IDaySelect daySelect)
        {
            return _daySelect.Compare(daySelect);
        }

        #endregion
    }
}
