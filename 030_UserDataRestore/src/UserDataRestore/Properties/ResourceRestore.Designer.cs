namespace UserDataRestore.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ResourceRestore {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceRestore() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UserDataRestore.Properties.ResourceRestore", typeof(ResourceRestore).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ErrorASCIIFilesSkip {
            get {
                return ResourceManager.GetString("ErrorASCIIFilesSkip", resourceCulture);
            }
        }
        
        public static string ErrorMCVersionMinimal {
            get {
                return ResourceManager.GetString("ErrorMCVersionMinimal", resourceCulture);
            }
        }
        
        public static string ErrorNotFile {
            get {
                return ResourceManager.GetString("ErrorNotFile", resourceCulture);
            }
        }
        
        public static string ErrorNothingRestore {
            get {
                return ResourceManager.GetString("ErrorNothingRestore", resourceCulture);
            }
        }
        
        public static string ErrorNotSettingsDataDataBase {
            get {
                return ResourceManager.GetString("ErrorNotSettingsDataDataBase", resourceCulture);
            }
        }
        
        public static string ErrorNotSettingsDictionaty {
            get {
                return ResourceManager.GetString("ErrorNotSettingsDictionaty", resourceCulture);
            }
        }
        
        public static string ErrorNotSettingsInstrumentDataBase {
            get {
                return ResourceManager.GetString("ErrorNotSettingsInstrumentDataBase", resourceCulture);
            }
        }
        
        public static string ErrorNotSettingsRegistry {
            get {
                return ResourceManager.GetString("ErrorNotSettingsRegistry", resourceCulture);
            }
        }
        
        public static string ErrorPlatform {
            get {
                return ResourceManager.GetString("ErrorPlatform", resourceCulture);
            }
        }
        
        public static string ErrorPlatformProduct {
            get {
                return ResourceManager.GetString("ErrorPlatformProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный массив байтов.
        /// </summary>
        public static byte[] TSCACHE {
            get {
                object obj = ResourceManager.GetObject("TSCACHE", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованный массив байтов.
        /// </summary>
        public static byte[] TSSTORAGE {
            get {
                object obj = ResourceManager.GetObject("TSSTORAGE", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
