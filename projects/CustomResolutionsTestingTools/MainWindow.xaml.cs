using System.Windows;

namespace CustomResolutionsTestingTools
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
