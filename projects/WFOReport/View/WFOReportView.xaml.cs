using System.Windows;
using BrineLia.SyraRia;

namespace WFOReport.View
{
    /// <summary>
    /// Window of the walk-forward report; its data context is the WFOReportVM
    /// </summary>
    public partial class WFOReportView : Window
    {
        public WFOReportView()
        {
            InitializeComponent();
            ButtonsHidder.CreateHidder(this);
        }
    }
}
