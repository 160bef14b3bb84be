using System.Windows.Controls;

namespace BeldeRia.TPO.CAS.ViewElements
{
    /// <summary>
    /// Interaction logic for CASControl.xaml
    /// </summary>
    public partial class CASControl : UserControl
    {
        public CASControl()
        {
            InitializeComponent();
        }
    }
}
