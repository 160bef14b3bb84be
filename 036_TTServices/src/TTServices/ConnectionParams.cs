/*
 * Data-contract carrier for an application key and a numeric connection type, serialized through
 * properties over private fields.
 */
using System;
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class ConnectionParams
    {
        /// <summary>
        /// Chains to the main constructor with an empty key and type 0.
        /// </summary>
        public ConnectionParams() : this("", 0)
        {
        }

        public ConnectionParams(string appKey, ushort type)
        {
            m_AppKey = appKey;
            m_Type =(ushort)type;
        }

        [DataMember]
        public string AppKey { get => m_AppKey; set => m_AppKey = value; }
        [DataMember]
        public ushort Type { get => m_Type; set => m_Type = value; }

        private string m_AppKey;
        private ushort m_Type;
    }
}
