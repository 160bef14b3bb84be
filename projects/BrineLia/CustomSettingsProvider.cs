using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrineLia
{
    /// <summary>Keeps a program's user settings in one XML file of its own (&lt;settings&gt;&lt;setting name=""&gt;value&lt;/setting&gt;...).</summary>
    public class CustomSettingsProvider : SettingsProvider
    {
        private readonly string m_fileName;

        public CustomSettingsProvider(string name, string fileName)
        {
            m_fileName = fileName;
            Initialize(name, new NameValueCollection());
        }

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (string.IsNullOrEmpty(name))
                name = GetType().Name;
            base.Initialize(name, config);
        }

        private XElement Load()
        {
            try
            {
                if (File.Exists(m_fileName))
                    return XElement.Load(m_fileName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Settings {0}: {1}", m_fileName, ex.Message);
            }
            return new XElement("settings");
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XElement root = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property) { IsDirty = false };
                XElement stored = root.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                if (stored != null)
                    value.SerializedValue = stored.Value;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            XElement root = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                root.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
                root.Add(new XElement("setting", new XAttribute("name", value.Name), value.SerializedValue as string ?? ""));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_fileName));
            root.Save(m_fileName);
        }
    }
}
