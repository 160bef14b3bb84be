/*
 * Chooses a COM factory for a plugin file by probing whether it is a .NET assembly, then builds a
 * managed or native factory bound to the plugin interface GUID, or returns null on any failure.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace CustomResolutionsManager
{
    public class Registrator
    {
        private static bool IsManaged(string FilePath)
        {
            try
            {
                // Reads only the assembly metadata; if this succeeds, the file is treated as
                // managed.
                AssemblyName.GetAssemblyName(FilePath);
                return true;
            }
            catch (FileNotFoundException e)
            {
                Trace.TraceInformation("{0}", e.ToString());
                // A missing file is rethrown, so Register logs it and returns null instead of
                // trying the native factory.
                throw;
            }
            catch (BadImageFormatException)
            {
                Trace.TraceInformation("The file is not an assembly.");
            }
            catch (FileLoadException)
            {
                Trace.TraceInformation("The assembly has already been loaded.");
            }

            // A file that is not an assembly lands here and is handled as native.
            return false;
        }

        public static ICOMFactory Register(string FilePath)
        {
            try
            {
                Trace.TraceInformation(string.Format("Register {0}", FilePath));

                if (IsManaged(FilePath))
                {
                    return new NetCOMFactory(FilePath, typeof(CustomResolutionsTypes.ICustomResolutionPlugin).GUID);
                }
                else
                {
                    return new NativeCOMFactory(FilePath, typeof(CustomResolutionsTypes.ICustomResolutionPlugin).GUID);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            // Callers must check for null.
            return null;
        }
    }
}
