using System.Windows;
using BrineLia.SyraRia;

namespace ORWizard.Robustness.View
{
    /// <summary>
    /// Robustness criteria constructor dialog; its data context is the RobustnessManager
    /// </summary>
    public partial class RobustnessView : Window
    {
        public RobustnessView()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);
        }
    }
}
