/*
 * Keeps a per-data-stream list of plugin draw objects and leaves chart access, property display
 * and selection to subclasses. Adding stores the object under its symbol's data stream, then calls
 * the added hook; removing calls the removed hook only when the object was found.
 */
using PowerLanguage;

namespace ChartingPlugin
{
    /// <summary>
    /// Реализует <see cref="IChartPluginHost"/>.
    /// </summary>
    public abstract class ChartPluginHostBase : IChartPluginHost
    {
        public abstract IChartCustomDrawRegistrator GetRegistrator(Symbol instr);

        public abstract void ShowPropertiesFor(Symbol instr);

        public abstract IDrawObject Selected { get; }

        protected abstract void on_drawing_added(Symbol instr, IDrawObject _obj);

        protected abstract void on_drawing_removed(Symbol instr, IDrawObject _obj);

        void IChartPluginHost.AddDrawObject(Symbol instr, IDrawObject _obj)
        {
            System.Collections.Generic.List<IDrawObject> list;
            // The list for a data stream is created on its first add, so later adds for that
            // stream reuse it.
            if (!m_drawings.TryGetValue(instr.DataStream, out list))
            {
                list = new System.Collections.Generic.List<IDrawObject>();
                m_drawings[instr.DataStream] = list;
            }

            list.Add(_obj);

            on_drawing_added(instr, _obj);
        }

        void IChartPluginHost.RemoveDrawObject(Symbol instr, IDrawObject _obj)
        {
            // Indexing throws KeyNotFoundException if nothing was ever added for this data stream.
            if (m_drawings[instr.DataStream].Remove(_obj))
            {
                on_drawing_removed(instr, _obj);
            }
        }

        /// <summary>
        /// Lists stay in the map even when emptied by removals.
        /// </summary>
        protected readonly System.Collections.Generic.Dictionary<int /* DataStream */,
            System.Collections.Generic.List<IDrawObject>> m_drawings
            = new System.Collections.Generic.Dictionary<
                int,
                System.Collections.Generic.List<IDrawObject>>();
    }
}
