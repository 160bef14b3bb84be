using System.Collections.Generic;
using CustomResolutionsTypes;

namespace CustomResolutionsTestingTools.Model
{
    /// <summary>
    /// The plug-in's settings by field index, as the platform stores them.
    /// </summary>
    public class Params : IParams
    {
        private readonly List<object> m_values = new List<object>();

        public int Count { get { return m_values.Count; } }

        public object GetValue(int field)
        {
            return field >= 0 && field < m_values.Count ? m_values[field] : null;
        }

        public void SetValue(int field, object value)
        {
            while (m_values.Count <= field)
                m_values.Add(null);
            m_values[field] = value;
        }
    }
}
