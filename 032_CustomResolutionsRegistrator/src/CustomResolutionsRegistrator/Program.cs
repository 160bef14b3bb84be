/*
 * Command-line entry point that either registers a file under an optional name or unregisters an
 * entry by guid, each time loading all Manager state first and saving it afterwards.
 */
using System;
using CustomResolutionsManager;

namespace CustomResolutionsRegistrator {
    class Program {

        [STAThread]
        static void Main(string[] args) {
            // Fewer than two arguments only prints usage; a missing third argument leaves the name
            // empty.
            if (args.Length >= 2) {
                try {
                    string _type = args[0];
                    string str = args[1];
                    string str2 = "";
                    if (args.Length >= 3) {
                        str2 = args[2];
                    }

                    // Any first argument other than /r or /u does nothing.
                    if (_type == "/r") {
                        Register(str, str2);
                    } else if (_type == "/u") {
                        Unregister(str);
                    }

                } catch (Exception ex) {
                    Console.Out.WriteLine("Error: {0}", ex.ToString());
                }
            } else {
                Console.Out.WriteLine("Usage: /r <FilePath>[ <Name>]");
                Console.Out.WriteLine("Usage: /u <guid>");
            }
        }

        static void Register(string FileName, string Name) {
            Manager mgr = new Manager();
            mgr.LoadAll();
            // Name goes by ref, so Manager may change it.
            var resultCode = mgr.Register(FileName, ref Name);

            Console.Out.WriteLine("Register module {0}, result = {1}", FileName, resultCode);

            // Saving only on Reg_OK leaves stored state untouched after a failed registration.
            if (resultCode == RegistrationResult.Reg_OK) {
                mgr.SaveAll();
            }
        }

        static void Unregister(string _guid) {
            Manager mgr = new Manager();
            mgr.LoadAll();
            mgr.Unregister(_guid);
            Console.Out.WriteLine("Unregister {0}", _guid);
            // Unlike Register, this saves without checking any result.
            mgr.SaveAll();
        }
    }
}
