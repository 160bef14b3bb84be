/*
 * Registers a handler, once per AppDomain, that supplies assemblies the runtime cannot find on its
 * own. It first looks for a manifest resource in the executing assembly whose name ends with the
 * requested simple name plus ".dll", and loads the assembly from those bytes. If that fails and
 * the name contains one of three configured names, it loads the matching module from a directory
 * derived from this assembly's location. Calling the empty Resolve method runs the static
 * constructor, so callers use it to install the handler before the assemblies are needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxteTo.Resolvers
{
    public static class AssemblyResolver
    {
        private static string bugSlayerResolveName;
        private static string bugSlayerResolveModule;
        private static string productPIResolveName;
        private static string productPIResolveModule;
        private static string atpluginIfaceName;
        private static string atpluginIfaceModule;
        static AssemblyResolver()
        {
            bugSlayerResolveName = "BugSlayerNETClient";
            bugSlayerResolveModule = "BugSlayerNETClient4.dll";
            productPIResolveName = "ProductPathInfo";
            productPIResolveModule = "ProductPathInfo.dll";
            atpluginIfaceName = "ATPluginInterfaceInterop";
            atpluginIfaceModule = "ATPluginInterfaceInterop.dll";

            // The static constructor runs only once, so this handler is attached a single time
            // however often Resolve is called.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((sender, args) =>
            {
                var resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                try
                {
                    var finalname = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
                    if (resourceNames.Any(n => n.EndsWith(finalname)))
                    {
                        // Matching is by suffix, and the first resource name that ends with
                        // finalname is the one opened.
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNames.FirstOrDefault(n => n.EndsWith(finalname))))
                        {
                            var converted = new byte[stream.Length];
                            // The buffer is sized to the full stream length and filled by a single
                            // Read call before the bytes are loaded.
                            stream.Read(converted, 0, converted.Length);
                            return Assembly.Load(converted);
                        }
                    }
                }
                catch (Exception) { }
                try
                {
                    // These are substring tests on the full display name, so version and culture
                    // text does not affect the match.
                    var bugSlayer = args.Name.IndexOf(bugSlayerResolveName) >= 0;
                    var productPI = args.Name.IndexOf(productPIResolveName) >= 0;
                    var iface = args.Name.IndexOf(atpluginIfaceName) >= 0;
                    if (bugSlayer || productPI || iface)
                    {
                        //search directory of this process
                        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        //trim off the "\TT ATAssistantAPI Samples"
                        path = path.Substring(0, path.LastIndexOf("TT"));
                        // The directory is appended to PATH every time this branch runs. For
                        // example, "C:\Apps\TT Samples" is cut to "C:\Apps\", so the module name
                        // is joined directly after the slash.
                        string data = Environment.GetEnvironmentVariable("PATH");
                        //add the desired path to the PATH.
                        Environment.SetEnvironmentVariable("PATH", data + ";" + path);
                        //try to load the assembly again using the full path
                        return Assembly.LoadFrom(path + (bugSlayer ? bugSlayerResolveModule : productPI ? productPIResolveModule : atpluginIfaceModule));
                    }
                }
                catch (ArgumentException)
                {
                    // ArgumentOutOfRangeException derives from ArgumentException, so a location
                    // with no "TT" in it lands here; after the assert, null is returned.
                    System.Diagnostics.Trace.Assert(false,
                        string.Format("ArgumentException. args.Name = {0}, reqAssembly = {1}", args.Name, args.RequestingAssembly));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.Assert(false, e.Message);
                }
                // Returning null tells the runtime that this handler could not supply the
                // assembly.
                return null;
            });
        }

        /// <summary>
        /// The body is empty on purpose: touching the class is enough to run the static
        /// constructor.
        /// </summary>
        public static void Resolve() { }
    }
}
