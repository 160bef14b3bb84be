/*
 * Holds a minimum and maximum communication delay and converts them to an XML string and back with
 * XmlSerializer. A null object or a null string passes through as null in either direction.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PaperTrading
{
    // contains override-able properties
    [Serializable]
    public class ExecutionSettings
    {
        public int MinCommunicationDelay {get;set;}
        public int MaxCommunicationDelay {get;set;}        
    }

    public class ExecutionSettingsSerializer
    {
        public static string Serialize(ExecutionSettings Data)
        {
            if (Data == null)
                return null;

            // FromTypes returns one serializer per type given, so element 0 is the one for
            // ExecutionSettings.
            var serializer = (XmlSerializer)XmlSerializer.FromTypes(new[] { typeof(ExecutionSettings) })[0];
            using (var writer = new StringWriter())
            { 
                serializer.Serialize(writer, Data);
                return writer.ToString();
            }
        }

        public static ExecutionSettings Deserialize(string Data)
        {            
            if (Data == null)
                return null;

            var serializer = (XmlSerializer)XmlSerializer.FromTypes(new[] { typeof(ExecutionSettings) })[0];
            using (var reader = new StringReader(Data))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                return (ExecutionSettings)serializer.Deserialize(xmlReader);
            }
        }
    }
}
