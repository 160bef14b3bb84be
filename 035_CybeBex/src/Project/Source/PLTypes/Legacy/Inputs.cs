/*
 * Exposes an object's attribute-marked properties as editable string inputs, and provides the
 * drawing context, drawer registry, list wrappers, chart structs and per-bar variable holders that
 * go with them. InputsScaner reflects over a type's public properties and builds one
 * InputProxyImpl per property carrying InputAttribute. Each proxy reads the property lazily,
 * parses user text through ToType into a cached value, and writes that value back through the
 * property setter on Apply. Conversions go through the s_supported_types table first, then enum
 * parsing, then the type's static Parse method. VariableObject and VariableSeries keep per-bar
 * values that the owning study rolls forward on CloseBar and restores on Recovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PowerLanguage
{
    public class InputsScaner
    {
        /// <summary>
        /// Builds proxies with no target instance. Name, Type, ValuesList and Verify never touch
        /// the instance, but reading or applying a value invokes the property accessors against a
        /// null target.
        /// </summary>
        static public InputProxy[] Scan(Type type)
        {
            return Scan(type, null);
        }
        public static InputProxy[] Scan(object instance)
        {
            // Uses the runtime type, so attributed public properties declared on derived classes
            // are included.
            return Scan(instance.GetType(), instance);
        }
        static private InputProxy[] Scan(Type type, object instance)
        {
            // GetProperties with no binding flags returns only public properties, inherited ones
            // included. The proxy constructor then accepts non-public get or set accessors on
            // those properties.
            PropertyInfo[] properties = type.GetProperties();
            // Only the first InputAttribute on a property is used. ToArray runs the query eagerly,
            // so a WrongInputFormatException from any one property aborts the whole scan.
            return
            (
                from info in properties
                let attribs = info.GetCustomAttributes(typeof(InputAttribute), false)
                where 0 < attribs.Length
                let first = attribs[0]
                select new InputProxyImpl(info, instance, (InputAttribute)first)
            ).Cast<InputProxy>().ToArray();
        }
        //==============================================
        /// <summary>
        /// Реализация интерфейса для каждого входного параметра
        /// </summary>
        sealed class InputProxyImpl : InputProxy, IDisposable
        {
            /// <summary>
            /// Null means the property has not been read yet; inited_value fills it on first use.
            /// </summary>
            private object m_value = null;
            private readonly Type m_type;
            private readonly MethodInfo m_setter;
            private readonly MethodInfo m_getter;
            private object m_instance;
            /// <summary>
            /// Taken from the attribute and returned as ValuesList for every type except enums.
            /// </summary>
            private readonly string[] m_list;

            public InputProxyImpl(PropertyInfo info, object instance, InputAttribute _attr)
            {
                Name = info.Name;
                m_type = info.PropertyType;
                m_list = _attr.m_enumeration;

                // Accepted types are primitives (int, bool and so on), enums, and the dictionary
                // keys. For example, a decimal property is neither primitive nor a key, so it
                // throws here.
                if (!m_type.IsPrimitive && !m_type.IsEnum && !s_supported_types.ContainsKey(m_type))
                    throw new WrongInputFormatException(Name);

                // Passing true also finds non-public accessors. Both accessors are required
                // because the proxy reads the value and later writes it back.
                m_setter = info.GetSetMethod(true);
                m_getter = info.GetGetMethod(true);

                if (null == m_setter || null == m_getter) //use NonPublic for uncnown reason
                    throw new WrongInputFormatException(Name);

                m_instance = instance;
            }

            /// <summary>
            /// Only drops the target reference; the cached m_value is kept.
            /// </summary>
            public void Dispose()
            {
                m_instance = null;
            }

            public string Name
            {
                get;
                private set;
            }

            // string value
            public string Value
            {
                get
                {
                    // Reading forces a property read first, so text is available before any set.
                    // The empty string comes back only when the property itself returns null.
                    return (null != inited_value) ? ToString : String.Empty;
                }
                set
                {
                    // If parsing throws, m_value keeps its previous content, because the
                    // assignment happens only after ToType returns.
                    m_value = ToType(Type, value);
                }
            }

            //object value or default
            private object inited_value
            {
                get
                {
                    // Caches the getter's result. A null result is not cached, so the getter runs
                    // again on the next access.
                    return m_value ?? (m_value = m_getter.Invoke(m_instance, null));
                }
            }

            public Type Type
            {
                get
                {
                    return m_type;
                }
            }

            /// <summary>
            /// Runs the same parse as the Value setter and discards the result. It throws the same
            /// exceptions but leaves the stored value unchanged.
            /// </summary>
            public void Verify(string val)
            {
                ToType(Type, val);
            }

            public void Apply()
            {
                // Writes the parsed value if one was set. Otherwise it writes the value just read
                // from the property, so applying an untouched proxy writes the property's own
                // value back.
                m_setter.Invoke(m_instance, new object[] { inited_value });
            }

            public string[] ValuesList
            {
                get
                {
                    // Enum inputs list their member names, which Enum.Parse in ToType then accepts
                    // case-insensitively.
                    if (Type.IsEnum)
                        return Enum.GetNames(Type);
                    else
                        return m_list;
                }
            }

            public bool SupportCustomEdit
            {
                get
                {
                    // Only the color and font entries override SupportCustomEdit to true.
                    return s_supported_types.ContainsKey(Type) && s_supported_types[Type].SupportCustomEdit;
                }
            }

            public string CustomEdit(IntPtr hwnd)
            {
                // Opens the type's dialog seeded with the cached value. m_value itself is not
                // changed; the returned string takes effect only when passed to the Value setter.
                return s_supported_types[Type].DoCustomEdit(hwnd, m_value);
            }

            /// <summary>
            /// Formats through the dictionary converter when the type has one: invariant '.' for
            /// double, invariant strings for color and font. Otherwise it uses the value's own
            /// ToString, such as an enum member name or an int in the current culture.
            /// </summary>
            private string ToString
            {
                get
                {
                    if (s_supported_types.ContainsKey(Type))
                        return s_supported_types[Type].Object2String(m_value);

                    return m_value.ToString();
                }
            }

            /// <summary>
            /// Специализированный метод для определенный типов T
            /// <param name="type">запрашиваемый тип</param>
            /// <param name="val">строковое представление значения входного параметра</param>
            /// </summary>
            private static object ToType (Type type, string val)
            {
                // Lookup order is the dictionary, then enums, then reflection. The double entry
                // tries invariant parsing first ("1.5"), then falls back to the current culture
                // ("1,5" in a comma-decimal locale).
                if (s_supported_types.ContainsKey(type))
                    return s_supported_types[type].String2Object(val);

                if (type.IsEnum)
                {
                    // Case-insensitive, so "buy" matches a member named Buy. Numeric text naming a
                    // member's value is also accepted.
                    return Enum.Parse(type, val, true);
                }

                // Calls the type's public static Parse(string), for example int.Parse("12") or
                // bool.Parse("True"). Exceptions thrown by Parse arrive wrapped in
                // TargetInvocationException.
                return type.InvokeMember
                    (
                        "Parse",
                        BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public,
                        null,
                        null,
                        new object[] { val }
                    );
            }

            //=======================================================================
            //внутренний тип известного типа системы
            private class KnownType
            {
                /// <summary>
                /// A KnownType is a pair of string converters, one for each direction; the
                /// subclasses add dialog editing.
                /// </summary>
                public delegate object FromString(string s);
                public delegate string ToString(object o);

                private readonly ToString m_to;
                private readonly FromString m_from;

                public KnownType(FromString mFrom, ToString mTo)
                {
                    m_to = mTo;
                    m_from = mFrom;

                    // The string and DateTime entries pass no formatter, so they use this default.
                    // DateTime text therefore follows the current culture's default format.
                    if (null == m_to)
                        // 'm_to' поумолчанию - o.ToString()
                        m_to = (o) => { return o.ToString(); };
                }

                public KnownType(FromString mFrom)
                    :
                    this(mFrom, null)
                { }

                /// <summary>Поддерживается ли расширенное редактирование значения типа</summary>
                public virtual bool SupportCustomEdit { get { return false; } }
                /// <summary>Конвертация из типа в строку</summary>
                public virtual string Object2String(object o)
                {
                    return m_to(o);
                }
                /// <summary>Конвертация из строки в тип</summary>
                public virtual object String2Object(string str)
                {
                    return m_from(str);
                }
                /// <summary>Расширенный режим редактирования значения типа</summary>
                /// <returns>Строковое представление отредактированного значения</returns>
                public virtual string DoCustomEdit(IntPtr hwnd, object mValue)
                {
                    return Object2String(mValue);
                }
            }
            //================================================
            /// <summary>
            /// Список поддерживаемых типов вх. параметров
            ///  System.Drawing.Color
            ///  double
            ///  string
            ///  System.DateTime
            ///  System.Drawing.Font
            /// </summary>
            private static readonly Dictionary<Type, KnownType> s_supported_types = new Dictionary<Type,KnownType>()
            {
                {
                    typeof(string), 
                    new KnownType ( (val) => { return val; } )
                },
                {   //значения дат - специальный формат
                    typeof(DateTime), 
                    new DateTimeType()
                },
                {   //реализация цвета
                    typeof(System.Drawing.Color), 
                    new ColorType()
                },
                {   //double, должен обязательно иметь точку в качестве разделителя
                    typeof(double),
                    new KnownType 
                    ( 
                        (s) => { try { return double.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo); } catch (FormatException) { } catch (OverflowException) { } return double.Parse(s); },
                        (o) => { return ((double)o).ToString(System.Globalization.NumberFormatInfo.InvariantInfo); } 
                    )
                },
                {   //editable font
                    typeof(System.Drawing.Font),
                    new FontType()
                }
            };
            // ----тип системы цвет----
            sealed private class ColorType : KnownType
            {
                /// <summary>
                /// Looked up from TypeDescriptor on every access rather than stored.
                /// </summary>
                private static System.ComponentModel.TypeConverter ColorConverter
                {
                    get
                    {
                        return System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color));
                    }
                }
                /// <summary>
                /// Uses invariant strings so text stays the same across cultures; named colors
                /// round-trip as their names.
                /// </summary>
                public ColorType() : base( (s) => { return ColorConverter.ConvertFromInvariantString(s); }, (o) => { return ColorConverter.ConvertToInvariantString(o); }) { }
                public override bool SupportCustomEdit
                {
                    get { return true; }
                }
                public override string DoCustomEdit(IntPtr hwnd, object mValue)
                {
                    // FullOpen shows the custom-color section at once; the dialog starts on the
                    // current color.
                    System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog() { FullOpen = true, AnyColor = true, Color = (System.Drawing.Color)mValue };

                    // NativeWindow.FromHandle wraps the caller's window handle as the dialog
                    // owner. On cancel, the base call returns the current value's text, so the
                    // caller gets the unchanged string.
                    if (System.Windows.Forms.DialogResult.OK == cd.ShowDialog(System.Windows.Forms.NativeWindow.FromHandle(hwnd)))
                    {
                        return Object2String(cd.Color);
                    }
                    return base.DoCustomEdit(hwnd, mValue);
                }
            }
            // ----тип системы шрифт----
            sealed private class FontType : KnownType
            {
                /// <summary>
                /// Despite its name, this returns the converter for System.Drawing.Font.
                /// </summary>
                private static System.ComponentModel.TypeConverter ColorConverter
                {
                    get
                    {
                        return System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Font));
                    }
                }
                /// <summary>
                /// Converts with the font converter using invariant text, typically family name and
                /// size.
                /// </summary>
                public FontType() : base((s) => { return ColorConverter.ConvertFromInvariantString(s); }, (o) => { return ColorConverter.ConvertToInvariantString(o); }) { }
                public override bool SupportCustomEdit
                {
                    get { return true; }
                }
                public override string DoCustomEdit(IntPtr hwnd, object mValue)
                {
                    // The dialog starts on the current font, and the chosen font is turned back
                    // into invariant text.
                    System.Windows.Forms.FontDialog cd = new System.Windows.Forms.FontDialog() { Font = (System.Drawing.Font)mValue };

                    if (System.Windows.Forms.DialogResult.OK == cd.ShowDialog(System.Windows.Forms.NativeWindow.FromHandle(hwnd)))
                    {
                        return Object2String(cd.Font);
                    }
                    return base.DoCustomEdit(hwnd, mValue);
                }
            }
            // ----тип системы дата/время----
            sealed private class DateTimeType : KnownType
            {
                /// <summary>
                /// Tried only after culture-based parsing fails, in the order listed.
                /// </summary>
                private static readonly string[] s_dtformats = new string[] { "yyyyMMdd", "HH:mm:ss", "HHmmss", "HHmm", "yyyyMMdd HH:mm:ss", "yyyy.MM.dd HH:mm:ss" };

                public DateTimeType() : base( (val)=>
                        {
                            DateTime res;
                            // Culture parsing runs first. Compact forms such as an 8-digit
                            // yyyyMMdd value or a four-digit time like 0930 fail TryParse and
                            // reach ParseExact; 0930 matches HHmm. Time-only formats take the
                            // current date, and if nothing matches, ParseExact throws
                            // FormatException.
                            if (!DateTime.TryParse(val, out res))
                                return (DateTime.ParseExact(val, s_dtformats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces));
                            return res;
                        })
                { }
            }
        }
        //==============================
    }

    public static class _IDrawSymbolBarsExtensions
    {
        public static Bar Last(this IDrawSymbolBars _this)
        {
            // Reads the element at Count - 1, so the collection needs at least one bar.
            return _this[_this.Count - 1];
        }

        public static Bar First(this IDrawSymbolBars _this)
        {
            return _this[0];
        }

    }

    /// <summary>
    /// Wraps a native device context and font handle into GDI+ objects for one draw pass; Free
    /// disposes both.
    /// </summary>
    public sealed class DrawContext
    {
        public readonly System.Drawing.Graphics graphics;
        public readonly System.Drawing.RectangleF FullRect;
        public readonly System.Drawing.RectangleF DrawRect;
        public System.Drawing.RectangleF DirtyRect;
        public bool ReDraw;
        public readonly bool FinalDraw;
        public readonly IDrawDataEnviroment Environment;
        public readonly System.Drawing.Color BackGround;
        public readonly System.Drawing.Font StatusLineFont;

        public DrawContext(IntPtr graphics, System.Drawing.RectangleF fullRect, System.Drawing.RectangleF drawRect, IDrawDataEnviroment evnironment, bool finalDraw, System.Drawing.Color backGround, IntPtr sl_font)
        {
            // Font.FromHfont and Graphics.FromHdc build managed objects over the handles passed
            // in. Free disposes these objects.
            StatusLineFont = System.Drawing.Font.FromHfont(sl_font);
            this.graphics = System.Drawing.Graphics.FromHdc(graphics);
            FullRect = fullRect;
            DrawRect = drawRect;
            Environment = evnironment;
            FinalDraw = finalDraw;
            BackGround = backGround;
            // The dirty area starts as the whole draw rectangle. DirtyRect and ReDraw are the only
            // writable fields, so drawers receiving the context can narrow the area or request a
            // redraw.
            DirtyRect = drawRect;
            ReDraw = false;
        }

        /// <summary>
        /// Disposes graphics, then the font; nothing prevents a second call.
        /// </summary>
        public void Free()
        {
            graphics.Dispose();
            StatusLineFont.Dispose();
        }
    }

    /// <summary>
    /// Keeps the registered drawers and calls activate or deactivate when the list goes from empty
    /// to non-empty or back. This happens only after OnInitialize has run.
    /// </summary>
    public abstract class ChartCustomDrawRegistrator : IChartCustomDrawRegistrator
    {
        private readonly System.Collections.Generic.List<IChartCustomDrawer> m_items = new System.Collections.Generic.List<IChartCustomDrawer>();
        /// <summary>
        /// Until this is set, Register and Unregister change the list without calling activate or
        /// deactivate.
        /// </summary>
        private volatile bool m_initialized = false;

        protected abstract void activate();

        protected abstract void deactivate();

        public abstract void ReDraw();

        public abstract IDrawDataEnviroment Environment { get; }

        protected void OnInitialize() { OnInitializeEx(false); }
        /// <summary>
        /// Takes this lock, then m_items, the same order as Register and Unregister, so the two
        /// locks are never taken in opposite orders. Example: two drawers registered before
        /// initialization lead to deactivate() then activate(), or only deactivate() when forced.
        /// With no drawers, neither is called.
        /// </summary>
        protected void OnInitializeEx(bool _force_deactivate_only)
        {
            lock (this)
            {
                m_initialized = true;

                bool need_deactivate;

                lock (m_items)
                    need_deactivate = 0 < m_items.Count;

                if (need_deactivate)
                {
                    deactivate();

                    if (!_force_deactivate_only)
                        activate();
                }
            }
        }

        protected void OnDraw(DrawContext context, EDrawPhases _phase)
        {
            //нужно возвращать копию
            IChartCustomDrawer[] variable;
            // Draw runs on a snapshot outside the lock. A drawer may register or unregister during
            // Draw without breaking the enumeration, and other threads are not blocked while
            // drawing.
            lock (m_items)
                variable = m_items.ToArray();

            foreach (IChartCustomDrawer drawer in variable)
                drawer.Draw(context, _phase);
        }

        #region IChartCustomDrawRegistrator Members

        /// <summary>
        /// activate runs before the add and only on the 0-to-1 transition. A drawer registered
        /// twice is stored twice and drawn twice per phase.
        /// </summary>
        void IChartCustomDrawRegistrator.Register(IChartCustomDrawer drawer)
        {
            lock (this)
            {
                bool need_activate;
                
                lock (m_items)
                    need_activate = (0 == m_items.Count) && m_initialized;

                if (need_activate)
                    activate();

                lock (m_items)
                    m_items.Add(drawer);
            }
        }

        /// <summary>
        /// Remove drops one occurrence; deactivate runs when the list is empty afterward and
        /// initialization has happened.
        /// </summary>
        void IChartCustomDrawRegistrator.Unregister(IChartCustomDrawer drawer)
        {
            lock (this)
            {
                bool need_deactivate;
                
                lock (m_items)
                {
                    m_items.Remove(drawer);
                    need_deactivate = (0 == m_items.Count) && m_initialized;
                }

                if (need_deactivate)
                    deactivate();
            }
        }

        #endregion
    }

    /// <summary>
    /// Стандартный враппер для чтения стандартных коллекций в режиме только для чтения
    /// </summary>
    public class ROList<T> : IROList<T>
    {
        /// <summary>
        /// The backing list is created once and never replaced.
        /// </summary>
        protected readonly System.Collections.Generic.List<T> m_impl = new System.Collections.Generic.List<T>();

        #region IROList<T> Members

        /// <summary>
        /// Returns the mutable backing list itself. Changes through it show up in Count, the
        /// indexer and enumeration; changing it during a foreach throws InvalidOperationException.
        /// </summary>
        public System.Collections.Generic.List<T> Items { get { return m_impl; } }

        public int Count
        {
            get { return m_impl.Count; }
        }

        public T this[int idx]
        {
            get { return m_impl[idx]; }
        }

        #endregion

        #region IEnumerable<T> Members

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return m_impl.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    /// <summary>The generic implementation of the ReadOnly Collection</summary>
    /// <remarks>It free all the pointed objects at disposition called</remarks>
    public class ROListDisposable<T> : ROList<T>, IDisposable where T : IDisposable
    {
        private volatile bool disposed = false;

        #region IDisposable Members

        /// <summary>deterministic disposition members</summary>
        public void Dispose()
        {
            // The flag is set before disposing, so repeated calls return at once.
            if (disposed) return;

            disposed = true;

            // Snapshots and clears the list before disposing, so the list is already empty while
            // items are disposed. An exception from one item stops disposal of the rest.
            T[] variables = m_impl.ToArray();
            m_impl.Clear();

            foreach (T t in variables)
                t.Dispose();
        }

        #endregion
    }

    /// <summary>StdLib Types</summary>
    public struct ChartPoint
    {
        /// <summary>
        /// Marks "no point": minimum time and price and no bar number. new ChartPoint(5.0) differs
        /// from it only in Price.
        /// </summary>
        private static readonly ChartPoint s_empty = new ChartPoint () { Time = System.DateTime.MinValue, BarNumber = null, Price = System.Double.MinValue };

        /// <summary>
        /// this() zero-initializes the struct so the auto-properties can be assigned. BarNumber
        /// stays null here.
        /// </summary>
        public ChartPoint(System.DateTime time, double price)
            : this()
        {
            Time = time;
            Price = price;
        }

        public ChartPoint(int barNumber, double price)
            : this()
        {
            Time = System.DateTime.MinValue;
            BarNumber = barNumber;
            Price = price;
        }

        public ChartPoint(double price)
            : this()
        {
            Time = System.DateTime.MinValue;
            Price = price;
        }

        public System.DateTime Time { get; set; }
        public int? BarNumber { get; set; }
        public double Price { get; set; }

        public static ChartPoint Empty { get { return s_empty; } }

        public bool Equals(ChartPoint other)
        {
            // Compares all three members; two points with null BarNumber count as equal on that
            // member.
            return other.Time.Equals(Time) && other.Price.Equals(Price) && other.BarNumber.Equals(BarNumber);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Requires an exact boxed ChartPoint; any other type gives false.
            if (obj.GetType() != typeof(ChartPoint)) return false;
            return Equals((ChartPoint)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the member hashes with the multiplier 397; unchecked lets the products
                // wrap instead of throwing. A null BarNumber hashes to 0.
                int result = Time.GetHashCode();
                result = (result * 397) ^ Price.GetHashCode();
                result = (result * 397) ^ (BarNumber.GetHashCode());
                return result;
            }
        }

        public static bool operator ==(ChartPoint left, ChartPoint right) { return left.Equals(right); }
        public static bool operator !=(ChartPoint left, ChartPoint right) { return !left.Equals(right); }

        public override string ToString()
        {
            return String.Format("Time: {0}, BarNumber: {1}, Price: {2}", Time, BarNumber, Price);
        }
    }

    /// <summary>StdLib Structure</summary>
    public struct MouseClickArgs
    {
        public System.Windows.Forms.Keys keys;
        public System.Windows.Forms.MouseButtons buttons;
        public ChartPoint point;
        public int data_number;
        public int bar_number;

        public MouseClickArgs(System.Windows.Forms.Keys keys, System.Windows.Forms.MouseButtons buttons, ChartPoint point, int dataNumber, int barNumber)
            :this()
        {
            this.keys = keys;
            this.buttons = buttons;
            this.point = point;
            data_number = dataNumber;
            bar_number = barNumber;
        }
    }

    /// <summary>
    /// class members to enable access of the Series's value (without series) 
    /// </summary>
    public sealed class VariableObject<T> : IVar<T>, ISeries<T>, IVariablesControl
    {
        /// <summary>
        /// Holds one current value plus a backup taken at bar close. Example: the value is 5 at
        /// close, set to 7 intrabar, and Recovery restores 5.
        /// </summary>
        private readonly IStudyControl m_master;
        private T m_curValue;
        private T m_backupValue;
        private T m_default;

        #region ISeries<T> Implementation

        /// <summary>
        /// Only the current value is kept, so barsAgo is ignored.
        /// </summary>
        public T this[int barsAgo]
        {
            //The Value can't use the series indexation
            get { return m_curValue; }
        }

        #endregion

        public VariableObject(IStudyControl master) : this(master, default(T)) { }
        public VariableObject(IStudyControl master, T defaultVal) : this(master, defaultVal, 0) { }
        public VariableObject(IStudyControl master, T defaultVal, int dataStream)
        {
            m_master = master;
            DefaultValue = defaultVal;
            m_curValue = m_backupValue = defaultVal;
            // Hands itself to the master together with the data stream number.
            m_master.AddVariable(this, dataStream);
        }

        #region IVar<T> Implementation

        public T Value
        {
            get { return m_curValue; }
            set { m_curValue = value; }
        }

        public T DefaultValue
        {
            set
            {
                // Setting a default resets both current and backup values, discarding what was
                // stored.
                m_default = value;
                set_initial_values();
            }
            private get { return m_default; }
        }

        #endregion

        #region IVariablesControl Members

        void IVariablesControl.Initialize()
        {
            set_initial_values();
        }

        private void set_initial_values()
        {
            m_curValue = m_backupValue = DefaultValue;
        }

        /// <summary>
        /// Bar closed - save data
        /// </summary>
        void IVariablesControl.CloseBar()
        {
            // Saves the closed bar's value as the restore point for later intrabar recalculation.
            m_backupValue = m_curValue;
        }

        /// <summary>
        /// Intrabar Recalc - read prev-data
        /// </summary>
        void IVariablesControl.Recovery()
        {
            m_curValue = m_backupValue;
        }

        #endregion
    }

    /// <summary>
    /// class members to enable access of the Series<T>'s data, support the historic-series calculation
    /// The "defaultVal", if specified, is used for the first filling initialization of the data-series 
    /// </summary>
    public sealed class VariableSeries<T> : IVar<T>, ISeries<T>, IVariablesControl
    {
        /// <summary>
        /// Stores one slot per buffered bar in m_values, with barsAgo mapped to a slot through the
        /// master's Indexator. Value and the indexer need Initialize first, because m_values is
        /// null until then.
        /// </summary>
        private readonly IStudyControl m_master;
        private readonly int m_defaultDataStream;
        private int m_dataStream;
        private T[] m_values;
        private readonly bool m_intrabarpersist;
        private T m_default;

        /// <summary>
        /// Fetched from the master on every access, so a change of m_dataStream in Initialize takes
        /// effect immediately.
        /// </summary>
        private Indexator Indexer { get { return m_master.GetIndexer(m_dataStream); } }

        #region ISeries<T> Implementation

        public T this[int barsAgo]
        {
            get { return _get_value(barsAgo); }
        }

        #endregion

        #region ctors

        public VariableSeries(IStudyControl master) : this(master, default(T)) { }
        public VariableSeries(IStudyControl master, T defaultVal) : this(master, defaultVal, 0) { }

        public VariableSeries(IStudyControl master, T defaultVal, int dataStream) : this(master, defaultVal, dataStream, false) { }

        public VariableSeries(IStudyControl master, T defaultVal, int dataStream, bool intrabarPersist)
        {
            m_master = master;
            m_default = defaultVal;
            // m_defaultDataStream keeps the constructor's stream; zero makes Initialize switch to
            // the study's data number.
            m_defaultDataStream = m_dataStream = dataStream;
            m_master.AddVariable(this, m_dataStream);
            m_intrabarpersist = intrabarPersist;
        }

        #endregion

        #region IVar<T> Implementation

        public T Value
        {
            get { return this[0]; }
            // Writes into the slot the indexer maps to the current bar.
            set { m_values[Indexer[0]] = value; }
        }

        public T DefaultValue
        {
            set
            {
                m_default = value;
                set_initial_values();
            }
            private get { return m_default; }
        }

        #endregion

        private T _get_value(int barsAgo)
        {
            return m_values[Indexer[barsAgo]];
        }

        #region IVariablesControl Members

        void IVariablesControl.Initialize()
        {
            // A zero stream follows master.StudyDataNumber on each Initialize; a non-zero stream
            // stays fixed.
            if (0 == m_defaultDataStream)
                m_dataStream = m_master.StudyDataNumber;

            // Each Initialize allocates a fresh array, dropping earlier history; every slot starts
            // at default(T).
            m_values = new T[Indexer.BufferSize];
            set_initial_values();
        }

        //from def.value filling the arrays cycle 
        private void set_initial_values()
        {
            // Does nothing before Initialize or for a null default. A default equal to default(T)
            // is skipped because new arrays already hold it: an int default of 0 skips the loop,
            // while 5 fills every slot.
            if (!ReferenceEquals(null, m_values) && !ReferenceEquals(null, DefaultValue))
            {
                if (!DefaultValue.Equals(default(T)))
                {
                    for (int i = 0; i < m_values.Length; i++)
                        m_values[i] = DefaultValue;
                }
            }
        }

        /// <summary>
        /// Bar closed - copy the prev value bar to recent
        /// </summary>
        void IVariablesControl.CloseBar()
        {
            int pos, recent;

            // The indexer supplies both slots; copying pos into recent makes the new bar start
            // with the closed bar's value.
            Indexer.CloseBarIndexes(out pos, out recent);

            m_values[recent] = m_values[pos];
        }
        /// <summary>
        /// Intrabar Recalc - copy the recent value bar to prev
        /// </summary>
        void IVariablesControl.Recovery()
        {
            // Intrabar-persistent series keep values written during intrabar recalculation instead
            // of restoring them.
            if (m_intrabarpersist)
                return;

            int pos, recent;

            // Uses the recovery slot pair from the indexer, which may differ from the pair
            // CloseBar uses.
            Indexer.RecoveryIndexes(out pos, out recent);

            m_values[recent] = m_values[pos];
        }

        #endregion
    }
}
