using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Settings kept in one file or one folder of files: collected as they are, restored to the place they were taken from
    /// (through its virtual path, so another user's folders map to this user's).
    /// </summary>
    public abstract class SettingsFilesBase : SettingsBase
    {
        protected SettingsFilesBase(TypeSettings typeSettings, string name, bool isCalcWeight)
            : base(typeSettings, name, isCalcWeight)
        {
        }

        protected SettingsFilesBase(TypeSettings typeSettings, string name, SettingsInfoCollect arhiveSettings)
            : base(typeSettings, name, arhiveSettings)
        {
        }

        /// <summary>The file or folder these settings live in.</summary>
        protected abstract HelperFiles Source { get; }

        /// <summary>Whether a file already there is replaced without asking.</summary>
        protected virtual bool IsForcibly
        {
            get { return true; }
        }

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            HelperFiles source = Source;
            if (source.TypeFiles == TypeFiles.File ? File.Exists(source.Value) : Directory.Exists(source.Value))
            {
                SettingsInfoCollect info = SettingsManager.InfoCollect(null, new List<HelperFiles> { source }, TypeSettings, null, null, progressProcess);
                if (info.GetAllList().Any(s => s.TypeData == TypeData.File))
                    return info;
            }
            else
            {
                Log.Instance.Write(string.Format("({0}) '{1}' not found", TypeSettings, source.Value), TypeLogMessage.Warning);
            }
            return null;
        }

        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error;
            bool? can = CanBeRestored(psiFrom, psiTo, out error);
            if (can.HasValue && !can.Value)
                return;
            ArhiveSettings.SetChildsParent();
            foreach (SettingsInfoCollect file in ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File))
            {
                if (progressProcess != null && !progressProcess.IsDoProgress())
                    break;
                string target = HelperFiles.GetPathByVirtualNamePath(file.Name, file.Value.ToString());
                SettingsManager.RestoreFile(file.Value.ToString(), arhiveName, target, userSettings, TypeSettings, IsForcibly, true);
            }
        }

        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            error = string.Empty;
            return true;
        }
    }
}
