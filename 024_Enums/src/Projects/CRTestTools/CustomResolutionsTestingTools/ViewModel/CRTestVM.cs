/*
 * Drives a WPF test bench for custom resolution plugins. A chosen .dll is registered through
 * Registrator, and an instance is created from the returned COM factory. The plugin's identity is
 * written to a FlowDocument report, and any settings panel it returns is hosted in UserPanel. A
 * background thread then feeds the plugin a synthetic price series built from the selected price
 * style, price scale, amplitude and limits, reporting progress and errors as it goes. initPlugin
 * has to succeed before testing, because IsEnabled and Testing depend on COMFactory and Instance;
 * window geometry and state are read lazily from the registry under RegMain and written back in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using CustomResolutionsManager;
using CustomResolutionsTestingTools.Enums;
using CustomResolutionsTestingTools.Model;
using CustomResolutionsTestingTools.Properties;
using CustomResolutionsTypes;
using Microsoft.Win32;
using BrineLia;
using SimplesNet.Dispathing;
using Forms = System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

namespace CustomResolutionsTestingTools.ViewModel
{
    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated for COM clients; the fixed
    /// Guid keeps the COM identity of the class stable.
    /// </summary>
    [Guid("9B921DD3-339C-4703-B5D8-F666C1EC7A1C"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class CRTestVM : BaseViewModel
    {
        #region Property

        /// <summary>
        /// Path of the last plugin accepted by initPlugin; it is assigned before registration, so
        /// it is shown even when registration fails.
        /// </summary>
        private string _puthPlugin;

        public string PuthPlugin
        {
            get { return _puthPlugin; }
            set
            {
                _puthPlugin = value;
                OnPropertyChanged(() => PuthPlugin);
            }
        }

        /// <summary>
        /// Возвращает возможность запускать тест
        /// </summary>
        public bool IsEnabled { get { return COMFactory != null; } }
        /// <summary>
        /// Turns a plugin path into an ICOMFactory; it is created once in the constructor and used
        /// for every plugin loaded afterwards.
        /// </summary>
        private Registrator Registrator { get; set; }
        /// <summary>
        /// Фабрика COM для экземпляра плагина
        /// </summary>
        private ICOMFactory COMFactory { get; set; }
        /// <summary>
        /// Экземпляра плагина
        /// </summary>
        private object Instance { get; set; }
        /// <summary>
        /// Отчёт о ходе тестирования
        /// </summary>
        public FlowDocument Report { get; set; }
        /// <summary>
        /// Interface edit plugin
        /// </summary>
        private object _userPanel;
        /// <summary>
        /// Bound content host: a Label placeholder, a WindowsFormsHost wrapping a Forms control, or
        /// the RootVisual of an HwndSource, as chosen by CreatePanel.
        /// </summary>
        public object UserPanel { get { return _userPanel; } set { _userPanel = value; OnPropertyChanged(() => UserPanel); } }

        /// <summary>
        /// параметры для плагина
        /// </summary>
        public Params Params { get; set; }
        /// <summary>
        /// Base options for plugin
        /// </summary>
        public BaseOptions BOptions { get; set; }

        /// <summary>
        /// Масштаб цены, передаваемый плагину
        /// </summary>
        private Model.PriceScale iPriceScale;

        /// <summary>
        /// Number of synthetic bars sent to the plugin per run; it is also the divisor for
        /// ProgressValueProc.
        /// </summary>
        private int _countTest = 100000;
        /// <summary>
        /// Число элементов
        /// </summary>
        public int CountTest
        {
            get { return _countTest; }
            set
            {
                _countTest = value;
                OnPropertyChanged(() => CountTest);
            }
        }
        /// <summary>
        /// Inclusive upper bound of the random volume drawn for each bar in Testing.
        /// </summary>
        private int _countMaxVolume = 10;
        /// <summary>
        /// Максимальное число объёма
        /// </summary>
        public int CountMaxVolume
        {
            get { return _countMaxVolume; }
            set
            {
                _countMaxVolume = value;
                OnPropertyChanged(() => CountMaxVolume);
            }
        }
        /// <summary>
        /// Inclusive upper bound of the random step numerator in Testing; it also serves as
        /// LenPrice, which sets the Saw ceiling and the starting price.
        /// </summary>
        private int _countMaxPrice = 10;
        /// <summary>
        /// Максимальное число прибылети
        /// </summary>
        public int CountMaxPrice
        {
            get { return _countMaxPrice; }
            set
            {
                _countMaxPrice = value;
                OnPropertyChanged(() => CountMaxPrice);
            }
        }
        /// <summary>
        /// Minimum price step in points; Testing multiplies it by the selected point value to get
        /// the rounding grid.
        /// </summary>
        private int _minMovement = 1;
        /// <summary>
        /// Минимальный шаг цены
        /// </summary>
        public int MinMovement
        {
            get { return _minMovement; }
            set
            {
                _minMovement = value;
                // The same PriceScale object that was handed to the plugin's CreatePanel is
                // updated in place, so it has to exist (it is built in the constructor) before
                // this setter runs.
                iPriceScale.MinMovement = value;
                OnPropertyChanged(() => MinMovement);
            }
        }
        private double _priceScale = 1;
        /// <summary>
        /// Значение точки
        /// </summary>
        public double PriceScale
        {
            get { return _priceScale; }
            set
            {
                _priceScale = value;
                OnPropertyChanged(() => PriceScale);
            }
        }
        /// <summary>
        /// Настройки пользовательской панели плагина
        /// </summary>
        public ICustomResolutionPluginSettings UserPanelSettings { get; set; }

        private int _progressValue;
        /// <summary>
        /// Прогресс тестирования
        /// </summary>
        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged(() => ProgressValue);
                // ProgressValueProc is derived from ProgressValue, so it is re-announced here; it
                // rounds ProgressValue / CountTest * 100 to three decimals, e.g. 2500 of 100000
                // gives 2.5, and with CountTest at 0 the double division yields NaN or infinity
                // instead of throwing.
                OnPropertyChanged(() => ProgressValueProc);
            }
        }
        /// <summary>
        /// Прогресс тестирования проценте
        /// </summary>
        public double ProgressValueProc { get { return Math.Round((double)ProgressValue / (double)CountTest * 100, 3); } }
        /// <summary>
        /// Возвращает заголовк для кнопки тестирования
        /// </summary>
        public string TitleTestButton { get { return IsTestEnable ? Resources.btnTest : Resources.btnStop; } }
        /// <summary>
        /// Возможность запуска набор тестов
        /// </summary>
        private bool _isTestEnable = true;
        /// <summary>
        /// Возможность запуска набор тестов
        /// </summary>
        public bool IsTestEnable
        {
            get { return _isTestEnable; }
            set
            {
                _isTestEnable = value;
                OnPropertyChanged(() => IsTestEnable);
                // TitleTestButton is computed from IsTestEnable, so the button caption switches
                // between the test and stop texts together with it.
                OnPropertyChanged(() => TitleTestButton);
            }
        }

        /// <summary>
        /// Cached enum values; Enum.GetValues returns them sorted by underlying value, and that
        /// order is the index space shared by L_PriceScale, L_iPriceScaleValue and
        /// L_PriceScaleIndex.
        /// </summary>
        private List<PriceScaleType> _l_PriceScaleTypes;
        /// <summary>
        /// Список возможных вариантов масштабирования цены
        /// </summary>
        public IEnumerable<PriceScaleType> L_PriceScaleTypes
        {
            get
            {
                // Built once on first read; later reads return the same list.
                if (_l_PriceScaleTypes == null)
                {
                    _l_PriceScaleTypes = new List<PriceScaleType>();
                    foreach (PriceScaleType item in Enum.GetValues(typeof(PriceScaleType)))
                    {
                        _l_PriceScaleTypes.Add(item);
                    }
                }
                return _l_PriceScaleTypes;
            }
        }

        private List<string> _l_PriceScale;
        /// <summary>
        /// Список возможных вариантов масштабирования цены
        /// </summary>
        public IEnumerable<string> L_PriceScale
        {
            get
            {
                if (_l_PriceScale == null)
                {
                    _l_PriceScale = new List<string>();
                    // Iterating L_PriceScaleTypes keeps each label at the same index as its type
                    // and its value in L_iPriceScaleValue.
                    foreach (PriceScaleType item in L_PriceScaleTypes)
                    {
                        _l_PriceScale.Add(GetNameForPriceScaleType(item));
                    }
                }
                return _l_PriceScale;
            }
        }

        private List<double> _l_PriceScaleValue;
        /// <summary>
        /// Список возможных вариантов масштабирования цены
        /// </summary>
        public IEnumerable<double> L_iPriceScaleValue
        {
            get
            {
                if (_l_PriceScaleValue == null)
                {
                    _l_PriceScaleValue = new List<double>();
                    foreach (PriceScaleType item in L_PriceScaleTypes)
                    {
                        // Same ordering as the labels, e.g. ps_d32 yields 0.03125 at the index
                        // where L_PriceScale holds "1/32".
                        _l_PriceScaleValue.Add(GetValueForPriceScaleType(item));
                    }
                }
                return _l_PriceScaleValue;
            }
        }

        /// <summary>
        /// The default selection is position 4 in enum order; the constructor reads this index to
        /// seed iPriceScale.PointValue.
        /// </summary>
        private int _l_PriceScaleIndex = 4;
        /// <summary>
        /// Индекс выбраного масштабирования цены
        /// </summary>
        public int L_PriceScaleIndex
        {
            get { return _l_PriceScaleIndex; }
            set
            {
                _l_PriceScaleIndex = value;
                // The field is already assigned at this point; an index outside the list makes
                // ElementAt throw ArgumentOutOfRangeException before the notification is raised.
                iPriceScale.PointValue = L_iPriceScaleValue.ElementAt(value);
                OnPropertyChanged(() => L_PriceScaleIndex);
            }
        }

        private List<double> _l_PriceAmplitudeValue;
        /// <summary>
        /// Список возможных вариантов волнового движения
        /// </summary>
        public IEnumerable<double> L_iPriceAmplitudeValue
        {
            get
            {
                if (_l_PriceAmplitudeValue == null)
                {
                    _l_PriceAmplitudeValue = new List<double>();
                    // Multiplies by ten while the value is below the bound, giving nine entries,
                    // 1, 10, 100 up to 100000000; the next value, 1000000000, fails the test. The
                    // chosen entry divides every price step in Testing.
                    for (int i = 1; i < 214748364; i *= 10)
                    {
                        _l_PriceAmplitudeValue.Add(i);
                    }
                }
                return _l_PriceAmplitudeValue;
            }
        }

        /// <summary>
        /// Defaults to 0, which selects amplitude 1 in L_iPriceAmplitudeValue.
        /// </summary>
        private int _l_PriceAmplitudeIndex;
        /// <summary>
        /// Индекс выбраного масштабирования цены
        /// </summary>
        public int L_PriceAmplitudeIndex
        {
            get { return _l_PriceAmplitudeIndex; }
            set
            {
                _l_PriceAmplitudeIndex = value;
                OnPropertyChanged(() => L_PriceAmplitudeIndex);
            }
        }

        private List<PriceStyleType> _l_PriceStyle;
        /// <summary>
        /// Список возможных вариантов построения котировок
        /// </summary>
        public IEnumerable<PriceStyleType> L_PriceStyle
        {
            get
            {
                if (_l_PriceStyle == null)
                {
                    _l_PriceStyle = new List<PriceStyleType>();
                    // Same enum-order caching as L_PriceScaleTypes; Testing uses L_PriceStyleIndex
                    // to select from this list.
                    foreach (PriceStyleType item in Enum.GetValues(typeof(PriceStyleType)))
                    {
                        _l_PriceStyle.Add(item);
                    }
                }
                return _l_PriceStyle;
            }
        }

        /// <summary>
        /// Список возможных вариантов построения котировок для View
        /// </summary>
        public IEnumerable<String> L_PriceStyleView
        {
            get
            {
                // A fresh projection on every read, kept in L_PriceStyle order so the index
                // selected in the view matches L_PriceStyleIndex.
                return L_PriceStyle.Select(s => GetPriceStyleTypeName(s));
            }
        }

        /// <summary>
        /// Defaults to 0, the first PriceStyleType in enum order.
        /// </summary>
        private int _l_PriceStyleIndex;
        /// <summary>
        /// Индекс выбраного построения котировок
        /// </summary>
        public int L_PriceStyleIndex
        {
            get { return _l_PriceStyleIndex; }
            set
            {
                _l_PriceStyleIndex = value;
                OnPropertyChanged(() => L_PriceStyleIndex);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Maps a style to its resource text; a style without a case falls back to its enum name.
        /// </summary>
        private String GetPriceStyleTypeName(PriceStyleType item)
        {
            switch (item)
            {
                case PriceStyleType.Sinus:
                    return Resources.PriceStyleTypeSinus;
                case PriceStyleType.PriceUp:
                    return Resources.PriceStyleTypePriceUp;
                case PriceStyleType.Saw:
                    return Resources.PriceStyleTypeSaw;
                case PriceStyleType.Random:
                    return Resources.PriceStyleTypeRandom;
                default:
                    return item.ToString();
            }
        }

        /// <summary>
        /// Display labels consumed by L_PriceScale; any type without a case gets an empty label.
        /// </summary>
        public String GetNameForPriceScaleType(PriceScaleType type)
        {
            switch (type)
            {
                case PriceScaleType.ps_10000: return "10000";
                case PriceScaleType.ps_1000: return "1000";
                case PriceScaleType.ps_100: return "100";
                case PriceScaleType.ps_10: return "10";
                case PriceScaleType.ps_1: return "As is";
                case PriceScaleType.ps_d2: return "1/2";
                case PriceScaleType.ps_d4: return "1/4";
                case PriceScaleType.ps_d8: return "1/8";
                case PriceScaleType.ps_d10: return "1/10";
                case PriceScaleType.ps_d16: return "1/16";
                case PriceScaleType.ps_d32: return "1/32";
                case PriceScaleType.ps_d64: return "1/64";
                case PriceScaleType.ps_d100: return "1/100";
                case PriceScaleType.ps_d1000: return "1/1000";
                case PriceScaleType.ps_d10000: return "1/10000";
                case PriceScaleType.ps_d100000: return "1/100000";
                case PriceScaleType.ps_d128: return "1/128";
                case PriceScaleType.ps_d256: return "1/256";
                case PriceScaleType.ps_z01d32: return "1/32 and 10th of 32nd";
                case PriceScaleType.ps_z025d10: return "1/10 and j of 10th";
                case PriceScaleType.ps_z025d32: return "1/32 and j of 32nd";
                case PriceScaleType.ps_z01d64: return "1/64 and 10th of 64th";
                case PriceScaleType.ps_d1000000: return "1/1000000";
                case PriceScaleType.ps_z05d32: return "1/32 and S of 32nd";
                case PriceScaleType.ps_z05d64: return "1/64 and S of 64th";
                case PriceScaleType.ps_d10000000: return "1/10000000";
                case PriceScaleType.ps_d100000000: return "1/100000000";
                default: return "";
            }
        }

        /// <summary>
        /// Point value multiplier for each scale type, read through L_iPriceScaleValue. Fractional
        /// types give the fraction itself, e.g. ps_d64 gives 1/64 = 0.015625, and compound types
        /// give the finer sub-step, e.g. ps_z01d32 gives 0.003125, a tenth of 1/32. Types without a
        /// case give 1.
        /// </summary>
        public double GetValueForPriceScaleType(PriceScaleType type)
        {
            switch (type)
            {
                case PriceScaleType.ps_10000: return 10000.0;
                case PriceScaleType.ps_1000: return 1000.0;
                case PriceScaleType.ps_100: return 100.0;
                case PriceScaleType.ps_10: return 10.0;
                case PriceScaleType.ps_1: return 1;
                case PriceScaleType.ps_d2: return 0.5;
                case PriceScaleType.ps_d4: return 0.25;
                case PriceScaleType.ps_d8: return 0.125;
                case PriceScaleType.ps_d10: return 0.1;
                case PriceScaleType.ps_d16: return 0.0625;
                case PriceScaleType.ps_d32: return 0.03125;
                case PriceScaleType.ps_d64: return 0.015625;
                case PriceScaleType.ps_d100: return 0.01;
                case PriceScaleType.ps_d1000: return 0.001;
                case PriceScaleType.ps_d10000: return 0.0001;
                case PriceScaleType.ps_d100000: return 0.00001;
                case PriceScaleType.ps_d128: return 0.0078125;
                case PriceScaleType.ps_d256: return 0.00390625;
                case PriceScaleType.ps_z01d32: return 0.003125;
                case PriceScaleType.ps_z025d10: return 0.025;
                case PriceScaleType.ps_z025d32: return 0.0078125;
                case PriceScaleType.ps_z01d64: return 0.0015625;
                case PriceScaleType.ps_d1000000: return 0.000001;
                case PriceScaleType.ps_z05d32: return 0.015625;
                case PriceScaleType.ps_z05d64: return 0.0078125;
                case PriceScaleType.ps_d10000000: return 0.0000001;
                case PriceScaleType.ps_d100000000: return 0.00000001;
                default: return 1;
            }
        }

        /// <summary>
        /// Пользовательский путь
        /// </summary>
        public static string RegMain { get { return "Custom Resolutions"; } }
        /// <summary>
        /// Cached window height; it stays null until the getter first reads the registry.
        /// </summary>
        private int? _CRTestTools_Height { get; set; }
        /// <summary>
        /// CRTestTools Положение окна информации и настроек плагина по высоте
        /// </summary>
        public int CRTestTools_Height
        {
            get
            {
                // The first read seeds 400 and lets ReadRegistryDouble overwrite it by ref; the
                // result is cast to int, so 400.9 becomes 400.
                if (_CRTestTools_Height == null)
                {
                    double res = 400;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Height", ref res);
                    _CRTestTools_Height = (int)res;
                }
                return _CRTestTools_Height.Value;
            }
            // The setter only updates the cache; the registry is written in Dispose.
            set { _CRTestTools_Height = value; }
        }

        private int? _CRTestTools_Width { get; set; }
        /// <summary>
        /// CRTestTools Положение окна информации и настроек плагина по ширине
        /// </summary>
        public int CRTestTools_Width
        {
            get
            {
                // Same lazy registry read as the height, seeded with 800 and truncated to int.
                if (_CRTestTools_Width == null)
                {
                    double res = 800;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Width", ref res);
                    _CRTestTools_Width = (int)res;
                }
                return _CRTestTools_Width.Value;
            }
            set { _CRTestTools_Width = value; }
        }

        private WindowState? _CRTestTools_WindowState { get; set; }
        /// <summary>
        /// CRTestTools Состояние окна
        /// </summary>
        public WindowState CRTestTools_WindowState
        {
            get { 
                // The stored text is parsed back with Enum.Parse, so it has to be a WindowState
                // name such as Normal or Maximized, otherwise Parse throws; a read that returns
                // false leaves the state at Normal.
                if(_CRTestTools_WindowState == null)
                {
                    string res = WindowState.Normal.ToString();
                    if (RegHelpers.ReadRegistryString(RegMain, "CRTestTools_WindowState", ref res))
                    {
                        _CRTestTools_WindowState = (WindowState)Enum.Parse(typeof(WindowState), res.ToString()); 
                    }
                    else
                    {
                        _CRTestTools_WindowState = WindowState.Normal;
                    }
                }

                return _CRTestTools_WindowState.Value; 
            }
            set { _CRTestTools_WindowState = value; }
        }
        
        /// <summary>
        /// Cached top coordinate; it is also filled by the CRTestTools_Left getter.
        /// </summary>
        private int? _CRTestTools_Top { get; set; }
        /// <summary>
        /// CRTestTools Положение окна информации и настроек плагина сверху
        /// </summary>
        public int CRTestTools_Top
        {
            get
            {
                // The default uses the primary screen, the current height and PositionY.Middle; it
                // is computed on every read because the off-screen check below may need it.
                double defaultTop = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, CRTestTools_Height, PositionY.Middle);
                if (_CRTestTools_Top == null)
                {
                    double res = defaultTop;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Top", ref res);
                    _CRTestTools_Top = (int)res;
                }
                // Left is loaded here as well because the on-screen test needs both coordinates,
                // so reading Top first also fills Left's cache.
                if (_CRTestTools_Left == null)
                {
                    double defaultLeft = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, CRTestTools_Width, PositionX.Right);
                    double res = defaultLeft;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Left", ref res);
                    _CRTestTools_Left = (int)res;
                }

                // если координаты не входят ни в один экран - устанавливаем в дефолт
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains(_CRTestTools_Left.Value, _CRTestTools_Top.Value)))
                    _CRTestTools_Top = (int)defaultTop;
                // If the point (Left, Top) lies in no screen's working area, only Top has been put
                // back to its default above; Left is corrected only by its own getter.
                return _CRTestTools_Top.Value;
            }
            set { _CRTestTools_Top = value; }
        }

        private int? _CRTestTools_Left { get; set; }
        /// <summary>
        /// CRTestTools Положение окна информации и настроек плагина слева
        /// </summary>
        public int CRTestTools_Left
        {
            get
            {
                // Mirror of CRTestTools_Top: it loads both coordinates, then resets only Left to
                // the PositionX.Right default when the point is on no screen.
                double defaultLeft = UIHelper.GetDefaultLeftPosition(System.Windows.Forms.Screen.PrimaryScreen, CRTestTools_Width, PositionX.Right);
                if (_CRTestTools_Top == null)
                {
                    double defaultTop = UIHelper.GetDefaultTopPosition(System.Windows.Forms.Screen.PrimaryScreen, CRTestTools_Height, PositionY.Middle);
                    double res = defaultTop;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Top", ref res);
                    _CRTestTools_Top = (int)res;
                }
                if (_CRTestTools_Left == null)
                {
                    double res = defaultLeft;
                    RegHelpers.ReadRegistryDouble(RegMain, "CRTestTools_Left", ref res);
                    _CRTestTools_Left = (int)res;
                }

                // если координаты не входят ни в один экран - устанавливаем в дефолт
                if (!System.Windows.Forms.Screen.AllScreens.Any(s => s.WorkingArea.Contains(_CRTestTools_Left.Value, _CRTestTools_Top.Value)))
                    _CRTestTools_Left = (int)defaultLeft;
                return _CRTestTools_Left.Value;
            }
            set { _CRTestTools_Left = value; }
        }
        #endregion
        #region Constructor
        public CRTestVM()
            : base(null)
        {
            // A single Registrator serves every initPlugin call for the lifetime of this view
            // model.
            Registrator = new Registrator();
            Report = new FlowDocument();
            // Report holds one paragraph, created here; ReportClear and SetMessageReport fetch
            // Blocks.First() and cast it to Paragraph, so no other block may be inserted ahead of
            // it.
            Paragraph p = new Paragraph();
            p.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            // BlockLineHeight with FontSize + 1.5 gives every line the same height, e.g. a
            // FontSize of 12 gives 13.5.
            p.LineHeight = Report.FontSize + 1.5;
            Report.Blocks.Add(p);
            #region UserPanel
            // Placeholder shown until a plugin provides a panel; CreatePanel sets the same label
            // before each attempt.
            UserPanel = new Label() { Content = Resources.lblUserInterface, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            #endregion
            // The MinMovement and L_PriceScaleIndex setters write into this object, so it has to
            // exist before any binding assigns them; PointValue starts from the value at index 4
            // and MinMovement starts at 1.
            iPriceScale = new Model.PriceScale()
            {
                PointValue = L_iPriceScaleValue.ElementAt(L_PriceScaleIndex),
                MinMovement = MinMovement
            };
        }
        #endregion
        #region Public Methods
        private void ReportClear()
        {
            // Only the inlines of the report paragraph are removed; the paragraph itself stays for
            // later messages.
            var p = Report.Blocks.First() as Paragraph;
            p.Inlines.Clear();
        }

        /// <summary>
        /// Добавляет новое сообщение в поле вывода информации.
        /// </summary>
        /// <param name="message">сообщение</param>
        /// <param name="brush">цвет выводимого текста</param>
        /// <param name="isBold">необходимо выводить болдом или нет</param>
        /// <param name="isBreak">необходимо сделать перенос строки или нет</param>
        private void SetMessageReport(String message, Brush brush = null, bool isBold = false, bool isBreak = false)
        {
            // если контекст установлен и он не текущий то попадпаем
            if (syncContext != null && syncContext != SynchronizationContext.Current)
            {
                // Re-posts the same call to syncContext and returns, so the FlowDocument is
                // updated on that context; Testing depends on this because it reports from a
                // worker thread.
                syncContext.Post((__) => SetMessageReport(message, brush, isBold, isBreak), null);
                return;
            }

            Paragraph p = Report.Blocks.First() as Paragraph;
            // Without isBreak the text ends in a tab, so the next message continues on the same
            // line; a label written this way, followed by its value with isBreak, gives
            // "label\tvalue" and then a line break.
            Run r = new Run(String.Format("{0}{1}", message, (isBreak) ? "" : "\t"));
            if (isBold) p.Inlines.Add(new Bold(r));
            else p.Inlines.Add(r);
            // Inlines.Last() is the Run or Bold just added, because the LineBreak is appended only
            // after this.
            if (brush != null) { p.Inlines.Last().Foreground = brush; }
            if (isBreak) p.Inlines.Add(new LineBreak());

            // LastInline is the LineBreak when isBreak is set and the message otherwise; once it
            // is loaded, the handler scrolls it into view.
            p.Inlines.LastInline.Loaded += LastInline_Loaded;
        }

        /// <summary>
        /// Handler that SetMessageReport attaches to the last inline it adds.
        /// </summary>
        private void LastInline_Loaded(object sender, RoutedEventArgs e)
        {
            var i = sender as Inline;
            if (i != null)
            {
                i.BringIntoView();
                // Unsubscribes after the first Loaded, so each inline scrolls into view once.
                i.Loaded -= LastInline_Loaded;
            }
        }

        /// <summary>
        /// Веполняет инициализацию плагина по указанному пути
        /// </summary>
        /// <param name="path">путь к плагины</param>
        /// <returns>Результат инициализации</returns>
        public bool initPlugin(String path)
        {
            // The extension test is case-sensitive, so a path ending in .DLL returns false; any
            // path that passes these checks returns true, even when registration or instance
            // creation then fails.
            if (!String.IsNullOrWhiteSpace(path)
                && Path.GetExtension(path) == ".dll"
                && File.Exists(path))
            {
                PuthPlugin = path;
                // A null factory means registration failed and keeps IsEnabled false.
                COMFactory = Registrator.Register(PuthPlugin);
                ReportClear();
                SetMessageReport(Resources.MsgRegisteringPlugin, null, false, false);
                if (COMFactory == null)
                {
                    Instance = null;
                    SetMessageReport(Resources.MsgError, Brushes.Red, true, true);
                }
                else
                {
                    SetMessageReport(Resources.MsgOk, Brushes.Green, true, true);
                    SetMessageReport(Resources.MsgCreatingPluginInstance, null, false, false);
                    Instance = COMFactory.CreateInstance();
                    if (Instance == null)
                    {
                        // Clearing the factory when CreateInstance fails keeps IsEnabled false, so
                        // a test cannot start without an instance.
                        COMFactory = null;
                        SetMessageReport(Resources.MsgError, Brushes.Red, true, true);
                    }
                    else
                    {
                        SetMessageReport(Resources.MsgOk, Brushes.Green, true, true);
                        ICustomResolutionPlugin plugin = Instance as ICustomResolutionPlugin;
                        // A new Params is made for each instance; the same object is later passed
                        // to CreatePanel and to Init in Testing.
                        Params = new Params();
                        // Identity lines are written only when the instance implements
                        // ICustomResolutionPlugin; the user-interface check runs either way.
                        if (plugin != null)
                        {
                            SetMessageReport(Resources.MsgName, null, false, false);
                            SetMessageReport(plugin.Name, null, true, true);
                            SetMessageReport(Resources.MsgGUID, null, false, false);
                            SetMessageReport(plugin.Guid, null, true, true);
                            SetMessageReport(Resources.MsgVendor, null, false, false);
                            SetMessageReport(plugin.Vendor, null, true, true);
                            SetMessageReport(Resources.MsgDescription, null, false, false);
                            SetMessageReport(plugin.Description, null, true, true);
                        }
                        SetMessageReport(Resources.MsgUserInterface, null, false, false);
                        CreatePanel();
                    }
                }
                // IsEnabled is computed from COMFactory, so the change is announced on every path
                // through registration.
                OnPropertyChanged(() => IsEnabled);
                return true;
            }
            return false;
        }

        /// <summary>
        /// создаёт панель интерфейса в UserPanel
        /// </summary>
        private void CreatePanel()
        {
            // Resets to the placeholder so a previous plugin's panel is not left showing.
            UserPanel = new Label() { Content = Resources.lblUserInterface, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var settings = Instance as ICustomResolutionPluginSettings;
            if (settings != null)
            {
                UserPanelSettings = settings;
                IntPtr windowPtrPanel = IntPtr.Zero;
                // The plugin gets no parent handle and returns its window handle through the out
                // parameter.
                settings.CreatePanel(IntPtr.Zero, out windowPtrPanel, Params, iPriceScale);
                if (windowPtrPanel != IntPtr.Zero)
                {
                    SetMessageReport(Resources.MsgYes, Brushes.Green, true, true);
                    // Control.FromHandle returns a control only for a Windows Forms handle in this
                    // process; a Form needs TopLevel false before it can become a WindowsFormsHost
                    // child.
                    var winForm = Forms.Control.FromHandle(windowPtrPanel);
                    if (winForm != null)
                    {
                        var winFormHost = new WindowsFormsHost();
                        var form = winForm as Forms.Form;
                        if (form != null) { form.TopLevel = false; }
                        winFormHost.Child = winForm;
                        UserPanel = winFormHost;
                    }

                    // Checked after the Forms case; when the handle belongs to an HwndSource, its
                    // RootVisual replaces UserPanel, so a handle found both ways ends up shown as
                    // WPF content.
                    var windowWpf = HwndSource.FromHwnd(windowPtrPanel);
                    if (windowWpf != null)
                    {
                        UserPanel = windowWpf.RootVisual;
                    }
                }
                else
                {
                    // The settings interface exists but no window came back; UserPanel stays a
                    // Label, so ActionTestPlugin will not call ValidatePanel.
                    UserPanel = new Label() { Content = Resources.MsgNotReturnWindow, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                }
            }
            else
            {
                // With UserPanelSettings cleared, ActionTestPlugin starts tests without calling
                // ValidatePanel.
                UserPanelSettings = null;
                SetMessageReport(Resources.MsgNo, null, true, true);
                UserPanel = new Label() { Content = Resources.MsgNotUserInterface, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            }
        }

        /// <summary>
        /// Reads a public field by name from the CustomResolutionPluginAttribute on obj's runtime
        /// type and returns null when no such attribute exists. If the field is absent, GetField
        /// returns null and the exception from GetValue is caught, giving null. When several
        /// attributes match, the last one read wins.
        /// </summary>
        private static Object GetCustomPluginAttribute(Object obj, String name)
        {
            Object res = null;
            Attribute[] attrs = Attribute.GetCustomAttributes(obj.GetType());
            foreach (Attribute attr in attrs)
            {
                if (attr is CustomResolutionPluginAttribute)
                {
                    var customResolutionPluginAttribute = (CustomResolutionPluginAttribute)attr;
                    FieldInfo field = typeof(CustomResolutionPluginAttribute).GetField(name);
                    try { res = field.GetValue(customResolutionPluginAttribute); }
                    catch (Exception) { res = null; }
                }
            }
            return res;
        }
        #endregion

        #region Command
        /// <summary>
        /// Each read builds a new BaseCommand bound to Action.
        /// </summary>
        public ICommand BrowsePluginCommand { get { return new BaseCommand(() => Action()); } }
        private void Action()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "dll Library|*.dll";
            // ShowDialog returns bool?, so only an explicit true loads the file.
            if (openFileDialog.ShowDialog() == true)
            {
                initPlugin(openFileDialog.FileName);
            }
        }

        #region Testing

        /// <summary>
        /// Поток тестирования
        /// </summary>
        private Thread _testingThread;
        public ICommand TestPluginCommand { get { return new BaseCommand(() => ActionTestPlugin()); } }
        private void ActionTestPlugin()
        {
            if (IsTestEnable)
            {
                // A run starts when there is no settings panel, when UserPanel is still a Label
                // with no hosted window, or when the plugin's ValidatePanel accepts the input;
                // otherwise the click does nothing.
                if ((UserPanelSettings == null) || (UserPanel is Label) || UserPanelSettings.ValidatePanel())
                {
                    // Progress is reset before the thread starts, so the bar begins at zero.
                    ProgressValue = 0;
                    _testingThread = new Thread(() => Testing());
                    _testingThread.Start();
                }
            }
            else
            {
                // In the stop state the button aborts the worker, and IsTestEnable is restored
                // here so the button returns to its test caption.
                _testingThread.Abort();
                IsTestEnable = true;
            }
        }

        private void Testing()
        {
            // Set first so the button shows Stop while the loop runs; it is set back at the end.
            IsTestEnable = false;
            ICustomResolutionPlugin plugin = Instance as ICustomResolutionPlugin;
            if (plugin != null)
            {
                bool isError = false;
                SetMessageReport(Resources.MsgDataInit, null, false, false);
                // BOptions is rebuilt on each run from the current MinMovement and the selected
                // point value.
                BOptions = new BaseOptions()
                {
                    MinMovement = MinMovement,
                    PointValue = L_iPriceScaleValue.ElementAt(L_PriceScaleIndex)
                };
                // Reset precedes Init on every run; an exception here is reported and flagged, but
                // the data loop below still runs.
                try
                {
                    plugin.Reset();
                    plugin.Init(BOptions, Params);
                    SetMessageReport(Resources.MsgOk, Brushes.Green, true, true);
                }
                catch (Exception ex)
                {
                    SetMessageReport(String.Format("{0} - {1}", Resources.MsgError, ex.Message), Brushes.Red, true, true);
                    isError = true;
                }

                SetMessageReport(String.Format(Resources.MsgDataPlay, CountTest), null, false, true);


                // Rounding grid in price units, e.g. MinMovement 1 with point value 0.01 gives
                // 0.01, and MinMovement 5 with 0.25 gives 1.25.
                double minMovement = BOptions.MinMovement * BOptions.PointValue;
                Random rand = new Random();
                double open, close, hight;


                // LenPrice bounds the Saw series and LenAmplitude scales every step down; with
                // CountMaxPrice 10 and amplitude 100, a random step is at most 10 / 100 = 0.1.
                double LenPrice = CountMaxPrice;
                double LenAmplitude = L_iPriceAmplitudeValue.ElementAt(L_PriceAmplitudeIndex);
                PriceStyleType PriceStyle = L_PriceStyle.ElementAt(L_PriceStyleIndex);
                // Start price is 0 for PriceUp, LenPrice for Saw, and LenPrice / LenAmplitude
                // otherwise (10 / 1 = 10 with the defaults); hight keeps this start value for the
                // whole run and serves only as the Sinus pivot.
                open = hight = close = PriceStyle == PriceStyleType.PriceUp ? 0 :
                    PriceStyle == PriceStyleType.Saw ? LenPrice : LenPrice / LenAmplitude;

                ECustomBarTrendType trend = ECustomBarTrendType.UpBar;
                // The attribute field RuleOHLC decides the CustomBarTest mode.
                var ruleOHLC = GetCustomPluginAttribute(plugin, "RuleOHLC");

                // A missing RuleOHLC, or one that is not a Boolean, becomes true.
                CustomBarTest bar = new CustomBarTest(ruleOHLC == null || (!(ruleOHLC is Boolean)) ? true : (Boolean)ruleOHLC);
                long vol = 0;

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // ProgressValue reaches at most CountTest - 1, so with 100000 bars
                // ProgressValueProc ends at 99.999.
                for (int i = 0; i < CountTest; i++)
                {
                    ProgressValue = i;
                    // Each bar opens at the previous close.
                    open = close;
                    try
                    {
                        switch (PriceStyle)
                        {
                            case PriceStyleType.Sinus:
                                // Steps up while below hight and down once at or above it, so the
                                // price swings around the start value; e.g. from 10 a step of 0.3
                                // down gives 9.7, and the next step goes back up.
                                close += (double)rand.Next(0, CountMaxPrice + 1) / LenAmplitude * ((close < hight) ? 1 : -1);
                                break;
                            case PriceStyleType.PriceUp:
                                // Fixed step: with CountMaxPrice 10 and amplitude 1, the price
                                // climbs 10 per bar, so bar i closes at 10 * (i + 1).
                                close += (double)LenPrice / LenAmplitude;
                                break;
                            case PriceStyleType.Saw:
                                // Non-negative random climb that wraps to 0 on reaching LenPrice;
                                // because Saw starts at LenPrice, the first bar already wraps to
                                // 0.
                                close += (double)rand.Next(0, CountMaxPrice + 1) / LenAmplitude;
                                if (close >= LenPrice)
                                {
                                    close = 0;
                                }
                                break;
                            default:
                                // Random walk in which each step's sign is drawn separately.
                                close += (double)rand.Next(0, CountMaxPrice + 1) / LenAmplitude * ((rand.NextDouble() > 0.5d) ? -1 : 1);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        isError = true;
                        SetMessageReport(e.Message, Brushes.Red, false, true);
                        SetMessageReport(string.Format(Resources.MsgDataStop, i), Brushes.Red, false, true);
                        break;
                    }

                    // Negative prices are mirrored, e.g. -0.4 becomes 0.4, so the series stays
                    // non-negative.
                    if (close < 0)
                    {
                        close *= -1;
                    }

                    // An unchanged close keeps the previous trend; the initial trend is UpBar.
                    if (close != open)
                    {
                        trend = (close > open) ? ECustomBarTrendType.UpBar : ECustomBarTrendType.DownBar;
                    }

                    try
                    {
                        // The time is taken once, on the first bar; every later OnData call reuses
                        // bar.LastTimeTicks.
                        if (bar.LastTimeTicks == 0)
                        {
                            bar.LastTimeTicks = DateTime.Now.Ticks;
                        }
                        var v = rand.Next(0, CountMaxVolume + 1);
                        // Snaps the close to the grid, e.g. 3.14159 with grid 0.01 gives 314 *
                        // 0.01 = 3.14; all four OHLC arguments use this value.
                        var pr = (double)Math.Round(close / minMovement, MidpointRounding.AwayFromZero) * minMovement;
                        // Volume v goes to the up-volume argument on UpBar and to the down-volume
                        // argument on DownBar, and the other gets 0.
                        plugin.OnData(bar, bar.LastTimeTicks, i, pr, pr, pr, pr, v, trend == ECustomBarTrendType.UpBar ? v : 0, trend == ECustomBarTrendType.DownBar ? (long)v : 0, trend, true);
                        vol += (long)v;
                    }
                    catch (Exception e)
                    {
                        isError = true;
                        SetMessageReport(e.Message, Brushes.Red, false, true);
                        SetMessageReport(string.Format(Resources.MsgDataStop, i), Brushes.Red, false, true);
                        break;
                    }
                }
                sw.Stop();
                // Elapsed time is printed only when no step failed, in seconds rounded to three
                // decimals.
                if (!isError) { SetMessageReport(string.Format(Resources.MsgDataFinish, Math.Round(sw.Elapsed.TotalSeconds, 3)), null, false, true); }
                // The bar is disposed after the loop, whether it ended normally or through a
                // break.
                bar.Dispose();

                SetMessageReport(Resources.MsgTestPassed, null, false, false);
                if (!isError) { SetMessageReport(Resources.MsgSuccessfully, Brushes.Green, true, true); }
                else { SetMessageReport(Resources.MsgWithErrors, Brushes.Red, true, true); }
            }
            else
            {
                // An instance without ICustomResolutionPlugin cannot be tested.
                SetMessageReport(Resources.MsgErrorLaunchingTests, Brushes.Red, true, true);
            }
            // Re-enables the test button on every path that finishes normally.
            IsTestEnable = true;
        }
        #endregion
        #endregion

        public override void Dispose()
        {
            // Each geometry getter runs here, so values never read are fetched from the registry
            // before saving, and Top and Left revert to defaults when the saved point is on no
            // screen; all values are stored as strings, WindowState as its name for Enum.Parse.
            RegHelpers.SaveRegistryString(RegMain, "CRTestTools_Height", CRTestTools_Height.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRTestTools_Width", CRTestTools_Width.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRTestTools_WindowState", CRTestTools_WindowState.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRTestTools_Top", CRTestTools_Top.ToString());
            RegHelpers.SaveRegistryString(RegMain, "CRTestTools_Left", CRTestTools_Left.ToString());
        }
    }
}
