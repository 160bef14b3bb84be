using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Media;
using BeldeRia.Properties;
using BeldeRia.TPO.CAS.EnumTypes;
using BrineLia;

namespace BeldeRia.TPO.CAS.Model
{
    /// <summary>
    /// A CAS (colour and letter) scheme: letter and colour per month, week of quarter, day of month and half-hour.
    /// Kept as &lt;FileName&gt;.json (CASjson) in ProductPathInfo.CASDataPath.
    /// </summary>
    public class CASRelease : Notify
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        private static readonly Color[] Palette =
        {
            Colors.Red, Colors.Orange, Colors.Gold, Colors.LimeGreen, Colors.DeepSkyBlue, Colors.Blue, Colors.DarkViolet, Colors.Magenta
        };

        private string _name;
        private string _savedContent;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>File name without extension in the CAS folder.</summary>
        public string FileName { get; set; }

        public bool IsDefault
        {
            get { return FileName == TPOResource.CAS_Default; }
        }

        /// <summary>Differs from what was last loaded or saved.</summary>
        public bool IsChange
        {
            get { return _savedContent != ToContent(ToJson()); }
        }

        public Dictionary<CASMonthlyType, CASItemRelease> CASMonthly { get; private set; }

        public Dictionary<CASWeeklyType, CASItemRelease> CASWeekly { get; private set; }

        public Dictionary<CASDailyType, CASItemRelease> CASDaily { get; private set; }

        public Dictionary<CASHalfHourlyType, CASItemRelease> CASHalfHourly { get; private set; }

        public event ChangeStateCASScheme SaveCASSchemeEvent;

        private CASRelease()
        {
            CASMonthly = new Dictionary<CASMonthlyType, CASItemRelease>();
            CASWeekly = new Dictionary<CASWeeklyType, CASItemRelease>();
            CASDaily = new Dictionary<CASDailyType, CASItemRelease>();
            CASHalfHourly = new Dictionary<CASHalfHourlyType, CASItemRelease>();
        }

        public static string CASMothlyName(CASMonthlyType month)
        {
            string name = TPOResource.ResourceManager.GetString(month.ToString(), TPOResource.Culture);
            return string.IsNullOrEmpty(name) ? month.ToString() : name;
        }

        /// <summary>The built-in scheme: letters A..Z, a..z and a repeating palette in every table.</summary>
        public static CASRelease GetCASDefault(string name, string fileName, bool isChanged)
        {
            var cas = new CASRelease { Name = name, FileName = fileName };
            Fill(cas.CASMonthly, null);
            Fill(cas.CASWeekly, null);
            Fill(cas.CASDaily, null);
            Fill(cas.CASHalfHourly, null);
            if (!isChanged)
                cas.AcceptChanges();
            return cas;
        }

        public static CASRelease FromJson(CASjson json, string fileName)
        {
            if (json == null)
                return null;
            var cas = new CASRelease { Name = json.Name, FileName = fileName };
            Fill(cas.CASMonthly, json.MonthlyCAS);
            Fill(cas.CASWeekly, json.WeeklyCAS);
            Fill(cas.CASDaily, json.DailyCAS);
            Fill(cas.CASHalfHourly, json.IntradayCAS);
            cas.AcceptChanges();
            return cas;
        }

        public static CASjson LoadJsonFromContent(string content, out bool isException, out string exMessage)
        {
            isException = false;
            exMessage = string.Empty;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(CASjson));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    return (CASjson)serializer.ReadObject(stream);
            }
            catch (Exception ex)
            {
                isException = true;
                exMessage = ex.Message;
                return null;
            }
        }

        public static CASRelease LoadFromJson(string path, out bool isException, out string exMessage)
        {
            isException = false;
            exMessage = string.Empty;
            string content;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                isException = true;
                exMessage = ex.Message;
                return null;
            }
            return FromJson(LoadJsonFromContent(content, out isException, out exMessage), Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>Writes the scheme to path, or to &lt;FileName&gt;.json in the CAS folder when path is empty.</summary>
        public void SaveJson(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(ProductPathInfo.ProductPathInfo.CASDataPath, string.Format("{0}.json", FileName));
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            string content = ToContent(ToJson());
            File.WriteAllText(path, content);
            _savedContent = content;

            var handler = SaveCASSchemeEvent;
            if (handler != null)
                handler(this, ChangeStateType.Update);
        }

        public void RevertChanges()
        {
            if (_savedContent == null)
                return;
            bool isException;
            string exMessage;
            CASjson json = LoadJsonFromContent(_savedContent, out isException, out exMessage);
            Name = json.Name;
            Fill(CASMonthly, json.MonthlyCAS);
            Fill(CASWeekly, json.WeeklyCAS);
            Fill(CASDaily, json.DailyCAS);
            Fill(CASHalfHourly, json.IntradayCAS);
        }

        public object Copy()
        {
            CASRelease copy = FromJson(ToJson(), FileName);
            copy._savedContent = _savedContent;
            return copy;
        }

        public CASjson ToJson()
        {
            return new CASjson
            {
                Name = Name,
                MonthlyCAS = ToJson(CASMonthly),
                WeeklyCAS = ToJson(CASWeekly),
                DailyCAS = ToJson(CASDaily),
                IntradayCAS = ToJson(CASHalfHourly)
            };
        }

        private void AcceptChanges()
        {
            _savedContent = ToContent(ToJson());
        }

        private static string ToContent(CASjson json)
        {
            var serializer = new DataContractJsonSerializer(typeof(CASjson));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, json);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static CASItemjson[] ToJson<T>(Dictionary<T, CASItemRelease> table)
        {
            return table.Values.Select(item => new CASItemjson
            {
                Letter = item.Letter,
                Color = new[] { item.ColorItem.A, item.ColorItem.R, item.ColorItem.G, item.ColorItem.B }
            }).ToArray();
        }

        /// <summary>Sets every period of the table from items (by position); periods items lacks get the default letter and colour.</summary>
        private static void Fill<T>(Dictionary<T, CASItemRelease> table, CASItemjson[] items)
        {
            T[] periods = (T[])Enum.GetValues(typeof(T));
            for (int i = 0; i < periods.Length; i++)
            {
                CASItemRelease item;
                if (!table.TryGetValue(periods[i], out item))
                    table[periods[i]] = item = new CASItemRelease();

                CASItemjson json = items != null && i < items.Length ? items[i] : null;
                if (json != null && json.Color != null && json.Color.Length == 4)
                {
                    item.Letter = json.Letter;
                    item.ColorItem = Color.FromArgb(json.Color[0], json.Color[1], json.Color[2], json.Color[3]);
                }
                else
                {
                    item.Letter = Letters[i % Letters.Length];
                    item.ColorItem = Palette[i % Palette.Length];
                }
            }
        }
    }
}
