using System;

namespace PaperTrading.Plugin
{
    /// <summary>The trader's additional parameters the core keeps per trader: the account its orders go to.</summary>
    [Serializable]
    public sealed class AdditionalParams
    {
        public string DefaultAccount { get; set; }

        public static AdditionalParams FromString(string Source)
        {
            return new AdditionalParams { DefaultAccount = Source };
        }

        public string AsString()
        {
            return DefaultAccount ?? "";
        }

        public override string ToString()
        {
            return AsString();
        }
    }
}
