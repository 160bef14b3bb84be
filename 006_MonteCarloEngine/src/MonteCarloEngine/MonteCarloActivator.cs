/*
 * Opens the Monte Carlo analysis window for one set of trade results, or makes a hidden window and
 * calls into an assembly loaded at run time so that WPF is set up ahead of use. Both entry points
 * attach a new MonteCarloViewModel, enable modeless keyboard interop and keep the window in m_wnd,
 * which Close then uses.
 */
using System;

using System.Reflection; // Загрузка во время выполнения
using System.Windows;
using System.Windows.Forms;
using Timer = System.Threading.Timer;
using FormsClipboard = System.Windows.Forms.Clipboard;


namespace MonteCarloEngine
{
    /// <summary>
    /// Класс MonteCarloActivator - инициализация
    /// </summary>
    public class MonteCarloActivator
    {
        /// <summary>
        /// Holds only the most recently created window: each StartWnd or FakeWnd call replaces it,
        /// so Close acts on that one window alone.
        /// </summary>
        MonteCarloAnalysisWnd m_wnd;
        public MonteCarloActivator()
        {
        }
        /// <summary>
        /// The window is titled and shown first; only after that is an EquityCurve built from the
        /// trades and initial capital and assigned to the view model's BaseEquityCurve.
        /// </summary>
        public void StartWnd(double[] _trades, double initialCapital, string analysisSource, string currencySign)
        {
            m_wnd = new MonteCarloAnalysisWnd(false);
            MonteCarloViewModel ssvm = new MonteCarloViewModel();
            ssvm.CurrencySign = currencySign;
            m_wnd.DataContext = ssvm;
            m_wnd.Title += " - " + analysisSource; // Редактируем название перед показом
            // Lets a WPF window shown modelessly from a Windows Forms message loop receive
            // keyboard input.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(m_wnd);
            m_wnd.Show();
            ssvm.BaseEquityCurve = new EquityCurve(_trades, initialCapital);
        }
        public void Close()
        {
            if (m_wnd != null)
                m_wnd.Close();
        }
        /// <summary>
        /// Инициирует надруливание wpf. Создаёт невидимое окно для инициализации потоков и т.п
        /// </summary>
        public void FakeWnd()
        {
            m_wnd = new MonteCarloAnalysisWnd(isFake: true);
            var ssvm = new MonteCarloViewModel();
            m_wnd.DataContext = ssvm;
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(m_wnd);
            // Zero size, a far offscreen position, no activation and no taskbar entry mean Show
            // produces nothing the user can see or focus.
            fake_wnd_styles(m_wnd);
            m_wnd.Show();
            FakeWPFIntegration();
        }
        private void fake_wnd_styles(Window wnd)
        {
            wnd.Visibility = Visibility.Hidden;

            wnd.WindowStartupLocation = WindowStartupLocation.Manual;
            wnd.WindowStyle = WindowStyle.None;
            wnd.Width = wnd.Height = 0;
            wnd.Left = wnd.Top = 100000;
            wnd.ShowActivated = false;
            wnd.ShowInTaskbar = false;
        }
        public void FakeWPFIntegration()
        {
            try
            {
                FormFake form = new FormFake();
                form.Show();
                Assembly wpfManApi = Assembly.LoadFrom("BeldeRia.dll");
                Type wpfTPType = wpfManApi.GetType("BeldeRia.COMTPOAdvancedDlg");
                object wpfTP = Activator.CreateInstance(wpfTPType);
                // The form handle is passed as a 32-bit int along with four integers; any
                // exception from loading the assembly, finding the type or invoking the method is
                // caught and ignored.
                wpfTPType.InvokeMember("GetWPFControlHwnd", BindingFlags.InvokeMethod, null, wpfTP, new Object[] { form.Handle.ToInt32(), 0, 0, 100, 100 });
                form.Refresh();
                form.Close();
            }
            catch(Exception)
            {
            }
        }
    }//MonteCarloActivator
}
