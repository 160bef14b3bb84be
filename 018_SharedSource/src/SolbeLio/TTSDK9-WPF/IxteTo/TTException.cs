/*
 * Defines the exception types: TTException derives from ApplicationException, and connection and
 * subscription errors derive from it. Each constructor passes its message and inner exception
 * straight to the base, and the protected constructors rebuild an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace IxteTo
{
    /// <summary>
    /// Base class for all IxteTo exceptions.
    /// </summary>
    [Serializable]
    public class TTException : ApplicationException
    {
        public TTException()
            : base()
        {
        }

        public TTException(string message)
            : base(message)
        {
        }

        public TTException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used during deserialization to restore the message and inner exception; it is protected,
        /// so only the runtime and subclasses call it.
        /// </summary>
        protected TTException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Exception thrown when any connection problem occures.
    /// </summary>
    public class TTConnectionException : TTException
    {
        /// <summary>
        /// There is no parameterless constructor, so every connection error must carry a message.
        /// </summary>
        public TTConnectionException(string message)
            : base(message)
        {
        }

        public TTConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected TTConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Exception thrown when any subscription problem occures.
    /// </summary>
    public class TTSubscribeException : TTException
    {
        /// <summary>
        /// Like the connection exception, it needs a message and can wrap the underlying failure.
        /// </summary>
        public TTSubscribeException(string message)
            : base(message)
        {
        }

        public TTSubscribeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected TTSubscribeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
