/*
 * A user control with a button that opens an installation guide web page in a new process. Any
 * exception from starting the process is written to the trace log instead of being passed on.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;

namespace IxteTo.WpfHelpers
{
    /// <summary>
    /// Interaction logic for InvalidOSWnd.xaml
    /// </summary>
    public partial class InvalidOSWnd : UserControl
    {
        public InvalidOSWnd()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process p = new Process();
                // The web address is handed to Process as the file to start, so whether it opens
                // depends on how the process start resolves a URL.
                p.StartInfo = new ProcessStartInfo("https://library.tradingtechnologies.com/tt-net-sdk/articles/gs-installation.html");
                p.Start();
            }
            catch (Exception ex)
            {
                // The exception is caught here so a failed launch never leaves the click handler.
                // Only its message is recorded.
                Trace.TraceError(string.Format("Error start process argument \"{0}\"", ex.Message));
            }
        }
    }
}
