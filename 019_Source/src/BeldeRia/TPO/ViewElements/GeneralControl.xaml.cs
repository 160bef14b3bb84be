using System.Windows.Controls;

namespace BeldeRia.TPO.ViewElements
{
    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        public GeneralControl()
        {
            InitializeComponent();
        }
    }
}
