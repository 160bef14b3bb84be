using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CustomResolutionsManager.Model
{
    /// <summary>
    /// A client channel whose calls go one at a time. Mono's duplex client channel hands replies to the calls in the order
    /// the calls were sent, through a queue it does not synchronize: calls made at once from two threads (the manager's
    /// keep-alive and a command) lose their replies.
    /// </summary>
    class SerializedChannel<T> : RealProxy where T : class
    {
        private readonly T m_channel;

        private SerializedChannel(T channel)
            : base(typeof(T))
        {
            m_channel = channel;
        }

        public static T Wrap(T channel)
        {
            return (T)new SerializedChannel<T>(channel).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                object result;
                lock (this)
                {
                    result = call.MethodBase.Invoke(m_channel, call.Args);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
        }
    }
}
