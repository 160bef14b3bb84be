/*
 * Shared helpers: a remoting base class whose lease never expires, a timer disposal that waits for
 * pending callbacks, a COM release helper, and a two-way mapping between three-letter currency
 * codes and the interop currency enum. Instrument uses the currency mapping to infer a forex
 * symbol's currency from its name. Both mapping methods cover the same fourteen codes.
 */
using System.Threading;

namespace PaperTrading
{
    using System;
    using System.Runtime.InteropServices;

    public static class Utils
    {
        /// <summary>
        /// Exposed to COM. Overriding InitializeLifetimeService lets instances outlive the default
        /// remoting lease.
        /// </summary>
        [ComVisible(true)]
        public class MarshalByRefObjectInfiniteLifeTime : MarshalByRefObject
        {
            public override object InitializeLifetimeService()
            {
                var lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
                // A zero initial lease time makes the remoting lease never expire.
                lease.InitialLeaseTime = TimeSpan.Zero;
                return lease;
            }
        }

        public const char DELIMETER = '|';

        /// <summary>
        /// Disposes the timer and blocks until the framework signals that queued callbacks have
        /// finished, or until the timeout in milliseconds passes. A null timer is ignored.
        /// </summary>
        public static void Dispose(this Timer timer, int _timeout)
        {
            if (timer == null)
                return;

            var evt = new AutoResetEvent(false);
            timer.Dispose(evt);
            // The wait result is discarded, so a timeout returns the same way a completed wait
            // does.
            evt.WaitOne(_timeout, false);
        }

        public static void Dispose(this Timer timer)
        {
            // -1 is an infinite wait, so this overload blocks until the callbacks finish.
            timer.Dispose(-1);
        }

        /// <summary>
        /// Releases every runtime-callable-wrapper reference held on a COM object, then clears the
        /// caller's variable through the ref parameter. Null or non-COM values are only cleared.
        /// </summary>
        public static void FinalReleaseComRef<T>(ref T _ptr)
        {
            if (!object.ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_ptr);

            _ptr = default(T);
        }

        /// <summary>
        /// Static but not const, so other code can change it at run time.
        /// </summary>
        public static double DEFAULT_BALANCE_VALUE = 100000;

        public static ATPluginInterfaceInterop.MTPA_MCSymbolCurrency CurrencyCodeFromString(string code)
        {
            // Matching is exact and case-sensitive; lower-case or unknown codes give
            // MTPA_SymbolCodeNone.
            switch (code)
            {
                case "USD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolUSD;
                case "EUR":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolEUR;
                case "AUD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolAUD;
                case "GBP":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolGBP;
                case "NZD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolNZD;
                case "CAD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolCAD;
                case "CHF":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolCHF;
                case "HKD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolHKD;
                case "JPY":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolJPY;
                case "NOK":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolNOK;
                case "SEK":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolSEK;
                case "SGD":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolSGD;
                case "TRY":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolTRY;
                case "ZAR":
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolZAR;
                default:
                    return ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolCodeNone;
            }
        }

        public static string CurrencyCodeToString(ATPluginInterfaceInterop.MTPA_MCSymbolCurrency code)
        {
            switch (code)
            {
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolUSD:
                    return "USD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolEUR:
                    return "EUR";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolAUD:
                    return "AUD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolGBP:
                    return "GBP";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolNZD:
                    return "NZD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolCAD:
                    return "CAD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolCHF:
                    return "CHF";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolHKD:
                    return "HKD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolJPY:
                    return "JPY";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolNOK:
                    return "NOK";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolSEK:
                    return "SEK";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolSGD:
                    return "SGD";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolTRY:
                    return "TRY";
                case ATPluginInterfaceInterop.MTPA_MCSymbolCurrency.MTPA_SymbolZAR:
                    return "ZAR";
                // Any enum value outside the fourteen mapped codes, including MTPA_SymbolCodeNone,
                // gives "None". CurrencyCodeFromString maps "None" back to MTPA_SymbolCodeNone.
                default:
                    return "None";
            }
        }
    }
}
