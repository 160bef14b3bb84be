using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace WFOReport.Tests
{
    // The core's result objects. The report declares their interfaces as its own (NoPIA) copies, which another assembly
    // cannot name, so the test answers them through a proxy of the report's own interface types: member name -> answer.
    class CoreObject : RealProxy
    {
        readonly Dictionary<string, Func<object[], object>> m_members;

        CoreObject(Type type, Dictionary<string, Func<object[], object>> members) : base(type)
        {
            m_members = members;
        }

        public static object Create(string interfaceName, Dictionary<string, Func<object[], object>> members)
        {
            // Passing true to GetType makes a misspelled interface name fail here, at creation,
            // rather than on the first call through the proxy.
            Type type = typeof(WFOReport.ViewModel.WFOReportVM).Assembly.GetType(interfaceName, true);
            return new CoreObject(type, members).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = call.Args;
            // Property reads arrive as "get_" method names. A member missing from the dictionary
            // throws KeyNotFoundException, which fails the calling test.
            object ret = m_members[call.MethodName](args);
            // The args array goes back as the out arguments, so values a lambda writes into it
            // reach the caller.
            return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
