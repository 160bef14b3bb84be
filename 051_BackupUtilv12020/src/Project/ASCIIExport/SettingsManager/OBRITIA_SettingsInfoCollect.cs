using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace OBRITIA
{
    [DataContract]
    [KnownType(typeof(string[]))]
    public class SettingsInfoCollect
    {
        /// <summary>
        /// тип данных: 
        /// 1- папка данных пользователя сharts | 
        /// 2- файлы в папке roaming | 
        /// 3- файлы в папке аппдата | 
        /// 4- ветки реестра
        /// 5- набор объектов указаных в TypeSettings
        /// 6- набор объектов указаных в TypeSettings(в зависимости от версии продукта)
        /// 7- файл эмуляции
        /// 8- файлы локальных симулируемых данных
        /// 9- Ascii настройки
        /// </summary>
        public TypeData TypeData { get; set; }

        [DataMember]
        public string NameTypeData
        {
            get
            {
                return TypeData.ToString();
            }
            set
            {
                TypeData = (TypeData)Enum.Parse(typeof(TypeData), value);
            }
        }
        /// <summary>
        /// мета данные говорящие какие (не)добавлять настройки в архив:
        /// 0 - нету
        /// 1- всё кроме указаных файлов 
        /// 2- только указанные файлы 
        /// </summary>
        public TypeSettings TypeSettings { get; set; }

        [DataMember]
        public string NameTypeSettings
        {
            get
            {
                return TypeSettings.ToString();
            }
            set
            {
                TypeSettings = (TypeSettings)Enum.Parse(typeof(TypeSettings), value);
            }
        }
        /// <summary>
        /// мета данные говорящие какие (не)добавлять файлы в архив:
        /// 0 - нету
        /// 1- всё кроме указаных файлов 
        /// 2- *.ini
        /// 3- *.ini и указанные
        /// </summary>
        public TypeCategory TypeCategory { get; set; }

        [DataMember]
        public string NameTypeCategory
        {
            get
            {
                return TypeCategory.ToString();
            }
            set
            {
                TypeCategory = (TypeCategory)Enum.Parse(typeof(TypeCategory), value);
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        /// <summary>
        /// пути к список файлов\ветки реестра\список имен файлов\ключи настроек\т.д.
        /// <para>== null - если добавление всей папки </para>
        /// </summary>
        public object Value { get; set; }

        [DataMember]
        /// <summary>
        /// размер файла в мегабайтах
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// мета данные
        /// </summary>
        public SettingsInfoCollect ParentInfo { get; private set; }

        [DataMember]
        public RegistryValueKind RegistryKeySubType { get; set; }

        /// <summary>
        /// мета данные, если:
        /// TypeSettings == 0 - коллекция вложенных файлов\папок
        /// в противном случии - "дефолтные" объекты без файлов\папок
        /// </summary>
        [DataMember]
        public ObservableCollection<SettingsInfoCollect> ChildrenInfo { get; private set; }

        private bool _isInit
        {
            get;
            set;
        }

        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        public SettingsInfoCollect() { init(); }

        /// <summary>
        /// Конструктор с родителем
        /// </summary>
        /// <param name="parentInfo">родитель</param>
        public SettingsInfoCollect(SettingsInfoCollect parentInfo)
        {
            init();
            
            if (parentInfo != null)
                parentInfo.ChildrenInfo.Add(this);
        }

        /// <summary>
        /// Конструктор с дочерними элементами
        /// </summary>
        /// <param name="childrenInfo">дочерние элементы</param>
        public SettingsInfoCollect(IEnumerable<SettingsInfoCollect> childrenInfo)
        {
            init();

            if (childrenInfo != null)
                foreach (var i in childrenInfo)
                    ChildrenInfo.Add(i);
        }

        private void init()
        {
            ChildrenInfo = new ObservableCollection<SettingsInfoCollect>();
            ChildrenInfo.CollectionChanged += ChildrenInfo_CollectionChanged;
            _isInit = true;
        }

        private void ChildrenInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    (item as SettingsInfoCollect).ParentInfo = this;
        }

        /// <summary>
        /// пересоздание всей вложенной иерархии объектов
        /// </summary>
        public void SetChildsParent()
        {
            if (ChildrenInfo == null)
                init();
            else if(!_isInit)
                ChildrenInfo.CollectionChanged += ChildrenInfo_CollectionChanged;
            
            foreach (var item in ChildrenInfo)
            {
                item.ParentInfo = this;
                item.SetChildsParent();
            }
        }

        /// <summary>
        /// возвращает список с собой и со всеми потомками
        /// </summary>
        /// <returns></returns>
        public List<SettingsInfoCollect> GetAllList()
        {            
            var result = new List<SettingsInfoCollect>();

            result.Add(this);

            if(ChildrenInfo != null &&  ChildrenInfo.Any())
                result.AddRange(ChildrenInfo.SelectMany(i => i.GetAllList()));

            return result;
        }

        /// <summary>
        /// метод который возвращает вес объекта в мегабайтах
        /// </summary>
        /// <returns></returns>
        public double GetWeight()
        {
            var serializer = new DataContractJsonSerializer(typeof(SettingsInfoCollect));

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);

                return stream.Length / 1024d / 1024d;
            } 
        }
    }
}
