using System.Linq;

namespace OBRITIA.Settings
{
    /// <summary>A user folder (with its subfolders) chosen for backup.</summary>
    public class Settings_Folder : SettingsFilesBase
    {
        public Settings_Folder(string name, string pathFiles, bool isCalcWeight = true)
            : base(TypeSettings.Folder, name, false)
        {
            PathFiles = pathFiles;
            if (isCalcWeight)
            {
                Weight = -1;
                WeightCompress = -1;
                ThreadGetWeight();
            }
        }

        public Settings_Folder(string name, string pathFiles, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.Folder, name, arhiveSettings)
        {
            PathFiles = pathFiles;
        }

        public string PathFiles { get; set; }

        protected override HelperFiles Source
        {
            get { return new HelperFiles(TypeFiles.Path, PathFiles); }
        }

        /// <summary>User files: a file already there is replaced only as the user answers.</summary>
        protected override bool IsForcibly
        {
            get { return false; }
        }
    }
}
