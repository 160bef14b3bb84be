namespace PowerLanguage {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и прочего.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PowerLanguage.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Account.
        /// </summary>
        internal static string Column_Account {
            get {
                return ResourceManager.GetString("Column_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Action.
        /// </summary>
        internal static string Column_Action {
            get {
                return ResourceManager.GetString("Column_Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Avg. Price.
        /// </summary>
        internal static string Column_AvgPrice {
            get {
                return ResourceManager.GetString("Column_AvgPrice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Balance.
        /// </summary>
        internal static string Column_Balance {
            get {
                return ResourceManager.GetString("Column_Balance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Broker ID.
        /// </summary>
        internal static string Column_BrokerID {
            get {
                return ResourceManager.GetString("Column_BrokerID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Category.
        /// </summary>
        internal static string Column_Category {
            get {
                return ResourceManager.GetString("Column_Category", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Date/Time.
        /// </summary>
        internal static string Column_Date_Time {
            get {
                return ResourceManager.GetString("Column_Date_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Equity.
        /// </summary>
        internal static string Column_Equity {
            get {
                return ResourceManager.GetString("Column_Equity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Filled.
        /// </summary>
        internal static string Column_Filled {
            get {
                return ResourceManager.GetString("Column_Filled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Filled&amp;Cancel.
        /// </summary>
        internal static string Column_FilledCanceled {
            get {
                return ResourceManager.GetString("Column_FilledCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Generated.
        /// </summary>
        internal static string Column_Generated {
            get {
                return ResourceManager.GetString("Column_Generated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Instrument.
        /// </summary>
        internal static string Column_Instrument {
            get {
                return ResourceManager.GetString("Column_Instrument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Limit.
        /// </summary>
        internal static string Column_Limit {
            get {
                return ResourceManager.GetString("Column_Limit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Message.
        /// </summary>
        internal static string Column_Message {
            get {
                return ResourceManager.GetString("Column_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную OCO ID.
        /// </summary>
        internal static string Column_OCOID {
            get {
                return ResourceManager.GetString("Column_OCOID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Open P/L.
        /// </summary>
        internal static string Column_Open_P_L {
            get {
                return ResourceManager.GetString("Column_Open_P_L", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Order Name.
        /// </summary>
        internal static string Column_OrderName {
            get {
                return ResourceManager.GetString("Column_OrderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Position.
        /// </summary>
        internal static string Column_Position {
            get {
                return ResourceManager.GetString("Column_Position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Profile.
        /// </summary>
        internal static string Column_Profile {
            get {
                return ResourceManager.GetString("Column_Profile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Qty Filled.
        /// </summary>
        internal static string Column_QtyFilled {
            get {
                return ResourceManager.GetString("Column_QtyFilled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Qty Left.
        /// </summary>
        internal static string Column_QtyLeft {
            get {
                return ResourceManager.GetString("Column_QtyLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Quantity.
        /// </summary>
        internal static string Column_Quantity {
            get {
                return ResourceManager.GetString("Column_Quantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Resolution.
        /// </summary>
        internal static string Column_Resolution {
            get {
                return ResourceManager.GetString("Column_Resolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную State.
        /// </summary>
        internal static string Column_State {
            get {
                return ResourceManager.GetString("Column_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Stop.
        /// </summary>
        internal static string Column_Stop {
            get {
                return ResourceManager.GetString("Column_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Strategy.
        /// </summary>
        internal static string Column_Strategy {
            get {
                return ResourceManager.GetString("Column_Strategy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Strategy Name.
        /// </summary>
        internal static string Column_StrategyName {
            get {
                return ResourceManager.GetString("Column_StrategyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную TIF.
        /// </summary>
        internal static string Column_TIF {
            get {
                return ResourceManager.GetString("Column_TIF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Workspace.
        /// </summary>
        internal static string Column_Workspace {
            get {
                return ResourceManager.GetString("Column_Workspace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Error.
        /// </summary>
        internal static string Log_CategoryStr_Error {
            get {
                return ResourceManager.GetString("Log_CategoryStr_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Info.
        /// </summary>
        internal static string Log_CategoryStr_Information {
            get {
                return ResourceManager.GetString("Log_CategoryStr_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Warning.
        /// </summary>
        internal static string Log_CategoryStr_Warning {
            get {
                return ResourceManager.GetString("Log_CategoryStr_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Flat.
        /// </summary>
        internal static string Position_PositionStr_Flat {
            get {
                return ResourceManager.GetString("Position_PositionStr_Flat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Long.
        /// </summary>
        internal static string Position_PositionStr_Long {
            get {
                return ResourceManager.GetString("Position_PositionStr_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, аналогичную Short.
        /// </summary>
        internal static string Position_PositionStr_Short {
            get {
                return ResourceManager.GetString("Position_PositionStr_Short", resourceCulture);
            }
        }
    }
}
