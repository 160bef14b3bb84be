/*
 * Code-behind for a WPF control that edits a scheduled task: its name, a backup folder, the
 * schedule kind (one-time, daily, weekly or monthly) and the days, months and repeat values that
 * go with it. State is held in dependency properties for binding. Enum properties and protected
 * boolean flags mirror each other through change callbacks, so turning a flag on moves the enum
 * and the enum clears the other flags, like a group of radio buttons. Selectable item collections
 * are watched through their items' PropertyChanged events to keep "any selected" flags current.
 * Most changes end in CheckIsSavePossibly, which writes IsValidate, and the name-edit commands
 * hold IsValidate false while IsEditName is true.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using BrineLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using TaskSchedulerLib.EnumTypes;
using TaskSchedulerLib.Interfaces;
using Xceed.Wpf.Toolkit;

namespace TaskSchedulerLib.ViewElements {
    /// <summary>
    /// Логика взаимодействия для SheldulerControl.xaml
    /// </summary>
    public partial class ShedulerControl : UserControl {
        /// <summary>
        /// SPath is an element declared in the control's markup; its validation errors feed
        /// IsValidate alongside the schedule rules checked in CheckIsSavePossibly.
        /// </summary>
        public ShedulerControl() {
            InitializeComponent();
            // The handler runs when a Validation.Error event reaches SPath, for an error added or
            // removed. It sets IsValidate from SPath's error state alone; the schedule rules are
            // combined back in the next time CheckIsSavePossibly runs.
            Validation.AddErrorHandler(SPath, (sender, args) => { IsValidate = !Validation.GetHasError(SPath); });
        }

        #region IsValidate - Правильно ли информация
        /// <summary>
        /// Result of the last check: false while the name is being edited, when the chosen schedule
        /// lacks a required selection or repeat value, or when SPath reports a validation error.
        /// Defaults to true before any check runs.
        /// </summary>
        public bool IsValidate
        {
            get { return (bool)GetValue(IsValidateProperty); }
            set { SetValue(IsValidateProperty, value); }
        }
        public static readonly DependencyProperty IsValidateProperty = DependencyProperty.Register("IsValidate", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion
        #region IsEnabled - Если false, то все управляемые элементы приобретают неактивное поведение
        /// <summary>
        /// This property is declared on this control, so it hides the inherited UIElement.IsEnabled
        /// and is a separate dependency property. Setting it through this type does not disable the
        /// control itself; its effect comes only from what binds to it. Code holding the control as
        /// a UIElement still reaches the inherited property.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion
        #region PathBackup - Путь сохранения резервной копии задания
        /// <summary>
        /// Путь сохранения резервной копии задания
        /// </summary>
        public string PathBackup
        {
            get { return (string)GetValue(PathBackupProperty); }
            set { SetValue(PathBackupProperty, value); }
        }
        /// <summary>
        /// The default is the current user's Personal (documents) folder, read once when the
        /// property is registered and used as every instance's starting value.
        /// SelectBackupFilePathCommand replaces it only when a folder dialog ends with OK.
        /// </summary>
        public static readonly DependencyProperty PathBackupProperty = DependencyProperty.Register("PathBackup", typeof(string), typeof(ShedulerControl), new UIPropertyMetadata(Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
        #endregion
        #region TaskName - имя задачи
        /// <summary>
        /// Edited between EditNameTaskCommand and ApplyEditNameCommand or CancelEditNameCommand;
        /// cancel restores the value saved in _oldTaskName.
        /// </summary>
        public string TaskName
        {
            get { return (string)GetValue(TaskNameProperty); }
            set { SetValue(TaskNameProperty, value); }
        }
        public static readonly DependencyProperty TaskNameProperty = DependencyProperty.Register("TaskName", typeof(string), typeof(ShedulerControl), new UIPropertyMetadata(""));
        #endregion
        #region TaskNamesExisting - Имена существуюших заданий
        /// <summary>
        /// Names compared against TaskName before a rename can be applied. No default is
        /// registered, so it starts as null, and ApplyEditNameCommand treats null as having no
        /// names to clash with.
        /// </summary>
        public IEnumerable<string> TaskNamesExisting
        {
            get { return (IEnumerable<string>)GetValue(TaskNamesExistingProperty); }
            set { SetValue(TaskNamesExistingProperty, value); }
        }
        public static readonly DependencyProperty TaskNamesExistingProperty = DependencyProperty.Register("TaskNamesExisting", typeof(IEnumerable<string>), typeof(ShedulerControl));
        #endregion
        #region IsEditName - Изменяется ли в данный момент имя задачи
        /// <summary>
        /// Only the name commands set this. While it is true CheckIsSavePossibly forces IsValidate
        /// to false, so a schedule is never reported as complete in the middle of a rename.
        /// </summary>
        public bool IsEditName
        {
            get { return (bool)GetValue(IsEditNameProperty); }
            private set { SetValue(IsEditNameProperty, value); }
        }
        public static readonly DependencyProperty IsEditNameProperty = DependencyProperty.Register("IsEditName", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false));
        #endregion

        #region TypeScheduler - Тип планировщика
        /// <summary>
        /// Тип планировщика Однократно, Ежедневно, Еженедельно, Ежемесячно
        /// </summary>
        public TypeScheduler TypeScheduler
        {
            get { return (TypeScheduler)GetValue(TypeSchedulerProperty); }
            set {
                SetValue(TypeSchedulerProperty, value);
            }
        }
        /// <summary>
        /// Тип планировщика Однократно, Ежедневно, Еженедельно, Ежемесячно
        /// </summary>
        public static readonly DependencyProperty TypeSchedulerProperty = DependencyProperty.Register("TypeScheduler", typeof(TypeScheduler), typeof(ShedulerControl), new UIPropertyMetadata(TypeScheduler.OneTime, ChangingTypeScheduler));

        /// <summary>
        /// Keeps the four schedule flags in step with the enum: the flag matching the new value is
        /// set true and the rest false. Example: setting Weekly clears IsCheckOneTime, IsCheckDaily
        /// and IsCheckMonthly and sets IsCheckWeekly. That flag's own callback then finds
        /// TypeScheduler already Weekly and does not write it again, so the two callbacks do not
        /// loop.
        /// </summary>
        private static void ChangingTypeScheduler(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                // The test skips a write only when the enum matches this flag and the flag is
                // already true; in every other case the flag is set to whether the enum equals
                // OneTime.
                if (shedulerControl.TypeScheduler != TypeScheduler.OneTime || (shedulerControl.TypeScheduler == TypeScheduler.OneTime && !shedulerControl.IsCheckOneTime)) {
                    shedulerControl.IsCheckOneTime = (shedulerControl.TypeScheduler == TypeScheduler.OneTime);
                }

                if (shedulerControl.TypeScheduler != TypeScheduler.Daily || (shedulerControl.TypeScheduler == TypeScheduler.Daily && !shedulerControl.IsCheckDaily)) {
                    shedulerControl.IsCheckDaily = (shedulerControl.TypeScheduler == TypeScheduler.Daily);
                }

                if (shedulerControl.TypeScheduler != TypeScheduler.Weekly || (shedulerControl.TypeScheduler == TypeScheduler.Weekly && !shedulerControl.IsCheckWeekly)) {
                    shedulerControl.IsCheckWeekly = (shedulerControl.TypeScheduler == TypeScheduler.Weekly);
                }

                if (shedulerControl.TypeScheduler != TypeScheduler.Monthly || (shedulerControl.TypeScheduler == TypeScheduler.Monthly && !shedulerControl.IsCheckMonthly)) {
                    shedulerControl.IsCheckMonthly = (shedulerControl.TypeScheduler == TypeScheduler.Monthly);
                }

                // Re-evaluates IsValidate, because each schedule kind has different required
                // selections.
                shedulerControl.CheckIsSavePossibly();
            }
        }
        #endregion
        #region IsCheckOneTime - Проверка TypeScheduler
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.OneTime
        /// </summary>
        /// <value><c>true</c> if this instance is check one time; otherwise, <c>false</c>.</value>
        protected bool IsCheckOneTime
        {
            get { return (bool)GetValue(IsCheckOneTimeProperty); }
            set {
                SetValue(IsCheckOneTimeProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.OneTime
        /// </summary>
        /// <value><c>true</c> if this instance is check one time; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckOneTimeProperty = DependencyProperty.Register("IsCheckOneTime", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true, ChangingIsCheckOneTime));

        /// <summary>
        /// Works in the reverse direction: a flag turned on, for example by a bound radio button,
        /// moves TypeScheduler, whose callback then clears the other flags. A flag turned off
        /// changes nothing here, so TypeScheduler keeps its value and the remaining flags stay as
        /// they were.
        /// </summary>
        private static void ChangingIsCheckOneTime(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckOneTime)
                    if (shedulerControl.TypeScheduler != TypeScheduler.OneTime)
                        shedulerControl.TypeScheduler = TypeScheduler.OneTime;
            }
        }
        #endregion
        #region IsCheckDaily - Проверка TypeScheduler
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Daily
        /// </summary>
        /// <value><c>true</c> if this instance is check daily; otherwise, <c>false</c>.</value>
        protected bool IsCheckDaily
        {
            get { return (bool)GetValue(IsCheckDailyProperty); }
            set {
                SetValue(IsCheckDailyProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Daily
        /// </summary>
        /// <value><c>true</c> if this instance is check daily; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckDailyProperty = DependencyProperty.Register("IsCheckDaily", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false, ChangingIsCheckDaily));

        /// <summary>
        /// Same rule for Daily: IsCheckDaily becoming true sets TypeScheduler to Daily. That in
        /// turn clears IsCheckOneTime, IsCheckWeekly and IsCheckMonthly and reruns the save check.
        /// </summary>
        private static void ChangingIsCheckDaily(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckDaily)
                    if (shedulerControl.TypeScheduler != TypeScheduler.Daily)
                        shedulerControl.TypeScheduler = TypeScheduler.Daily;
            }
        }
        #endregion
        #region IsCheckWeekly - Проверка TypeScheduler
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Weekly
        /// </summary>
        /// <value><c>true</c> if this instance is check weekly; otherwise, <c>false</c>.</value>
        protected bool IsCheckWeekly
        {
            get { return (bool)GetValue(IsCheckWeeklyProperty); }
            set
            {
                SetValue(IsCheckWeeklyProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Weekly
        /// </summary>
        /// <value><c>true</c> if this instance is check weekly; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckWeeklyProperty = DependencyProperty.Register("IsCheckWeekly", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false, ChangingIsCheckWeekly));

        /// <summary>
        /// Same rule for Weekly. The inner check stops the write when TypeScheduler is already
        /// Weekly, which is the case when this flag was itself set from ChangingTypeScheduler.
        /// </summary>
        private static void ChangingIsCheckWeekly(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckWeekly)
                    if (shedulerControl.TypeScheduler != TypeScheduler.Weekly)
                        shedulerControl.TypeScheduler = TypeScheduler.Weekly;
            }
        }
        #endregion
        #region IsCheckMonthly - Проверка TypeScheduler
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Monthly
        /// </summary>
        /// <value><c>true</c> if this instance is check monthly; otherwise, <c>false</c>.</value>
        protected bool IsCheckMonthly
        {
            get { return (bool)GetValue(IsCheckMonthlyProperty); }
            set
            {
                SetValue(IsCheckMonthlyProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeScheduler = TypeScheduler.Monthly
        /// </summary>
        /// <value><c>true</c> if this instance is check monthly; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckMonthlyProperty = DependencyProperty.Register("IsCheckMonthly", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false, ChangingIsCheckMonthly));

        /// <summary>
        /// Same rule for Monthly. Once TypeScheduler becomes Monthly, the save check starts
        /// requiring a selected month and the day selections of the current TypeMonthScheduler.
        /// </summary>
        private static void ChangingIsCheckMonthly(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckMonthly)
                    if (shedulerControl.TypeScheduler != TypeScheduler.Monthly)
                        shedulerControl.TypeScheduler = TypeScheduler.Monthly;
            }
        }
        #endregion

        #region TypeMonthScheduler - Выбранный тип планирования ежемесячно
        /// <summary>
        /// Выбранный тип планирования ежемесячно (Day-в определенные числа месяца, On-в определенные числа в определенные дни недели)
        /// </summary>
        public TypeMonthScheduler TypeMonthScheduler
        {
            get { return (TypeMonthScheduler)GetValue(TypeMonthSchedulerProperty); }
            set {
                SetValue(TypeMonthSchedulerProperty, value);
            }
        }
        /// <summary>
        /// Выбранный тип планирования ежемесячно (Day-в определенные числа месяца, On-в определенные числа в определенные дни недели)
        /// </summary>
        public static readonly DependencyProperty TypeMonthSchedulerProperty = DependencyProperty.Register("TypeMonthScheduler", typeof(TypeMonthScheduler), typeof(ShedulerControl), new UIPropertyMetadata(TypeMonthScheduler.Days, ChangingTypeMonthScheduler));

        /// <summary>
        /// Mirrors TypeMonthScheduler into its two flags the same way the schedule kind is
        /// mirrored. Days sets IsCheckMonthDays and clears IsCheckMonthOn, and On does the reverse.
        /// The save check then runs, since Days and On require different collections.
        /// </summary>
        private static void ChangingTypeMonthScheduler(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                // Because && binds tighter than ||, this reads as "not Days, or Days with the flag
                // still false", the same skip rule used for the schedule flags.
                if (shedulerControl.TypeMonthScheduler != TypeMonthScheduler.Days || (shedulerControl.TypeMonthScheduler == TypeMonthScheduler.Days) && !shedulerControl.IsCheckMonthDays)
                    shedulerControl.IsCheckMonthDays = (shedulerControl.TypeMonthScheduler == TypeMonthScheduler.Days);
                if (shedulerControl.TypeMonthScheduler != TypeMonthScheduler.On || (shedulerControl.TypeMonthScheduler == TypeMonthScheduler.On) && !shedulerControl.IsCheckMonthOn)
                    shedulerControl.IsCheckMonthOn = (shedulerControl.TypeMonthScheduler == TypeMonthScheduler.On);

                shedulerControl.CheckIsSavePossibly();
            }
        }
        #endregion
        #region IsCheckMonthDays - Проверка TypeMonthScheduler
        /// <summary>
        /// Проверка TypeMonthScheduler = TypeMonthScheduler.Days
        /// </summary>
        /// <value><c>true</c> if this instance is check month days; otherwise, <c>false</c>.</value>
        protected bool IsCheckMonthDays
        {
            get { return (bool)GetValue(IsCheckMonthDaysProperty); }
            set {
                SetValue(IsCheckMonthDaysProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeMonthScheduler = TypeMonthScheduler.Days
        /// </summary>
        /// <value><c>true</c> if this instance is check month days; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckMonthDaysProperty = DependencyProperty.Register("IsCheckMonthDays", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true, ChangingIsCheckMonthDays));

        /// <summary>
        /// Turning IsCheckMonthDays on switches TypeMonthScheduler to Days; turning it off has no
        /// effect by itself.
        /// </summary>
        private static void ChangingIsCheckMonthDays(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckMonthDays)
                    if (shedulerControl.TypeMonthScheduler != TypeMonthScheduler.Days)
                        shedulerControl.TypeMonthScheduler = TypeMonthScheduler.Days;
            }
        }
        #endregion
        #region IsCheckMonthOn - Проверка TypeMonthScheduler
        /// <summary>
        /// Проверка TypeMonthScheduler = TypeMonthScheduler.On
        /// </summary>
        /// <value><c>true</c> if this instance is check month on; otherwise, <c>false</c>.</value>
        protected bool IsCheckMonthOn
        {
            get { return (bool)GetValue(IsCheckMonthOnProperty); }
            set {
                SetValue(IsCheckMonthOnProperty, value);
            }
        }
        /// <summary>
        /// Проверка TypeMonthScheduler = TypeMonthScheduler.On
        /// </summary>
        /// <value><c>true</c> if this instance is check month on; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsCheckMonthOnProperty = DependencyProperty.Register("IsCheckMonthOn", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false, ChangingIsCheckMonthOn));

        /// <summary>
        /// Turning IsCheckMonthOn on switches TypeMonthScheduler to On, which clears
        /// IsCheckMonthDays through ChangingTypeMonthScheduler.
        /// </summary>
        private static void ChangingIsCheckMonthOn(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (shedulerControl.IsCheckMonthOn)
                    if (shedulerControl.TypeMonthScheduler != TypeMonthScheduler.On)
                        shedulerControl.TypeMonthScheduler = TypeMonthScheduler.On;
            }
        }
        #endregion

        #region DaysSelect - Коллекция дней недели
        /// <summary>
        /// Коллекция дней недели
        /// </summary>
        public IEnumerable<IDaySelect> DaysSelect
        {
            get { return (IEnumerable<IDaySelect>)GetValue(DaysSelectProperty); }
            set
            {
                SetValue(DaysSelectProperty, value);
            }
        }
        /// <summary>
        /// Registered with a null default, so IsDaysSelectAny keeps its true default until a
        /// collection is assigned. The collection is used by the Weekly schedule and by the Monthly
        /// On mode.
        /// </summary>
        public static readonly DependencyProperty DaysSelectProperty = DependencyProperty.Register("DaysSelect", typeof(IEnumerable<IDaySelect>), typeof(ShedulerControl), new UIPropertyMetadata(null, ChangingDaysSelect));

        /// <summary>
        /// When a new collection is assigned, the handler is moved from the old items to the new
        /// ones. Only items that are Notify instances are watched; other IDaySelect items are not
        /// observed, so toggling them does not update IsDaysSelectAny. Only the items present at
        /// assignment are subscribed, and items added or removed later are not observed. Assigning
        /// null skips the recompute, so IsDaysSelectAny keeps its previous value.
        /// </summary>
        private static void ChangingDaysSelect(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (ev.OldValue != null && ev.OldValue is IEnumerable<IDaySelect>) {
                    var days = ev.OldValue as IEnumerable<IDaySelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        // Detaching happens only for old items whose isPropertyChanged member is
                        // true.
                        if (_item != null)
                            if (_item.isPropertyChanged)
                                _item.PropertyChanged -= shedulerControl.DaysSelect_PropertyChanged;
                    }
                }
                if (ev.NewValue != null && ev.NewValue is IEnumerable<IDaySelect>) {
                    var days = ev.NewValue as IEnumerable<IDaySelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        if(_item != null)
                            _item.PropertyChanged += shedulerControl.DaysSelect_PropertyChanged;
                    }
                    // Computes IsDaysSelectAny right away for the new items, since none of them
                    // has raised PropertyChanged yet. The handler ignores both of the arguments
                    // passed here.
                    shedulerControl.DaysSelect_PropertyChanged(shedulerControl, null);
                }
            }
        }

        /// <summary>
        /// Runs on any property change of any watched item, not only IsSelect, and rescans the
        /// whole collection each time. Any stops at the first selected item, and a null collection
        /// yields false.
        /// </summary>
        private void DaysSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            IsDaysSelectAny = (DaysSelect != null && DaysSelect.Any(s => s.IsSelect));
            CheckIsSavePossibly();
        }
        #endregion

        #region IsDaysSelectAny - Выбран ли хотя бы один день недели
        public bool IsDaysSelectAny
        {
            get { return (bool)GetValue(IsDaysSelectAnyProperty); }
            private set { SetValue(IsDaysSelectAnyProperty, value); }
        }
        /// <summary>
        /// Starts true so the save check does not fail before DaysSelect is assigned.
        /// </summary>
        public static readonly DependencyProperty IsDaysSelectAnyProperty = DependencyProperty.Register("IsDaysSelectAny", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion

        #region MonthSelect - Коллекция месяцев
        /// <summary>
        /// Коллекция месяцев
        /// </summary>
        public IEnumerable<IMonthSelect> MonthSelect
        {
            get { return (IEnumerable<IMonthSelect>)GetValue(MonthSelectProperty); }
            set
            {
                SetValue(MonthSelectProperty, value);
            }
        }
        /// <summary>
        /// Month collection for the Monthly schedule, with the same default and watching rules as
        /// DaysSelect.
        /// </summary>
        public static readonly DependencyProperty MonthSelectProperty = DependencyProperty.Register("MonthSelect", typeof(IEnumerable<IMonthSelect>), typeof(ShedulerControl), new UIPropertyMetadata(null, ChangingMonthSelect));

        /// <summary>
        /// Moves MonthSelect_PropertyChanged from the old Notify items to the new ones. It detaches
        /// only where isPropertyChanged is true, and assigning null skips the recompute.
        /// </summary>
        private static void ChangingMonthSelect(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (ev.OldValue != null && ev.OldValue is IEnumerable<IMonthSelect>) {
                    var monthes = ev.OldValue as IEnumerable<IMonthSelect>;
                    foreach (var item in monthes) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            if (_item.isPropertyChanged)
                                _item.PropertyChanged -= shedulerControl.MonthSelect_PropertyChanged;
                    }
                }
                if (ev.NewValue != null && ev.NewValue is IEnumerable<IMonthSelect>) {
                    var monthes = ev.NewValue as IEnumerable<IMonthSelect>;
                    foreach (var item in monthes) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            _item.PropertyChanged += shedulerControl.MonthSelect_PropertyChanged;
                    }
                    // Initial recompute of IsMonthSelectAny for the newly assigned months.
                    shedulerControl.MonthSelect_PropertyChanged(shedulerControl, null);
                }
            }
        }

        /// <summary>
        /// Example: twelve months with none selected gives false, so a Monthly schedule fails the
        /// save check until one is ticked.
        /// </summary>
        private void MonthSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            IsMonthSelectAny = (MonthSelect != null && MonthSelect.Any(s => s.IsSelect));
            CheckIsSavePossibly();
        }
        #endregion

        #region IsMonthSelectAny - Выбран ли хотя бы один месяц
        public bool IsMonthSelectAny
        {
            get { return (bool)GetValue(IsMonthSelectAnyProperty); }
            private set { SetValue(IsMonthSelectAnyProperty, value); }
        }
        /// <summary>
        /// Defaults to true, matching the other "any selected" flags, so the check passes before
        /// MonthSelect is assigned.
        /// </summary>
        public static readonly DependencyProperty IsMonthSelectAnyProperty = DependencyProperty.Register("IsMonthSelectAny", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion



        #region DaysNumSelect - Выбор числа месяца
        /// <summary>
        /// Выбор числа месяца
        /// </summary>
        public IEnumerable<IDayNumSelect> DaysNumSelect
        {
            get { return (IEnumerable<IDayNumSelect>)GetValue(DaysNumSelectProperty); }
            set
            {
                SetValue(DaysNumSelectProperty, value);
            }
        }
        /// <summary>
        /// Day-of-month items, consulted by the save check only when TypeMonthScheduler is Days.
        /// </summary>
        public static readonly DependencyProperty DaysNumSelectProperty = DependencyProperty.Register("DaysNumSelect", typeof(IEnumerable<IDayNumSelect>), typeof(ShedulerControl), new UIPropertyMetadata(null, ChangingDaysNumSelect));

        /// <summary>
        /// Uses the same subscribe, unsubscribe and initial-recompute scheme as the other selection
        /// collections, feeding IsDaysNumSelectAny.
        /// </summary>
        private static void ChangingDaysNumSelect(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (ev.OldValue != null && ev.OldValue is IEnumerable<IDayNumSelect>) {
                    var days = ev.OldValue as IEnumerable<IDayNumSelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            if (_item.isPropertyChanged)
                                _item.PropertyChanged -= shedulerControl.DaysNumSelect_PropertyChanged;
                    }
                }
                if (ev.NewValue != null && ev.NewValue is IEnumerable<IDayNumSelect>) {
                    var days = ev.NewValue as IEnumerable<IDayNumSelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            _item.PropertyChanged += shedulerControl.DaysNumSelect_PropertyChanged;
                    }
                    shedulerControl.DaysNumSelect_PropertyChanged(shedulerControl, null);
                }
            }
        }

        /// <summary>
        /// Rechecks the day-of-month selection and reruns the save check, even when the current
        /// schedule does not consult it.
        /// </summary>
        private void DaysNumSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            IsDaysNumSelectAny = (DaysNumSelect != null && DaysNumSelect.Any(s => s.IsSelect));
            CheckIsSavePossibly();
        }
        #endregion

        #region IsDaysNumSelectAny - Выбран ли хотя бы одно число месяца
        public bool IsDaysNumSelectAny
        {
            get { return (bool)GetValue(IsDaysNumSelectAnyProperty); }
            private set { SetValue(IsDaysNumSelectAnyProperty, value); }
        }
        public static readonly DependencyProperty IsDaysNumSelectAnyProperty = DependencyProperty.Register("IsDaysNumSelectAny", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion

        #region DaysOnWeekSelect - Коллекция дней недели
        /// <summary>
        /// Коллекция дней недели
        /// </summary>
        public IEnumerable<IDaysOnWeekSelect> DaysOnWeekSelect
        {
            get { return (IEnumerable<IDaysOnWeekSelect>)GetValue(DaysOnWeekSelectProperty); }
            set
            {
                SetValue(DaysOnWeekSelectProperty, value);
            }
        }
        /// <summary>
        /// Items used by the Monthly On mode together with DaysSelect. In that mode this collection
        /// and DaysSelect must each have a selected item.
        /// </summary>
        public static readonly DependencyProperty DaysOnWeekSelectProperty = DependencyProperty.Register("DaysOnWeekSelect", typeof(IEnumerable<IDaysOnWeekSelect>), typeof(ShedulerControl), new UIPropertyMetadata(null, ChangingDaysOnWeekSelect));

        /// <summary>
        /// Watches the Notify items of the new collection with DaysOnWeekSelect_PropertyChanged,
        /// following the same rules as DaysSelect.
        /// </summary>
        private static void ChangingDaysOnWeekSelect(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
            ShedulerControl shedulerControl = obj as ShedulerControl;
            if (shedulerControl != null) {
                if (ev.OldValue != null && ev.OldValue is IEnumerable<IDaysOnWeekSelect>) {
                    var days = ev.OldValue as IEnumerable<IDaysOnWeekSelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            if (_item.isPropertyChanged)
                                _item.PropertyChanged -= shedulerControl.DaysOnWeekSelect_PropertyChanged;
                    }
                }
                if (ev.NewValue != null && ev.NewValue is IEnumerable<IDaysOnWeekSelect>) {
                    var days = ev.NewValue as IEnumerable<IDaysOnWeekSelect>;
                    foreach (var item in days) {
                        Notify _item = item as Notify;
                        if (_item != null)
                            _item.PropertyChanged += shedulerControl.DaysOnWeekSelect_PropertyChanged;
                    }
                    shedulerControl.DaysOnWeekSelect_PropertyChanged(shedulerControl, null);
                }
            }
        }

        /// <summary>
        /// Rescans DaysOnWeekSelect; a null collection yields false.
        /// </summary>
        private void DaysOnWeekSelect_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            IsDaysOnWeekSelectAny = (DaysOnWeekSelect != null && DaysOnWeekSelect.Any(s => s.IsSelect));
            CheckIsSavePossibly();
        }
        #endregion

        #region IsDaysOnWeekSelectAny - Выбран ли хотя бы один день недели
        public bool IsDaysOnWeekSelectAny
        {
            get { return (bool)GetValue(IsDaysOnWeekSelectAnyProperty); }
            private set { SetValue(IsDaysOnWeekSelectAnyProperty, value); }
        }
        public static readonly DependencyProperty IsDaysOnWeekSelectAnyProperty = DependencyProperty.Register("IsDaysOnWeekSelectAny", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion
        #region IsSynchronizeTimeZone - Синхронизировать TimeZone
        /// <summary>
        /// Синхронизировать TimeZone
        /// </summary>
        public bool IsSynchronizeTimeZone
        {
            // No code in this file reads this value; it is only exposed for binding, with a
            // default of true.
            get { return (bool)GetValue(IsSynchronizeTimeZoneProperty); }
            set { SetValue(IsSynchronizeTimeZoneProperty, value); }
        }
        /// <summary>
        /// Синхронизировать TimeZone
        /// </summary>
        public static readonly DependencyProperty IsSynchronizeTimeZoneProperty = DependencyProperty.Register("IsSynchronizeTimeZone", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(true));
        #endregion
        #region CountCopies - Количество повторов
        /// <summary>
        /// Количество повторов
        /// </summary>
        public int CountCopies
        {
            // Default 1. Like IsCountCopies, it is not part of the save check in this file.
            get { return (int)GetValue(CountCopiesProperty); }
            set { SetValue(CountCopiesProperty, value); }
        }
        /// <summary>
        /// Количество повторов
        /// </summary>
        public static readonly DependencyProperty CountCopiesProperty = DependencyProperty.Register("CountCopies", typeof(int), typeof(ShedulerControl), new UIPropertyMetadata(1));
        #endregion
        #region IsCountCopies - Повторять до
        /// <summary>
        /// Default false; no code in this file reads it.
        /// </summary>
        public bool IsCountCopies
        {
            get { return (bool)GetValue(IsCountCopiesProperty); }
            set { SetValue(IsCountCopiesProperty, value); }
        }
        public static readonly DependencyProperty IsCountCopiesProperty = DependencyProperty.Register("IsCountCopies", typeof(bool), typeof(ShedulerControl), new UIPropertyMetadata(false));
        #endregion
        #region CountRecur - Значение каждый ... дней; ... недель; в каждом ... месяце
        /// <summary>
        /// Значение каждый ... дней; ... недель; в каждом ... месяце
        /// </summary>
        public int CountRecur
        {
            // Repeat interval for Daily and Weekly; the save check rejects values below 1. There
            // is no change callback, so a new value is checked only when something else runs
            // CheckIsSavePossibly.
            get { return (int)GetValue(CountRecurProperty); }
            set { SetValue(CountRecurProperty, value); }
        }
        /// <summary>
        /// Значение каждый ... дней; ... недель; в каждом ... месяце
        /// </summary>
        public static readonly DependencyProperty CountRecurProperty = DependencyProperty.Register("CountRecur", typeof(int), typeof(ShedulerControl), new UIPropertyMetadata(1));
        #endregion
        #region StartTime - Дата отложенного запуска
        /// <summary>
        /// Дата отложенного запуска
        /// </summary>
        public DateTime StartTime
        {
            // The default DateTime.Now is taken once, when the property is registered. Every
            // control created later starts from that same moment rather than from its own creation
            // time.
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }
        /// <summary>
        /// Дата отложенного запуска
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(ShedulerControl), new UIPropertyMetadata(DateTime.Now));
        #endregion
        #region MaxDate - Максимально допустимая дата для календаря
        /// <summary>
        /// Максимально допустимая дата для календаря
        /// </summary>
        public DateTime MaxDate
        {
            // Upper limit offered to the calendar. The registered default is a fixed constant and
            // can be replaced per control.
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }
        /// <summary>
        /// Максимально допустимая дата для календаря
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(ShedulerControl), new UIPropertyMetadata(new DateTime(9998, 12, 30, 23, 59, 59)));
        #endregion
        #region CustomDateTimeFormat - Формат отображения даты и времени
        /// <summary>
        /// Формат отображения даты и времени
        /// </summary>
        public string CustomDateTimeFormat
        {
            // The default joins the current culture's short date and long time patterns with a
            // space, read once at registration. For the patterns "dd.MM.yyyy" and "H:mm:ss" the
            // result is "dd.MM.yyyy H:mm:ss".
            get { return (string)GetValue(CustomDateTimeFormatProperty); }
            set { SetValue(CustomDateTimeFormatProperty, value); }
        }

        /// <summary>
        /// Формат отображения даты и времени
        /// </summary>
        public static readonly DependencyProperty CustomDateTimeFormatProperty = DependencyProperty.Register("CustomDateTimeFormat", typeof(string), typeof(ShedulerControl), new UIPropertyMetadata(string.Format("{0} {1}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern)));
        #endregion


        /// <summary>
        /// A mouse press on hit-testable content of this control takes keyboard focus off a
        /// TextBox. Keyboard.FocusedElement is whatever element holds keyboard focus, so that
        /// TextBox need not be inside this control.
        /// </summary>
        private void ShedulerControl_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            var hit = InputHitTest(e.GetPosition(this));
            // InputHitTest returns null when the point lies over nothing hit-testable, and focus
            // is then left alone.
            if (hit != null && Keyboard.FocusedElement is TextBox) {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Strips disallowed characters from the sending TextBox each time its text changes.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            var tb = (TextBox)sender;
            int selection = tb.SelectionStart;
            // Keeps letters of any script, digits 0-9, space, comma, period, "=", "_", "+" and "-"
            // (a literal at the end of the class); everything else is removed. For example,
            // "Back:up*1" becomes "Backup1". Assigning Text may raise TextChanged again, but the
            // cleaned text has nothing left to remove, so the nested pass leaves it as it is.
            tb.Text = Regex.Replace(tb.Text, @"[^\p{L}0-9 ,.=_+-]", "");
            // Puts back the caret index taken before the replacement, counted on the old text.
            // Typing "*" between "b" and "c" of "abc" leaves the caret at 3; after cleaning to
            // "abc" it sits after "c".
            tb.SelectionStart = selection;
        }

        /// <summary>
        /// Central rule for whether the schedule can be saved, written into IsValidate. It is
        /// called from the type callbacks, the selection handlers and the name commands. OneTime
        /// has no case, so it only needs the name not to be in edit and SPath to be free of errors.
        /// </summary>
        private void CheckIsSavePossibly() {
            bool flagPossibly = true;
            // A rename in progress overrides every schedule rule and makes the result false.
            if (!IsEditName)
                switch (TypeScheduler) {
                    case TypeScheduler.Daily: {
                            if (CountRecur < 1)
                                flagPossibly = false;
                            break;
                        }
                    // Weekly needs an interval of at least 1 and at least one selected weekday in
                    // DaysSelect.
                    case TypeScheduler.Weekly: {
                            if (CountRecur < 1)
                                flagPossibly = false;
                            else if (!IsDaysSelectAny)
                                flagPossibly = false;
                            break;
                        }
                    // Monthly needs at least one month; the month mode then decides which further
                    // selection is required.
                    case TypeScheduler.Monthly: {
                            if (!IsMonthSelectAny)
                                flagPossibly = false;
                            else
                                switch (TypeMonthScheduler) {
                                    case TypeMonthScheduler.Days: {
                                            if (!IsDaysNumSelectAny)
                                                flagPossibly = false;
                                            break;
                                        }
                                    // On mode needs selections in both DaysOnWeekSelect and
                                    // DaysSelect. Example: two months and an item of
                                    // DaysOnWeekSelect ticked, but no weekday in DaysSelect, gives
                                    // false.
                                    case TypeMonthScheduler.On: {
                                            if (!IsDaysOnWeekSelectAny)
                                                flagPossibly = false;
                                            else if (!IsDaysSelectAny)
                                                flagPossibly = false;
                                            break;
                                        }
                                }
                            break;
                        }
                }
            else
                flagPossibly = false;
            // SPath's validation error state is read fresh here, so the result also covers errors
            // raised since the constructor's handler last ran.
            IsValidate = flagPossibly && !Validation.GetHasError(SPath);
        }

        #region ActionCommande
        /// <summary>
        /// Holds TaskName as it was when EditNameTaskCommand started, so CancelEditNameCommand can
        /// restore it. Each command getter below builds a new BaseCommand on every access. Apply is
        /// allowed only while editing, with a non-blank name that does not equal any existing name
        /// once space characters are removed from both. The comparison is case-sensitive, so with
        /// "Daily Backup" existing, "DailyBackup" is refused and "dailybackup" allowed. All three
        /// name commands end by running CheckIsSavePossibly.
        /// </summary>
        string _oldTaskName = string.Empty;
        /// <summary>
        /// Изменить имя
        /// </summary>
        public System.Windows.Input.ICommand EditNameTaskCommand { get { return new BaseCommand(() => { IsEditName = true; _oldTaskName = TaskName; CheckIsSavePossibly(); }, () => { return !IsEditName;} ); } }
        /// <summary>
        /// Применить имя
        /// </summary>
        public System.Windows.Input.ICommand ApplyEditNameCommand { get { return new BaseCommand(() => { IsEditName = false; CheckIsSavePossibly(); }, () => { return IsEditName && !string.IsNullOrWhiteSpace(TaskName) && (TaskNamesExisting == null || (TaskNamesExisting != null && !TaskNamesExisting.Select(s => s.Replace(" ", "")).Any(t => t == TaskName.Replace(" ", "")))); }); } }
        /// <summary>
        /// Отменить имя
        /// </summary>
        public System.Windows.Input.ICommand CancelEditNameCommand { get { return new BaseCommand(() => { TaskName = _oldTaskName; IsEditName = false; CheckIsSavePossibly(); }, () => { return IsEditName; }); } }

        /// <summary>
        /// Выбор пути сохранения
        /// </summary>
        public System.Windows.Input.ICommand SelectBackupFilePathCommand {
            // Opens a folder picker for PathBackup. The command parameter is expected to be the
            // owner window; any other parameter gives the common dialog a null owner.
            get {
                return new BaseCommand(
                    (object win) => {
                        string path = PathBackup;
                        bool flagOk = false;
                        // IsPlatformSupported tells whether the common item dialog can be used.
                        // When it cannot, the Windows Forms FolderBrowserDialog below is used
                        // instead.
                        if (CommonFileDialog.IsPlatformSupported) {
                            CommonOpenFileDialog dialog = new CommonOpenFileDialog {
                                IsFolderPicker = true
                            };
                            // A blank PathBackup leaves the dialog on its own starting folder;
                            // otherwise the current path becomes both the initial and the default
                            // directory.
                            if (!string.IsNullOrWhiteSpace(path)) {
                                ((CommonFileDialog)dialog).InitialDirectory = path;
                                ((CommonFileDialog)dialog).DefaultDirectory = path;
                            }
                            // With IsFolderPicker set, FileName holds the chosen folder's path.
                            if (dialog.ShowDialog(win as Window) == CommonFileDialogResult.Ok) {
                                path = dialog.FileName;
                                flagOk = true;
                            } else
                                path = string.Empty;
                        }
                        else {
                            // Fallback dialog. It is shown without an owner window, and its
                            // SelectedPath is seeded with the current path even when that path is
                            // blank.
                            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                            dialog.SelectedPath = path;
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                path = dialog.SelectedPath;
                                flagOk = true;
                            } else
                                path = string.Empty;
                        }
                        // On cancel the local path is cleared but flagOk stays false, so
                        // PathBackup keeps its earlier value; only an OK result writes it.
                        if(flagOk)
                            PathBackup = path;
                    }
                    );
            }
        }

        #endregion
        /// <summary>
        /// Lets the Space key activate a focused Hyperlink's command, checking CanExecute with the
        /// same CommandParameter first.
        /// </summary>
        private void Hyperlink_KeyDown(object sender, KeyEventArgs e) {
            Hyperlink link = sender as Hyperlink;
            if (link != null) {
                if (e.Key == Key.Space && link.Command.CanExecute(link.CommandParameter)) {
                    link.Command.Execute(link.CommandParameter);
                }
            }
        }

        /// <summary>
        /// Space toggles the CheckComboBox drop-down from the keyboard; other keys are ignored
        /// here.
        /// </summary>
        private void CheckComboBox_KeyDown(object sender, KeyEventArgs e) {
            CheckComboBox check = sender as CheckComboBox;
            if (check != null) {
                if (e.Key == Key.Space) {
                    check.IsDropDownOpen = !check.IsDropDownOpen;
                    // After closing, keyboard focus is put back on the combo box itself, so the
                    // next Space press is raised on it and reaches this handler.
                    if(!check.IsDropDownOpen)
                        Keyboard.Focus(check);
                    // Handled stays false, so the key event keeps routing to other handlers after
                    // this one.
                    e.Handled = false;
                }
            }
        }
    }
}
