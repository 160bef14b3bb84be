/*
 * User control for choosing folder paths that are stored in string properties of its
 * PreferencesDirectoriesVM data context. The browse command receives a property name, reads that
 * property by reflection, shows a folder picker owned by the host window, and writes the chosen
 * path back only when the user confirms. The reset command calls ResetDefault on the view model.
 * Validation errors on dbPath keep IsValidate current, and a data context that is replaced gets
 * disposed.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineLia;
using torlelio.interop;
using VisualLibrary.Controls;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace BeldeRia.Preferences_Directories
{
  /// <summary>
  /// Interaction logic for PreferencesDirectoriesCtrl.xaml
  /// </summary>
  public partial class PreferencesDirectoriesCtrl : System.Windows.Controls.UserControl
  {
    #region | Constructor |

    /// <summary>
    /// The handle becomes the owner of the folder dialogs; the parameterless constructor leaves it
    /// as IntPtr.Zero.
    /// </summary>
    public PreferencesDirectoriesCtrl(IntPtr _parent)
      : this()
    {
      m_hostWnd = _parent;
    }

    public PreferencesDirectoriesCtrl()
    {
      InitializeComponent();
      DataContextChanged += _DataContextChanged;
      
      // The error state of dbPath is checked again each time an error is added or removed, so
      // IsValidate is true only while dbPath has no errors.
      Validation.AddErrorHandler(dbPath, delegate 
      {
        IsValidate = !Validation.GetHasError(dbPath);
      });
    }

    void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Only the outgoing view model is disposed, and only when it is a PreferencesDirectoriesVM.
      PreferencesDirectoriesVM oldPreferences = e.OldValue as PreferencesDirectoriesVM;
      if (oldPreferences != null)
      {
        oldPreferences.Dispose();
      }
    }

    #endregion
    #region | Public interface | 

    /// <summary>
    /// Defaults to true, so the control counts as valid until dbPath reports an error.
    /// </summary>
    public static readonly DependencyProperty IsValidateProperty = DependencyProperty.Register("IsValidate", typeof(bool), typeof(PreferencesDirectoriesCtrl), new UIPropertyMetadata(true));
    public bool IsValidate
    {
      get { return (bool)GetValue(IsValidateProperty); }
      set { SetValue(IsValidateProperty, value); }
    }

    #endregion

    #region | BrowseCommand |
    
    public ICommand SelectDirectoryPathCommand
    {
      get
      {
        // A new command is built on each get, and its parameter must be the name of a string
        // property of PreferencesDirectoriesVM.
        return new BaseCommand((propName) =>
          {
            PropertyInfo getDirectoryInfo = typeof (PreferencesDirectoriesVM).GetProperty((string) propName);
            PreferencesDirectoriesVM viewModel = (PreferencesDirectoriesVM) DataContext;
            string value = (string) getDirectoryInfo.GetValue(viewModel, null);
            bool result = false;
            // The common folder picker is used where the platform supports it; otherwise the
            // Windows Forms folder browser is used.
            if (CommonFileDialog.IsPlatformSupported)
            {
              var cofd = new CommonOpenFileDialog {IsFolderPicker = true};
              // With a blank current path, the dialog's starting folder is left at its own
              // default.
              if (!string.IsNullOrWhiteSpace(value))
              {
                cofd.InitialDirectory = value;
                cofd.DefaultDirectory = value;
              }
              if (cofd.ShowDialog(m_hostWnd) ==  CommonFileDialogResult.Ok)
              {
                value =  cofd.FileName;
                result = true;
              }
              else
              {
                // On cancel the local value is cleared, but result stays false, so the property
                // keeps its old path.
                value = string.Empty;
              }
            }
            else
            {
              var folderDialog = new FolderBrowserDialog();
              folderDialog.SelectedPath = value;
              if (folderDialog.ShowDialog(NativeWindow.FromHandle(m_hostWnd)) == System.Windows.Forms.DialogResult.OK)
              {
                value = folderDialog.SelectedPath;
                result = true;
              }
              else
              {
                value = string.Empty;          
              }							
            }

          if (result)
          {
            // For example, if the parameter names a property holding a path and the user picks
            // another folder, that new path is written through the property setter.
            getDirectoryInfo.SetValue(viewModel, value, null);
          }
          });
      }
    }

    public ICommand ResetDefaultCommand
    {
      get
      {
        // The command parameter is ignored here, and all resetting is left to the view model.
        return new BaseCommand((propName) =>
        {
          PreferencesDirectoriesVM viewModel = (PreferencesDirectoriesVM)DataContext;    
          viewModel.ResetDefault();                
        });
      }
    }

    #endregion

    #region | Fields and methods |
    
    IntPtr m_hostWnd;

    #endregion
  }
}
