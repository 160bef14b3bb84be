using System.Windows;
using System.Windows.Input;
using BrineLia.SyraRia;
using UserDataBackup.ViewModels;

namespace UserDataBackup.Views
{
    /// <summary>The interactive backup window: categories and folders to back up, the target folder, the backup scheduler.</summary>
    public partial class BackupMainWindow : PerMonitorDPIWindow
    {
        public BackupMainWindow()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Tasks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = DataContext as BackupMainWindowViewModel;
            if (model != null && Tasks.SelectedItem != null && model.SelectTaskCommand.CanExecute(null))
                model.SelectTaskCommand.Execute(new object[] { Tasks.SelectedItem, this });
        }
    }
}
