/*
 * View model for one settings tab item. It holds the item's selected, open and name state and
 * raises a change notification on every set, even when the value is unchanged. IsEnabled reads and
 * writes IsSelected, so the two always agree. Running ViewItemCommand passes the item itself to
 * any EventViewItem subscribers.
 */
using System;
using System.ComponentModel;

using BeldeRia.TPO.Interfaces;
using BeldeRia.TPO.TPOSettings.Base;
using BrineLia;
using VisualLibrary.Controls.TabControlExt;

namespace BeldeRia.TPO.TPOSettings.ViewModel
{
    /// <summary>
    /// Represents a simple General IVM which has no special values
    /// </summary>
    public class GeneralVM : BaseViewModel, ITPOBaseItem, INotifyPropertyChanged, IDisposable, ITabControlLeft
    {
        #region Fields

        private bool _isSelectedEnable;

        public bool IsSelectedEnable
        {
            get { return this._isSelectedEnable; }
            // Only this class can change the flag, and each change raises its notification.
            private set
            {
                this._isSelectedEnable = value;
                this.OnPropertyChanged(() => this.IsSelectedEnable);
            }
        }

        /// <summary>
        /// Starts true, so a new item is selected and, through IsEnabled, enabled.
        /// </summary>
        private bool _isSelected = true;

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                this.OnPropertyChanged(() => this.IsSelected);
                // IsEnabled is computed from IsSelected, so bindings on IsEnabled would go stale
                // without this second notification.
                this.OnPropertyChanged(() => this.IsEnabled);
            }
        }


        private bool _isOpen;

        public bool IsOpen
        {
            get { return this._isOpen; }
            set
            {
                this._isOpen = value;
                this.OnPropertyChanged(() => this.IsOpen);
            }
        }


        private string _name;

        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.OnPropertyChanged(() => this.Name);
            }
        }

        #region CONTEXT

        /// <summary>
        /// Content associated with VisualTreeTab
        /// </summary>
        public object DContext { get; set; }

        #endregion CONTEXT

        #endregion Fields

        #region Event

        /// <summary>
        /// Event handles view item
        /// </summary>
        public event ViewItem EventViewItem;

        #region Commands

        public System.Windows.Input.ICommand ViewItemCommand
        {
            get 
            {
                // Each read of the property builds a new BaseCommand. Running it raises
                // EventViewItem with this instance.
                return new BaseCommand(() =>
                {
                    // The null check skips the call when nothing has subscribed.
                    if (EventViewItem != null)
                        EventViewItem(this);
                });
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GeneralVM(object dContext)
        {
            // Stored with no null check, so a null context stays null.
            this.DContext = dContext;
        }

        #region ITPOBaseItem Members

        #region IsEnabled

        public bool IsEnabled
        {
            get { return this.IsSelected; }
            // Goes through the IsSelected setter, so both notifications fire.
            set { this.IsSelected = value; }
        }
        

        #endregion IsEnabled

        #endregion ITPOBaseItem Members

        #region IDisposable Members

        /// <summary>
        /// The empty body leaves DContext and any event subscribers in place after disposal.
        /// </summary>
        public override void Dispose()
        {
        }

        #endregion IDisposable Members
    }
}
