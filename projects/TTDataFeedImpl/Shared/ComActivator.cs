// IxteTo.ComActivator: creates a COM class from its CLSID type as Activator.CreateInstance does; where the runtime has
// no COM registration (Mono), it creates the .NET class registered under that CLSID from the assemblies loaded or lying
// beside this one (the platform's install folder), as an in-process CoCreateInstance of a .NET COM server would, and
// answers "class not registered" as CoCreateInstance does where there is none (Mono's own COM activation of a class
// that is not registered ends the process).
// The object is handed out as COM would: cast to an interface, it answers for the interface of the same IID that the
// class implements, whichever assembly declares it (each client compiles its own copy of the interface, e.g. ITTProxy).
// Compiled by TTDataFeedImpl, TTATPlugin, PoloniexDataFeed and BridaRoDataFeed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace IxteTo
{
    internal static class ComActivator
    {
        /// <summary>The class found for each CLSID asked for, null where there is none: the search is made once a CLSID.</summary>
        static readonly Dictionary<Guid, Type> s_classes = new Dictionary<Guid, Type>();

        public static object CreateInstance(Type comType)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return Activator.CreateInstance(comType);

            Guid clsid = comType.GUID;
            Type type;
            lock (s_classes)
                if (!s_classes.TryGetValue(clsid, out type))
                    s_classes.Add(clsid, type = FindClass(clsid));
            if (type == null)
                throw new COMException("Class not registered: " + clsid, unchecked((int)0x80040154));
            return new ComObject(Activator.CreateInstance(type)).GetTransparentProxy();
        }

        /// <summary>The .NET class registered under a CLSID, from the assemblies loaded or lying beside this one; null if none.</summary>
        static Type FindClass(Guid clsid)
        {
            Func<Assembly, Type> find = assembly =>
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { return null; }
                return types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == clsid);
            };
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(find).FirstOrDefault(t => t != null);
            if (type == null)
            {
                string folder = Path.GetDirectoryName(typeof(ComActivator).Assembly.Location);
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    try { type = find(Assembly.LoadFrom(file)); }
                    catch (Exception) { }
                    if (type != null)
                        break;
                }
            }
            return type;
        }

        /// <summary>QueryInterface by IID over a .NET object: calls go to the member of the same name of its interface with that IID.</summary>
        class ComObject : RealProxy, IRemotingTypeInfo
        {
            readonly object m_target;

            public ComObject(object target) : base(typeof(MarshalByRefObject)) { m_target = target; }

            public string TypeName { get; set; }

            Type Implementation(Type iface)
            {
                return m_target.GetType().GetInterfaces().FirstOrDefault(i => i == iface || i.GUID == iface.GUID);
            }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(m_target) || fromType.IsInterface && Implementation(fromType) != null;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                try
                {
                    Type iface = method.DeclaringType.IsInterface ? Implementation(method.DeclaringType) : null;
                    MethodInfo target = iface != null ? iface.GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray()) ?? iface.GetMethod(method.Name) : method;
                    object[] args = call.Args;
                    object result = target.Invoke(m_target, args);
                    if (result != null && method.ReturnType != typeof(void) && !method.ReturnType.IsInstanceOfType(result))
                        result = Convert.ChangeType(result, method.ReturnType);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }
    }
}
