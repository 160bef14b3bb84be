// Stand-in for the platform core's managed structured-storage wrapper (NetStgManaged). The real storage is an OLE compound
// file; here a storage file is XML: nested <Context Name="..."> elements holding <Property Name="...">value</Property>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetStgInterfaces;

namespace NetStgManaged
{
    public class StrorageFactory
    {
        public IFileStorage CreateFileStorage()
        {
            return new FileStorage();
        }
    }

    internal class StorageContext : IContext
    {
        internal readonly List<string> Path;

        internal StorageContext(IEnumerable<string> path)
        {
            Path = new List<string>(path);
        }

        public void EnterContext(string name)
        {
            Path.Add(name);
        }

        public IContext Clone(string name)
        {
            var clone = new StorageContext(Path);
            clone.EnterContext(name);
            return clone;
        }
    }

    internal class FileStorage : IFileStorage, IStorage
    {
        private XElement m_root;

        public void OpenFile(string path)
        {
            using (var stream = File.OpenRead(path))
                m_root = XElement.Load(stream);
        }

        public void CloseFile()
        {
            m_root = null;
        }

        public IContext CreateContext()
        {
            if (m_root == null)
                throw new InvalidOperationException("No storage file is open");
            return new StorageContext(new string[0]);
        }

        public void LoadProperty(IContext context, string name, out object value)
        {
            value = null;
            XElement node = m_root;
            foreach (string part in ((StorageContext)context).Path)
            {
                node = node.Elements("Context").FirstOrDefault(e => (string)e.Attribute("Name") == part);
                if (node == null)
                    return;
            }
            XElement property = node.Elements("Property").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (property != null)
                value = property.Value;
        }
    }
}
