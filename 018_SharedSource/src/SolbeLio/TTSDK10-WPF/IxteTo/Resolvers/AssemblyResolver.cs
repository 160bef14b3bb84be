/*
 * Installs, once per AppDomain, a handler that supplies assemblies the runtime cannot find on its
 * own. It works in two stages. First it looks for a manifest resource of the executing assembly
 * whose name ends with the requested simple name plus ".dll", and loads that resource from bytes.
 * Otherwise three known names are loaded from a directory derived from this assembly's location,
 * and that directory is also appended to PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace IxteTo.Resolvers
{
    public static class AssemblyResolver
    {
        static String bugSlayerResolveName = "BugSlayerNETClient";
        static String bugSlayerResolveModule = "BugSlayerNETClient4.dll";
        static String productPIResolveName = "ProductPathInfo";
        static String productPIResolveModule = "ProductPathInfo.dll";

        static String  atpluginIfaceName = "ATPluginInterfaceInterop";
        static String  atpluginIfaceModule = "ATPluginInterfaceInterop.dll";

        static AssemblyResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve +=
                (sender, args) =>
                {
                    var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                    try
                    {
                        var finalname = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";

                        if (resources.Any(n => n.EndsWith(finalname)))
                        {
                            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                                resources.FirstOrDefault(n => n.EndsWith(finalname))))
                            {
                                var block = new Byte[stream.Length];

                                stream.Read(block, 0, block.Length);

                                return Assembly.Load(block);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                         Boolean isBugSlayer = args.Name.IndexOf(bugSlayerResolveName) >= 0;
                         Boolean isProductPI = args.Name.IndexOf(productPIResolveName) >= 0;
                         Boolean isATPluginIface = args.Name.IndexOf(atpluginIfaceName) >= 0;

                        if (isBugSlayer || isProductPI || isATPluginIface)
                        {
                            // Try load bugslayer and productPI from TT dir.
                            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            // Cuts at the last "TT", so "C:\App\TT\bin" becomes "C:\App\"; without
                            // "TT" this throws ArgumentOutOfRangeException, caught by the
                            // ArgumentException handler.
                            dir = dir.Substring(0, dir.LastIndexOf("TT"));

                            var pathEnv = Environment.GetEnvironmentVariable("PATH");

                            // Changes only this process's PATH, and each resolution appends the
                            // directory again.
                            Environment.SetEnvironmentVariable("PATH", pathEnv + ";" + dir);

                            return Assembly.LoadFrom(dir + ( isBugSlayer ? bugSlayerResolveModule : (isATPluginIface ? atpluginIfaceModule : productPIResolveModule)));
                        }
                    }
                    catch (ArgumentException)
                    {
                         Trace.Assert(false, String.Format("ArgumentException. args.Name = {0}, reqAssembly = {1}",
                             args.Name, args.RequestingAssembly));
                    }
                    catch (Exception ex2)
                    {
                         Trace.Assert(false, ex2.Message);
                    }

                    // Null tells the runtime this handler could not supply the assembly.
                    return null;
                };
        }

        /// <summary>
        /// Calling this runs the static constructor, which subscribes the handler; call it before
        /// code needs the embedded or external assemblies.
        /// </summary>
        public static void Resolve()
        {
            // Empty function which is just for triggering domain's static constructor
        }
    }
}
