/*
 * Shows a modal dialog that asks for the name under which robustness settings are saved.
 * Disallowed characters are stripped from the name box as the user types. The IDataErrorInfo
 * indexer rejects a blank name, a name equal to an existing one when spaces are ignored, and a
 * name whose .json path would exceed 260 characters. Return closes with true only when validation
 * passes, Escape and Cancel close with false, and the Save button closes with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineLia;
using System.ComponentModel;
using System.Text.RegularExpressions;
using BrineLia.SyraRia;

namespace ORWizard.Robustness.View
{
    /// <summary>
    /// Logique d'interaction pour RobustnessSaveDialogView.xaml
    /// </summary>
    public partial class RobustnessSaveDialogView : Window, IDataErrorInfo
    {
        #region property

        /// <summary>
        /// The default value is shown until a constructor assigns the caller's name.
        /// </summary>
        public static readonly DependencyProperty SettingsNameProperty = DependencyProperty.Register("SettingsName", typeof(string), typeof(RobustnessSaveDialogView), new UIPropertyMetadata("Robustness Settings Name"));
        public string SettingsName
        {
            get { return (string)GetValue(SettingsNameProperty); }
            set { SetValue(SettingsNameProperty, value); }
        }

        /// <summary>
        /// Null when the parameterless constructor is used, and the duplicate check is then
        /// skipped.
        /// </summary>
        private List<string> SettingsNameExisting { get; set; }

        #endregion property
        #region constructor
        public RobustnessSaveDialogView()
        {
            Init();
        }

        /// <summary>
        /// Init runs first, so the window's components exist before the name is assigned.
        /// </summary>
        public RobustnessSaveDialogView(string settingsName, List<string> settingsNameExisting)
        {
            Init();
            SettingsName = settingsName;
            SettingsNameExisting = settingsNameExisting;
        }

        private void Init()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);
        }

        #endregion constructor
        #region event

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Using RegularExpressions so \p{L} (any kind of letter from any language), 0 à 9, white space and - + = _ , . are kept
            var currentCursorLocation = textBox.SelectionStart;
            // Keeps letters of any script, digits, spaces and , . = _ + -; for example "Run #1/a"
            // becomes "Run 1a". The caret position is saved before and restored after, because
            // assigning Text moves the caret.
            textBox.Text = Regex.Replace(textBox.Text, @"[^\p{L}0-9 ,.=_+-]", "");
            textBox.SelectionStart = currentCursorLocation;
        }

        #endregion event

        #region Error Management

        /// <summary>
        /// Returns an empty string when the name is valid, or the first failing message in the
        /// order blank, duplicate, path length. Only SettingsName is validated here.
        /// </summary>
        public string this[string columnName]
        {
            get 
            {
                var result = string.Empty;
                if (columnName == Notify.GetPropertyName(() => SettingsName))
                {
                    if(string.IsNullOrWhiteSpace(SettingsName))
                    {
                        result = Properties.Resources.ErrorRobustnessSettingsNameEmpty;
                    }
                    else if (SettingsNameExisting != null && (SettingsNameExisting.Select(s=>s.Replace(" ", ""))).Any(t => t == SettingsName.Replace(" ", ""))) 
                    {
                        // The duplicate check ignores spaces on both sides, so an existing "My
                        // Set" rejects "MySet".
                        result = Properties.Resources.ErrorRobustnessSettingsNameContains;
                    }
                    else if(System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.RobustnessDataPath, string.Format("{0}.json",SettingsName)).Length > 260)
                    {
                        // Reached when the data folder combined with the name and ".json" exceeds
                        // 260 characters.
                        result = string.Format(Properties.Resources.ErrorRobustnessSettingsNameLength, SettingsName);
                    }
                }

                return result; 
            }
        }

        public string Error
        {
            get { return ""; }
        }

        /// <summary>
        /// Runs the indexer for each validated property, and any non-blank message counts as an
        /// error.
        /// </summary>
        bool GetHasErrors()
        {
            var attributesToValidate = new[]{
                Notify.GetPropertyName(() => SettingsName)
            };
            return attributesToValidate.Any(s => !string.IsNullOrWhiteSpace(this[s]));
        }

        /// <summary>
        /// Escape always closes with false, but Return closes with true only when GetHasErrors
        /// finds nothing.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                DialogResult = false;
            }
            if (e.Key == Key.Return && !GetHasErrors())
            {
                e.Handled = true;
                DialogResult = true;
            }
        }

        /// <summary>
        /// Applies the same Return rule while the name box has focus, and marks the key handled
        /// once it closes the dialog.
        /// </summary>
        private void TxtSettingsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !GetHasErrors())
            {
                e.Handled = true;
                DialogResult = true;
            }
        }
        #endregion Error Management
    }
}
