/*
 * A bindable row for one custom folder category, holding its current and custom locations and a
 * default-or-custom choice that two commands switch.
 */
using System.Windows.Input;
using BrineLia;
using UserDataRestore.Properties;
using System.Windows;
using System.Media;

namespace UserDataRestore.Models
{
    /// <summary>
    /// Елемент списка с кастомыми дирикториями
    /// </summary>
    class RestorationFolderItem: Notify
    {
        public OBRITIA.TypeData CategoryData { get; set; }
        /// <summary>
        /// Only DatabasePath and OPTDataPath have resource titles; any other category shows an
        /// empty name.
        /// </summary>
        public string CategoryName 
        {
            get
            {
                switch(CategoryData)
                {
                    case OBRITIA.TypeData.DatabasePath:
                        return Resources.TitleDatabasePath;
                    case OBRITIA.TypeData.OPTDataPath:
                        return Resources.TitleOPTDataPath;
                    default:
                        return "";
                }
            } 
        }
        public string CurrentLocation { get; set; }
        public string CustomLocation { get; set; }
        bool _IsDefault = true;
        /// <summary>
        /// The setter does not raise PropertyChanged; only ToDefault and ToCustom notify bindings
        /// of a change.
        /// </summary>
        public bool IsDefault
        {
            get { return _IsDefault; }
            set { _IsDefault = value; }
        }
        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand ToDefault
        {
            get
            {
                return new BaseCommand(() => { _IsDefault = true; OnPropertyChanged(() => IsDefault); });
            }
        }
        public ICommand ToCustom
        {
            get
            {
                return new BaseCommand(() => { _IsDefault = false; OnPropertyChanged(() => IsDefault);  });
            }
        }

        bool _isEnable = false;
        /// <summary>
        /// Unlike IsDefault, every set notifies bindings, even when the value is unchanged.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return _isEnable;
            }
            set
            {
                _isEnable = value;
                OnPropertyChanged(() => IsEnable);
            }
        }

    }
}
