/*
 * Provides abstract bases for chart drawing containers for text, trend lines, arrows and
 * rectangles. DrawingsContainer keeps a per-id cache of drawing objects. A caller-supplied factory
 * builds each object on first request, and the container disposes them all together when it is
 * disposed. DrawingsList adds lazy enumeration driven by two abstract cursor methods, GetFirst and
 * GetNext, which concrete subclasses implement for a given drawing source. Each typed creator maps
 * its container interface's Create onto its own abstract Create overloads, and maps its
 * Get...Objects method onto that enumeration.
 */
using System;
using System.Collections.Generic;

namespace PowerLanguage
{
    #region DrawingsContainer<T>

    /// <summary>
    /// T must be both a drawing object and disposable, because disposing the container disposes
    /// every cached value.
    /// </summary>
    public abstract class DrawingsContainer<T> : IDisposable where T : IDrawObject, IDisposable
    {
        /// <summary>
        /// Factory handed to get_from_cache; it is called only for an id that has no cached entry
        /// yet.
        /// </summary>
        public interface IDrawingCreator
        {
            T Create(int id);
        }

        /// <summary>
        /// Maps a drawing id to the object built for it; the container owns these entries and
        /// disposes them in Dispose.
        /// </summary>
        readonly Dictionary<int, T> m_cache = new Dictionary<int, T>();

        protected void clear_cache()
        {
            m_cache.Clear();
        }

        /// <summary>
        /// Returns the cached object for id, or creates one with factory and stores it, so a second
        /// call with id 5 returns the same instance without calling the factory again.
        /// </summary>
        protected T get_from_cache(int id, IDrawingCreator factory)
        {
            T obj;
            if (m_cache.TryGetValue(id, out obj)) return obj;
            obj = factory.Create(id);
            m_cache.Add(id, obj);
            return obj;
        }

        /// <summary>
        /// Disposes each cached object and then empties the cache, so a later get_from_cache builds
        /// new objects instead of returning disposed ones.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var val in m_cache.Values)
                val.Dispose();
            m_cache.Clear();
        }
    }

    #endregion

    #region DrawingsList<T, TIface>

    public abstract class DrawingsList<T, TIface> : DrawingsContainer<T>, ISimpleDrwCollection<T> 
        where T:TIface, IDisposable
        where TIface : IDrawObject
    {
        /// <summary>
        /// Adapts the GetFirst/GetNext cursor pair to IEnumerable; the walk is lazy and restarts
        /// from GetFirst on every GetEnumerator call.
        /// </summary>
        private sealed class EnumeratorImpl : IEnumerable<TIface>
        {
            private readonly ISimpleDrwCollection<T> m_enumer;
            private readonly EDrawingSource m_cat;

            public EnumeratorImpl(ISimpleDrwCollection<T> enumer, EDrawingSource drwCat)
            {
                m_enumer = enumer;
                m_cat = drwCat;
            }

            public IEnumerator<TIface> GetEnumerator()
            {
                T cur;

                if (m_enumer.GetFirst(m_cat, out cur))
                {
                    yield return cur;
                    // cur is passed as prev before the out argument overwrites it, so each step
                    // asks for the item after the one just yielded; the loop ends when GetNext
                    // returns false.
                    while (m_enumer.GetNext(m_cat, cur, out cur))
                        yield return cur;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Cursor contract used by EnumeratorImpl: GetFirst gives the first drawing of the source
        /// and GetNext the one after prev, each returning false when there is none.
        /// </summary>
        public abstract bool GetFirst(EDrawingSource drawingSource, out T drw);
        public abstract bool GetNext(EDrawingSource drawingSource, T prev, out T drw);

        /// <summary>
        /// Wraps this list for the given drawing source; nothing is fetched until the result is
        /// enumerated.
        /// </summary>
        protected IEnumerable<TIface> GetDrwCollection(EDrawingSource drawingSource)
        {
            return new EnumeratorImpl(this, drawingSource);
        }
    }

    #endregion

    #region TextCreator<T>
    public abstract class TextCreator<T> : DrawingsList<T, ITextObject>, ITextContainer
        where T : ITextObject, IDisposable
    {

        public abstract ITextObject Create(ChartPoint point, string text, int dataStream);
        public abstract ITextObject Create(ChartPoint point, string text, bool onSameSubchart);

        /// <summary>
        /// The two-argument interface form forwards with onSameSubchart set to false.
        /// </summary>
        ITextObject ITextContainer.Create(ChartPoint point, string text)
        {
            return Create(point, text, false);
        }

        public abstract ITextObject Active { get; }

        IEnumerable<ITextObject> ITextContainer.GetTextObjects(EDrawingSource drawingSource)
        {
            return GetDrwCollection(drawingSource);
        }
    }
    #endregion
    
    #region TrendLineCreator<T>
    public abstract class TrendLineCreator<T> : DrawingsList<T, ITrendLineObject>, ITrendLineContainer
        where T : ITrendLineObject, IDisposable
    {
        public abstract ITrendLineObject Create(ChartPoint start, ChartPoint end, int dataStream);
        public abstract ITrendLineObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);

        /// <summary>
        /// As with text, the interface form forwards with onSameSubchart false.
        /// </summary>
        ITrendLineObject ITrendLineContainer.Create(ChartPoint start, ChartPoint end)
        {
            return Create(start, end, false);
        }

        public abstract ITrendLineObject Active { get; }

        IEnumerable<ITrendLineObject> ITrendLineContainer.GetTrendLineObjects(EDrawingSource drawingSource)
        {
            return GetDrwCollection(drawingSource);
        }
    }
    #endregion

    #region ArrowCreator<T>
    public abstract class ArrowCreator<T> : DrawingsList<T, IArrowObject>, IArrowContainer
        where T : IArrowObject, IDisposable
    {
        public abstract IArrowObject Create(ChartPoint point, bool direction, int dataStream);
        public abstract IArrowObject Create(ChartPoint point, bool direction, bool onSameSubchart);

        /// <summary>
        /// The interface form forwards with onSameSubchart false.
        /// </summary>
        IArrowObject IArrowContainer.Create(ChartPoint point, bool direction)
        {
            return Create(point, direction, false);
        }

        public abstract IArrowObject Active { get; }

        IEnumerable<IArrowObject> IArrowContainer.GetArrowObjects(EDrawingSource drawingSource)
        {
            return GetDrwCollection(drawingSource);
        }

    }
    #endregion

    #region RectangleCreator<T>
    public abstract class RectangleCreator<T> : DrawingsList<T, IRectangleObject>, IRectangleContainer
        where T : IRectangleObject, IDisposable
    {
        public abstract IRectangleObject Create(ChartPoint start, ChartPoint end, int dataStream);
        public abstract IRectangleObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);

        /// <summary>
        /// The interface form forwards with onSameSubchart false.
        /// </summary>
        IRectangleObject IRectangleContainer.Create(ChartPoint start, ChartPoint end)
        {
            return Create(start, end, false);
        }

        public abstract IRectangleObject Active { get; }

        IEnumerable<IRectangleObject> IRectangleContainer.GetRectangleObjects(EDrawingSource drawingSource)
        {
            return GetDrwCollection(drawingSource);
        }
    }

    #endregion
}
