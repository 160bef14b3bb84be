using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace ORWizard.Tests
{
    // An object of the core's optimizer. The wizard declares the core's interfaces as its own (NoPIA) copies, which another
    // assembly cannot name, so the test answers them through a proxy of the wizard's own interface types. A member without
    // an answer of its own reads or writes the object's state: get_X/GetX read State[X], set_X/SetX write it.
    class CoreObject : RealProxy, IRemotingTypeInfo
    {
        public readonly Dictionary<string, object> State;
        readonly Dictionary<string, Func<object[], object>> m_members;
        readonly Type[] m_types;

        /// <summary>
        /// The proxy's own type is the first interface, and the others answer only through
        /// CanCastTo. At least one interface name is required, or types[0] throws.
        /// </summary>
        CoreObject(Type[] types, Dictionary<string, object> state, Dictionary<string, Func<object[], object>> members) : base(types[0])
        {
            m_types = types;
            State = state;
            m_members = members;
        }

        public static object Create(Dictionary<string, object> state, Dictionary<string, Func<object[], object>> members, params string[] interfaces)
        {
            // GetType with throwOnError set fails here on a misspelled interface name, not later
            // at the first call.
            var types = interfaces.Select(n => typeof(ORWizard.Model.OptimizeMethod).Assembly.GetType(n, true)).ToArray();
            return new CoreObject(types, state, members).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        /// <summary>
        /// A cast succeeds for any listed interface or a type it derives from. Every other cast
        /// fails.
        /// </summary>
        public bool CanCastTo(Type type, object o)
        {
            return m_types.Any(type.IsAssignableFrom);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = call.Args;
            string name = call.MethodName;
            Func<object[], object> member;
            object ret = null;
            // An explicit answer takes precedence over the get/set convention. A Get read throws
            // when State has no such key. Any other unanswered method counts as a setter and must
            // have at least one argument.
            if (m_members.TryGetValue(name, out member))
                ret = member(args);
            else if (name.StartsWith("get_") || name.StartsWith("Get"))
                ret = State[name.Substring(name.StartsWith("get_") ? 4 : 3)];
            else
                State[name.Substring(name.StartsWith("set_") ? 4 : 3)] = args[0];
            // enum answers are given as numbers: hand them over as the wizard's enum types
            var method = (MethodInfo)call.MethodBase;
            // A member or state entry may hold a plain number for an enum return, so 0 is turned
            // into the wizard enum's 0 value before it is returned.
            if (ret != null && method.ReturnType.IsEnum)
                ret = Enum.ToObject(method.ReturnType, ret);
            // Enum ref arguments that members fill with numbers, such as a[0] = 1, are converted
            // the same way.
            var ps = method.GetParameters();
            for (int i = 0; i < args.Length; i++)
                if (args[i] != null && ps[i].ParameterType.IsByRef && ps[i].ParameterType.GetElementType().IsEnum)
                    args[i] = Enum.ToObject(ps[i].ParameterType.GetElementType(), args[i]);
            // Args go back as out arguments so values written by members into ref parameters reach
            // the caller.
            return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
