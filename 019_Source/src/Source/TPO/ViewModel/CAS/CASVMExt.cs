/*
 * Extends the CAS view model so it can act as a tab item in a left-side tab control. It adds
 * selection and open flags that raise change notifications, a display name taken from resources,
 * and an EventViewItem event that fires when its command runs, passing this instance. IsEnabled is
 * an alias for IsSelected, so a binding to either one stays in step with the other. Handlers for
 * the event are added and removed without locks, so they can be attached from several threads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BeldeRia.Properties;
using BeldeRia.TPO.CAS.ViewModel;
using BeldeRia.TPO.Interfaces;
using BeldeRia.TPO.ViewElements.SettingsVE;
using BeldeRia.TPO.CAS.View;
using VisualLibrary.Controls.TabControlExt;
using BeldeRia.TPO.CAS.Converters;
using BeldeRia.TPO.CAS.EnumTypes;
using BeldeRia.TPO.CAS.Model;
using BrineLia;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
    public class CASVMExt : CASVM, ITPOBaseItem, VisualLibrary.Controls.TabControlExt.ITabControlLeft
       
    {
        bool _isSelectedEnable;
        public bool IsSelectedEnable
        {
            get { return _isSelectedEnable; }
            private set
            {
                _isSelectedEnable = value;
                OnPropertyChanged(() => IsSelectedEnable);
            }
        }

        /// <summary>
        /// Starts true, so a new item begins selected and therefore enabled.
        /// </summary>
        bool _isSelected = true;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
                // IsEnabled reads IsSelected, so bindings to IsEnabled must also be told of the
                // change.
                OnPropertyChanged(() => IsEnabled);
            }
        }



        /// <summary>
        /// Starts true, so the item is open from construction.
        /// </summary>
        bool _isOpen = true;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                OnPropertyChanged(() => IsOpen);
            }
        }

        public string Name
        {
            get
            {
                return TPOResource.TAB_CAS;
            }
        }


        public object DContext { get; set; }

        #region ITPOMenuItem Members
        private ViewItem _eventViewItem;
        public event ViewItem EventViewItem
        {
            add
            {
                ViewItem TPOEventViewItem_tmp = _eventViewItem;
                ViewItem TPOEventViewItem_tmp2;
                // Optimistic retry loop. It combines the handler into a snapshot of the field and
                // publishes the result only if the field still holds that snapshot. If another
                // thread changed the field in the meantime, CompareExchange returns the newer list
                // and the loop retries with it.
                do
                {
                    TPOEventViewItem_tmp2 = TPOEventViewItem_tmp;
                    ViewItem val = (ViewItem)System.Delegate.Combine(TPOEventViewItem_tmp2, value);
                    TPOEventViewItem_tmp = System.Threading.Interlocked.CompareExchange(ref _eventViewItem, val, TPOEventViewItem_tmp2);
                } while ((object)TPOEventViewItem_tmp != TPOEventViewItem_tmp2);
            }
            remove
            {
                ViewItem TPOEventViewItem_tmp = _eventViewItem;
                ViewItem TPOEventViewItem_tmp2;
                do
                {
                    TPOEventViewItem_tmp2 = TPOEventViewItem_tmp;
                    // Same retry loop as add. Delegate.Remove yields null once the last handler is
                    // removed, so the field goes back to null.
                    ViewItem val = (ViewItem)System.Delegate.Remove(TPOEventViewItem_tmp2, value);
                    TPOEventViewItem_tmp = System.Threading.Interlocked.CompareExchange(ref _eventViewItem, val, TPOEventViewItem_tmp2);
                } while ((object)TPOEventViewItem_tmp != TPOEventViewItem_tmp2);
            }
        }


        public ICommand ViewItemCommand
        {
            get
            {
                // Each get builds a new command object. Executing it raises EventViewItem with
                // this item as the argument, and does nothing when no handler is attached.
                return new BaseCommand(() =>
                {
                    if (_eventViewItem != null)
                        _eventViewItem(this);
                }, null);
            }
        }

        #endregion

        #region ITabControlLeft Members

        /// <summary>
        /// No separate enabled state is stored; both reads and writes go through IsSelected.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return IsSelected;
            }
            set
            {
                IsSelected = value;
            }
        }
        #endregion


        public CASVMExt()
        {
        }

        /// <summary>
        /// Passes defaultCAS unchanged to the CASVM constructor.
        /// </summary>
        public CASVMExt(string defaultCAS)
            : base(defaultCAS)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
