using System.Windows;

namespace ASCIIExportSchedulerDialogs.Windows
{
    /// <summary>The ASCII export scheduler window (DataContext: SchedulerModelView).</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
