using BrineLia.SyraRia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserDataBackup.ViewModels;

namespace UserDataBackup.Views
{
    /// <summary>
    /// Interaction logic for BackupSchedulerWindow.xaml
    /// <para>представляет окно настроек </para>
    /// <para> который содержит SchedulerControl и кнопки Save_Click,Cancel_Click</para>
    /// </summary>
    public partial class BackupSchedulerWindow : PerMonitorDPIWindow
    {
        /// <summary>
        /// представляет собой окно настроек
        /// </summary>
        public BackupSchedulerWindow()
        {
            InitializeComponent();


            ButtonsHidder.CreateHidder(this);
        }
        /// <summary>
        /// обрабатывает Key == Key.Escape для окна
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
        /// <summary>
        /// обрабатывает нажатие кнопки Save
        /// <para> закрывает окно с подтверждением настроек</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// обрабатывает нажатие кнопки Cancel
        /// <para> закрывает окно настроек без сохранения присланных настроек</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
