using System.Collections.Generic;
using System.Text;

namespace Fenvivia
{
    /// <summary>A broker message of tag=value pairs separated by SOH (\x01), in the order the tags were first set.</summary>
    public class MessageBuilder
    {
        public const char Separator = '\x01';
        readonly List<string> order_ = new List<string>();
        readonly Dictionary<string, string> values_ = new Dictionary<string, string>();

        public MessageBuilder() { }

        public MessageBuilder(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            foreach (string part in msg.Split(Separator))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) this[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
        }

        /// <summary>The value of a tag, null when absent.</summary>
        public string this[string tag]
        {
            get { string v; return values_.TryGetValue(tag, out v) ? v : null; }
            set
            {
                if (!values_.ContainsKey(tag)) order_.Add(tag);
                values_[tag] = value;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (string tag in order_)
            {
                if (sb.Length > 0) sb.Append(Separator);
                sb.Append(tag).Append('=').Append(values_[tag]);
            }
            return sb.ToString();
        }
    }

    /// <summary>Builds the persistent string of an object: fields separated by '\x02'.</summary>
    public class PersistentBuilder
    {
        public const char Separator = '\x02';
        readonly StringBuilder sb_ = new StringBuilder();
        public void Append(object value)
        {
            if (sb_.Length > 0) sb_.Append(Separator);
            sb_.Append(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
        public override string ToString() { return sb_.ToString(); }
    }

    /// <summary>Reads the fields of a persistent string back in order.</summary>
    public class PersistentSplitter
    {
        readonly string[] parts_;
        int pos_;
        public PersistentSplitter(string s) { parts_ = (s ?? "").Split(PersistentBuilder.Separator); }
        public string FetchStr() { return pos_ < parts_.Length ? parts_[pos_++] : string.Empty; }
        public int FetchInt() { int v; int.TryParse(FetchStr(), out v); return v; }
        public double FetchDouble()
        {
            double v; double.TryParse(FetchStr(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v); return v;
        }
        public bool IsEnd { get { return pos_ >= parts_.Length; } }
    }
}
