/*
 * Loads the engine assembly by reflection from this assembly's own directory and calls its static
 * Factory.Create overloads. Each overload is picked by the parameter types it takes, and each
 * returns a broker or a data source.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
namespace PaperTrading.Plugin
{
    internal class EngineWrapper
    {
        private static MethodInfo getFactoryMethod(Type[] signature)
        {
            var process_file = Process.GetCurrentProcess();
            var process_dir  = Path.GetDirectoryName( typeof(EngineWrapper).Assembly.Location);
            var engine_asm   = Assembly.LoadFrom(Path.Combine(process_dir, "PaperTradingEngine.dll"));
            // If the type or the matching Create overload is missing, a null comes back here, and
            // the later Invoke then throws.
            var factory      = engine_asm.GetType("PaperTrading.Engine.Factory");
            var method       = factory.GetMethod("Create", signature);
            return method;
        }

        public static IBroker CreateBroker(IDataFeedProvider Provider)
        {
            var method = getFactoryMethod(new Type[] {typeof (IDataFeedProvider)});
            return (IBroker) method.Invoke( null, new object[]{Provider});
        }

        public static IDataSource CreateDataSource()
        {
            // An empty type array selects the parameterless Create overload.
            var method = getFactoryMethod(new Type[]{});
            return (IDataSource) method.Invoke(null, new object[]{});
        }
    }
}
