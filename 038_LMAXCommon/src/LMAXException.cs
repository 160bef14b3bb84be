/*
 * Serializable application exception for LMAX code; the parameterless constructor passes an empty
 * message, and the protected constructor restores instances during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace LMAX.Common
{
    [Serializable]
    public class LMAXException : ApplicationException
    {
        public LMAXException()
            : base(string.Empty)
        {
        }

        public LMAXException(string _what)
            : base(_what)
        {
        }

        protected LMAXException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

}
