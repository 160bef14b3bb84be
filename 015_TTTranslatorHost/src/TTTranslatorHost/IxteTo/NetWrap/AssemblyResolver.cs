/*
 * Its static constructor registers an AssemblyResolve handler once per process, to supply
 * assemblies the runtime cannot find. The handler first looks for a manifest resource of this
 * assembly whose name ends in the requested simple name plus ".dll", and loads it from bytes. If
 * that fails, it loads one of three named assemblies from a folder derived from this assembly's
 * own location. Callers only need to call Resolve to make the constructor run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxteTo.Resolvers
{
    public static class AssemblyResolver
    {
        static AssemblyResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var a = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                try
                {
                    var finalname = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
                    if (a.Any(n => n.EndsWith(finalname)))
                    {
                        using (
                            var ss =
                                Assembly.GetExecutingAssembly()
                                    .GetManifestResourceStream(a.FirstOrDefault(n => n.EndsWith(finalname))))
                        {
                            var ar = new byte[ss.Length];
                            ss.Read(ar, 0, ar.Length);
                            return Assembly.Load(ar);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Each is a plain substring test on the full display name, and they are
                    // checked in this order when the file is chosen.
                    bool toBugSlayer = args.Name.IndexOf(bugSlayerResolveName) >= 0;
                    bool toProductPI = args.Name.IndexOf(productPIResolveName) >= 0;
                    bool toATPluginInterface = args.Name.IndexOf(atpluginIfaceName) >= 0;
                    if (toBugSlayer || toProductPI || toATPluginInterface)
                    {
                        string loc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // Cuts the directory at its last "TT", so "C:\App\TTHost" gives "C:\App\".
                        // Without any "TT" this throws ArgumentOutOfRangeException, which the
                        // ArgumentException catch reports.
                        loc = loc.Substring(0, loc.LastIndexOf("TT"));
                        string path = Environment.GetEnvironmentVariable("PATH");
                        // Adding the folder to PATH lets Windows find native DLLs that sit beside
                        // these assemblies.
                        Environment.SetEnvironmentVariable("PATH", path + ";" + loc);

                        return Assembly.LoadFrom(loc + (toBugSlayer ? bugSlayerResolveModule : toProductPI ? productPIResolveModule : atpluginIfaceModule));
                    }
                }
                catch (ArgumentException)
                {
                    Trace.Assert(false,
                        $"ArgumentException. args.Name = {args.Name}, reqAssembly = {args.RequestingAssembly}");
                }
                catch (Exception ex)
                {
                    Trace.Assert(false, ex.Message);
                }
                // Null tells the runtime that this handler could not supply the assembly.
                return null;
            };
        }

        public static void Resolve()
        {
            // do nothing; this is a trigger method
        }

        private static string bugSlayerResolveName = "BugSlayerNETClient";
        private static string bugSlayerResolveModule = "BugSlayerNETClient4.dll";

        private static string productPIResolveName = "ProductPathInfo";
        private static string productPIResolveModule = "ProductPathInfo.dll";

        private static string atpluginIfaceName = "ATPluginInterfaceInterop";
        private static string atpluginIfaceModule = "ATPluginInterfaceInterop.dll";
    }
}
