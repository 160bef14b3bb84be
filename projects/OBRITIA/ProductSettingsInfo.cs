using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace OBRITIA
{
    /// <summary>
    /// Header of a .mcsettings archive (part /MCBackup.mcinfo, DataContract JSON): the product that made it and the tree of
    /// collected settings. CurrentAppProductInfo describes the running product, to compare an archive with.
    /// </summary>
    [DataContract]
    public class ProductSettingsInfo
    {
        public ProductSettingsInfo()
        {
            LSettingsInfo = new List<SettingsInfoCollect>();
            LProductSettings = new List<SettingsInfoCollect>();
        }

        [DataMember] public string ProductName { get; set; }
        [DataMember] public string ProductVersion { get; set; }
        [DataMember] public string ProductPath { get; set; }
        /// <summary>Major.minor of the product version.</summary>
        [DataMember] public string Version { get; set; }
        /// <summary>The product (settings of one product do not fit another).</summary>
        [DataMember] public string Platform { get; set; }
        /// <summary>32 or 64 (bitness of the product process).</summary>
        [DataMember] public int BytePlatform { get; set; }
        [DataMember] public DateTime CreateDateTime { get; set; }
        [DataMember] public double TimeSecondCollect { get; set; }
        [DataMember] public List<SettingsInfoCollect> LSettingsInfo { get; set; }
        /// <summary>The product's data folders (TypeData DatabasePath, OPTDataPath): Name the folder, Value whether it is the default one.</summary>
        [DataMember] public List<SettingsInfoCollect> LProductSettings { get; set; }

        public string FriendlyVersionName
        {
            get { return string.Format("{0} {1} ({2}-bit)", ProductName, ProductVersion, BytePlatform); }
        }

        public static ProductSettingsInfo CurrentAppProductInfo()
        {
            string productVersion = ProductPathInfo.ProductPathInfo.ProductVersion ?? "";
            string[] split = productVersion.Split('.');
            string databasePath = string.Format("{0}\\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath));
            string optPath = ProductPathInfo.ProductPathInfo.OPTDataPath;
            return new ProductSettingsInfo
            {
                LProductSettings = new List<SettingsInfoCollect>
                {
                    new SettingsInfoCollect { TypeData = TypeData.DatabasePath, Name = databasePath, Value = databasePath == ProductPathInfo.ProductPathInfo.DefaultDatabasePath },
                    new SettingsInfoCollect { TypeData = TypeData.OPTDataPath, Name = optPath, Value = optPath == ProductPathInfo.ProductPathInfo.DefaultOPTDataPath }
                },
                ProductName = ProductPathInfo.ProductPathInfo.ProductName,
                ProductVersion = productVersion,
                ProductPath = ProductPathInfo.ProductPathInfo.ProductPath,
                Version = split.Length > 1 ? split[0] + "." + split[1] : productVersion,
                Platform = ProductPathInfo.ProductPathInfo.ProductName,
                BytePlatform = Environment.Is64BitProcess ? 64 : 32,
                CreateDateTime = DateTime.Now
            };
        }

        public static void Save(string fileName, ProductSettingsInfo info)
        {
            using (var stream = File.Create(fileName))
                new DataContractJsonSerializer(typeof(ProductSettingsInfo)).WriteObject(stream, info);
        }

        public static ProductSettingsInfo Load(Stream stream, out string error)
        {
            error = string.Empty;
            try
            {
                var info = (ProductSettingsInfo)new DataContractJsonSerializer(typeof(ProductSettingsInfo)).ReadObject(stream);
                if (info.LSettingsInfo == null)
                    info.LSettingsInfo = new List<SettingsInfoCollect>();
                if (info.LProductSettings == null)
                    info.LProductSettings = new List<SettingsInfoCollect>();
                foreach (SettingsInfoCollect item in info.LSettingsInfo)
                    item.SetChildsParent();
                return info;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Compares the running product's Version with an archive's: true when the running one is the same or later (it reads
        /// the archive), false when it is older, null when either can not be read.
        /// </summary>
        public static bool? IsCurentOlderVersion(string currentVersion, string archiveVersion)
        {
            System.Version current, archive;
            if (!System.Version.TryParse(currentVersion, out current) || !System.Version.TryParse(archiveVersion, out archive))
                return null;
            return current >= archive;
        }
    }
}
