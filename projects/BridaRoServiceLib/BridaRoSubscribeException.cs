using System;
using System.Runtime.Serialization;

namespace BridaRoServiceLib
{
    /// <summary>A real-time subscription the wrapper could not make.</summary>
    [Serializable]
    public class BridaRoSubscribeException : ApplicationException
    {
        public BridaRoSubscribeException() { }
        public BridaRoSubscribeException(string message) : base(message) { }
        public BridaRoSubscribeException(string message, Exception inner) : base(message, inner) { }
        protected BridaRoSubscribeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
