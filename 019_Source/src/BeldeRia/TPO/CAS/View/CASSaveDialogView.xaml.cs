/*
 * Modal dialog for entering a CAS settings name. It validates the name through IDataErrorInfo
 * against an optional list of names that already exist. The SettingsName dependency property holds
 * the entry, and the indexer reports an empty or duplicate name. Return accepts the dialog only
 * while GetHasErrors finds no error. Escape and Cancel close it with DialogResult false. Both
 * constructors run Init first.
 */
using BrineLia;
using BrineLia.SyraRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BeldeRia.TPO.CAS.View
{
    /// <summary>
    /// Save CAS Dialog. (Name)
    /// </summary>
    public partial class CASSaveDialogView : Window, System.ComponentModel.IDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Settings name
        /// </summary>
        public string SettingsName
        {
            get
            {
                // Backed by SettingsNameProperty, whose default text is "CAS Settings Name".
                return (string)GetValue(SettingsNameProperty);
            }
            set
            {
                SetValue(SettingsNameProperty, value);
            }
        }

        /// <summary>
        /// List of CAS Settings names already existant
        /// </summary>
        private List<string> SettingsNameExisting
        {
            // Remains null when the parameterless constructor is used, and in that case the
            // duplicate check is skipped.
            get;
            set;
        }

        #endregion Properties

        #region "Binding"

        // Using a DependencyProperty as the backing store for SettingsName.
        public static readonly DependencyProperty SettingsNameProperty =
            DependencyProperty.Register("SettingsName", typeof(string), typeof(CASSaveDialogView), new UIPropertyMetadata("CAS Settings Name"));

        #endregion "Binding"

        /// <summary>
        /// required
        /// </summary>
        public CASSaveDialogView()
        {
            Init();            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingsName">Default setting of entered settings name</param>
        /// <param name="settingsNameExisting">List of settings names existing</param>
        public CASSaveDialogView(string settingsName, List<string> settingsNameExisting)
        {
            // The XAML is loaded before the properties are assigned, so bindings see the supplied
            // name and list.
            Init();
            SettingsName = settingsName;
            SettingsNameExisting = settingsNameExisting;            
        }

        /// <summary>
        /// Constructor part
        /// </summary>
        private void Init()
        {
            InitializeComponent();            
            ButtonsHidder.CreateHidder(this);
        }

        #region "Events"

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window that was opened with ShowDialog, and
            // ShowDialog then returns this value.
            DialogResult = true;         
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #region "Accept Escape Key"

        #region IDataErrorInfo Members

        /// <summary>
        /// Error text not used
        /// </summary>
        public string Error
        {
            get
            {
                // Only per-property errors from the indexer are reported.
                return "";
            }
        }

        /// <summary>
        /// Check if the Entered text is a correct CAS Settings name
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // An empty string means valid. Only the SettingsName property is checked, and any
                // other column name passes.
                string result = string.Empty;

                if (columnName == Notify.GetPropertyName(() => SettingsName))
                {
                    if (string.IsNullOrWhiteSpace(SettingsName))
                    {
                        result = Properties.TPOResource.ErrorCASSettingsNameEmpty;
                    }
                    else if (SettingsNameExisting != null)
                    {
                        // Spaces are removed on both sides before an exact, case-sensitive
                        // comparison, so "My Set" collides with an existing "MySet", while "myset"
                        // does not.
                        var itemExists = SettingsNameExisting != null && SettingsNameExisting.Select(s => s.Replace(" ", ""))
                                                        .Any(t => t == SettingsName.Replace(" ", ""));
                        if (itemExists) result = Properties.TPOResource.ErrorCASSettingsNameContains;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Check if there's errors
        /// </summary>
        /// <returns></returns>
        private bool GetHasErrors()
        {
            // Re-runs the indexer for each validated property name. Any non-blank message counts
            // as an error.
            var properties = new[] { Notify.GetPropertyName(() => SettingsName) };
            return properties.Any(s => !string.IsNullOrWhiteSpace(this[s]));
        }

        #endregion IDataErrorInfo Members

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels whether or not the name is valid.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                DialogResult = false;
            }

            // When an error exists, Return is left unhandled and the dialog stays open.
            if (e.Key == Key.Return && !GetHasErrors())
            {
                e.Handled = true;
                DialogResult = true;
            }
        }

        /// <summary>
        /// Check Return Key from TextBox
        /// </summary>
        private void TxtSettingsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This preview event tunnels before the TextBox handles the key. Marking it handled
            // stops the paired KeyDown from reaching Window_KeyDown.
            if (e.Key == Key.Return && !GetHasErrors())
            {
                e.Handled = true;
                DialogResult = true;
            }
        }

        #endregion "Accept Escape Key"


        #endregion "Events"
    }
}
