/*
 * Loads an assembly from a file path and first hooks the current domain's resolve event, so that
 * satellite resource assemblies for that file are found in a culture-named subfolder beside it.
 * Each call adds another handler.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;

namespace BrineLia
{
    public static class AssemblyHelper
    {
        public static Assembly Load(string filePath)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                if (args.Name.Contains(System.IO.Path.GetFileNameWithoutExtension(filePath)) && args.Name.ToLowerInvariant().Contains("culture="))
                {
                    int indexC = args.Name.ToLowerInvariant().IndexOf("culture=");
                    // Skips the 8 characters of "culture=". For "...Culture=de,
                    // PublicKeyToken=..." the loop collects "de" and stops before the comma.
                    indexC += 8;
                    StringBuilder sbC = new StringBuilder();
                    while (indexC + 1 < args.Name.Length)
                    {
                        sbC.Append(args.Name[indexC++]);
                        if (args.Name[indexC] == ',')
                            break;
                    }

                    string cultureLang = sbC.ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(cultureLang))
                    {
                        // "Foo.dll" becomes "Foo.resources.dll", which is looked up in, for
                        // example, dir/de.
                        string resFileName = System.IO.Path.GetFileName(filePath).Replace(".dll", ".resources.dll");
                        string pathToResFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath), cultureLang, resFileName);
                        if (System.IO.File.Exists(pathToResFile))
                            return Assembly.LoadFile(pathToResFile);
                    }
                }
                // Returning null leaves the request to other handlers or to default probing.
                return null;
            };

            if (System.IO.File.Exists(filePath))
                return Assembly.LoadFile(filePath);

            // A missing file returns null, but the handler stays registered.
            return null;
        }
    }
}
