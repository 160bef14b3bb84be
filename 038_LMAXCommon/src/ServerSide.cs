using System.Runtime;
using System.Xml.Serialization;

namespace LMAX.Common

{
    /// <summary>
    /// It is stupid and simple to search is it server side or not
    /// </summary>
    public static class ServerSide 
    {
        public static bool Value = false;
    }
}
