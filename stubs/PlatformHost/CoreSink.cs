// Stand-in for the platform core's side of its type libraries: the sink/host objects the core hands to a plug-in, and
// calls into a plug-in through its interfaces. A plug-in imports a type library under its own namespace (five imports
// of the data-feed library, two of the trading one), so the core's objects here are written once over the member names:
// a CoreSink is a transparent proxy that passes for every interface of the given names from whichever import, and
// ComCall calls a plug-in's interface member by interface and member name, as the core calls it by IID and slot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

namespace PlatformHost
{
    /// <summary>A core object handed to a plug-in: prints every call it receives and answers it.</summary>
    public abstract class CoreSink : RealProxy, IRemotingTypeInfo
    {
        readonly HashSet<string> m_interfaces;

        /// <summary>Where the received calls are printed.</summary>
        public TextWriter Out = Console.Out;

        protected CoreSink(params string[] interfaces) : base(typeof(MarshalByRefObject))
        {
            m_interfaces = new HashSet<string>(interfaces);
        }

        /// <summary>The object given to the plug-in.</summary>
        public object Object { get { return GetTransparentProxy(); } }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface && m_interfaces.Contains(fromType.Name);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            try
            {
                object result = OnCall(method, args);
                if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                    result = Activator.CreateInstance(method.ReturnType);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        /// <summary>Handles one call of a plug-in; args may be changed for out/ref parameters.</summary>
        protected abstract object OnCall(MethodInfo method, object[] args);

        protected void Print(string text)
        {
            lock (Out)
                Out.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
        }

        /// <summary>"Interface.Method(name=value, ...)" for a call nothing more specific is known of.</summary>
        protected static string FormatCall(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return method.DeclaringType.Name + "." + method.Name + "(" +
                string.Join(", ", parameters.Select((p, i) => p.Name + "=" + Format(args[i]))) + ")";
        }

        /// <summary>A value as the core would show it.</summary>
        public static string Format(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is double) return ((double)value).ToString("G10", CultureInfo.InvariantCulture);
            if (value is float) return ((float)value).ToString("G7", CultureInfo.InvariantCulture);
            if (value is byte[]) return "byte[" + ((byte[])value).Length + "]";
            Type type = value.GetType();
            if (type.IsEnum)
            {
                // Of several spellings of one member, the type library's own (declared first).
                FieldInfo member = type.GetFields(BindingFlags.Public | BindingFlags.Static).OrderBy(f => f.MetadataToken).FirstOrDefault(f => f.GetValue(null).Equals(value));
                return member != null ? member.Name : value.ToString();
            }
            if (type.IsPrimitive || value is decimal) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var array = value as Array;
            if (array != null)
            {
                if (array.Rank == 2)
                    return "[" + string.Join(", ", Enumerable.Range(0, array.GetLength(1)).Select(i => Format(array.GetValue(0, i)) + ":" + Format(array.GetValue(1, i)))) + "]";
                return "[" + string.Join(", ", array.Cast<object>().Select(Format)) + "]";
            }
            if (type.IsValueType)
                return "{" + string.Join(" ", type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Select(f => new { f.Name, Value = f.GetValue(value) })
                    .Where(f => f.Value is Enum || f.Value != null && !(f.Value.GetType().IsValueType && f.Value.Equals(Activator.CreateInstance(f.Value.GetType()))))
                    .Select(f => f.Name + "=" + Format(f.Value))) + "}";
            return value.ToString();
        }
    }

    /// <summary>Calls a plug-in's members by interface and member name, from whichever import of a type library it uses.</summary>
    public static class ComCall
    {
        public static Type Interface(object target, string name)
        {
            return target.GetType().GetInterfaces().FirstOrDefault(i => i.Name == name);
        }

        public static bool Implements(object target, string name)
        {
            return Interface(target, name) != null;
        }

        static MethodInfo Method(object target, string iface, string name, int argCount)
        {
            Type type = Interface(target, iface);
            if (type == null)
                throw new InvalidOperationException(target.GetType().FullName + " does not implement " + iface);
            MethodInfo method = new[] { type }.Concat(type.GetInterfaces())
                .SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount));
            if (method == null) // a class its host calls directly (.NET wrapper, not COM) has the rest as public methods
                method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount));
            if (method == null)
                throw new MissingMethodException(iface, name);
            return method;
        }

        /// <summary>Calls iface.name(args); out/ref values come back in args.</summary>
        public static object Call(object target, string iface, string name, params object[] args)
        {
            MethodInfo method = Method(target, iface, name, args.Length);
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static object Get(object target, string iface, string property)
        {
            return Call(target, iface, "get_" + property);
        }

        /// <summary>The type of parameter index of iface.name (the plug-in's import of a structure or enum).</summary>
        public static Type ParameterType(object target, string iface, string name, int index)
        {
            Type type = Method(target, iface, name, -1).GetParameters()[index].ParameterType;
            return type.IsByRef ? type.GetElementType() : type;
        }

        /// <summary>A structure of the given type with the named fields set (enum fields from their member names).</summary>
        public static object NewStruct(Type type, params object[] namesAndValues)
        {
            object value = Activator.CreateInstance(type);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                FieldInfo field = type.GetField((string)namesAndValues[i]);
                if (field == null) // this import of the structure has no such field
                    continue;
                object v = namesAndValues[i + 1];
                if (field.FieldType.IsEnum && v is string)
                    v = Enum.Parse(field.FieldType, (string)v, true);
                else if (field.FieldType.IsEnum)
                    v = Enum.ToObject(field.FieldType, v);
                field.SetValue(value, v);
            }
            return value;
        }

        /// <summary>Prints label, calls and prints the result or the plug-in's exception; the core goes on either way.</summary>
        public static object Try(string label, Func<object> call)
        {
            Console.WriteLine(label);
            try
            {
                object result = call();
                if (result != null)
                    Console.WriteLine("  = " + CoreSink.Format(result));
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("  failed: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>"label = value" of a call that only answers, or "label failed: ...".</summary>
        public static object Show(string label, Func<object> call)
        {
            try
            {
                object result = call();
                Console.WriteLine(label + " = " + CoreSink.Format(result));
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(label + " failed: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }
    }
}
