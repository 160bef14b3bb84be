/*
 * Converts arrays of account records (name, currency, balance) to and from XML text. Both
 * directions build a serializer for AccountInfo[] and pass null through unchanged, so a null stays
 * null after a round trip.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace PaperTrading {
    [Serializable]
    public class AccountInfo {
        public string Name { get; set; }
        public string Currency { get; set; }
        public double Balance { get; set; }
    }

    public class AccountsInfoSerializer {
        public static string Serialize(AccountInfo[] Data) {
            if (Data == null)
                return null;
            // FromTypes returns one serializer per type passed, so index 0 is the one for
            // AccountInfo[].
            var serializer = XmlSerializer.FromTypes(new Type[] { typeof(AccountInfo[]) })[0];
            using (var sw = new StringWriter()) {
                serializer.Serialize(sw, Data);
                return sw.ToString();
            }
        }

        public static AccountInfo[] Deserialize(string Data) {
            if (Data == null)
                return null;
            var serializer = XmlSerializer.FromTypes(new Type[] { typeof(AccountInfo[]) })[0];
            using (var sr = new StringReader(Data))
                return serializer.Deserialize(sr) as AccountInfo[];
        }
    }
}
