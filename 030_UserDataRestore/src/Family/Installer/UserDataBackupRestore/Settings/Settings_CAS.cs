/*
 * Backs up and restores the json files in the CAS data folder. Collect scans that folder with a
 * json filter and returns the tree only when at least one file entry was found; a missing folder
 * logs a warning and yields null. Restore writes each archived file entry back into the folder by
 * file name, and CanBeRestored always returns true, so the restore always runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OBRITIA.Settings
{
	public class Settings_CAS : SettingsBase
	{
		#region Constructors (2)

		public Settings_CAS(string name, bool isCalcWeight = true)
			: base(TypeSettings.CASSettings, name, isCalcWeight)
		{
		}

		public Settings_CAS(string name, SettingsInfoCollect arhiveSettings)
			: base(TypeSettings.CASSettings, name, arhiveSettings)
		{
		}

		#endregion Constructors

		#region Methods (4)

		// Public Methods (4) 

		public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
		{
			if (Directory.Exists(ProductPathInfo.ProductPathInfo.CASDataPath))
			{
				List<HelperFiles> helperFiles = new List<HelperFiles>
				{
					new HelperFiles(TypeFiles.Path, ProductPathInfo.ProductPathInfo.CASDataPath, new [] { "json" })
				};
				SettingsInfoCollect psRes = SettingsManager.InfoCollect(null, helperFiles, TypeSettings, null, null, progressProcess);
				// The whole tree is searched because file entries can sit below folder nodes; a
				// folder with no matching files yields null.
				if (psRes.GetAllList().Any(s => s.TypeData == TypeData.File))
					return psRes;
			}
			else
			{
				string error = string.Format("({0}) Path '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.CASDataPath);
				Log.Instance.Write(error, TypeLogMessage.Warning, TypeOrderLogMessage.Last);
			}
			return null;
		}

		public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
		{
			string error;
			bool? canBeRestored = CanBeRestored(psiFrom, psiTo, out error);
			if (canBeRestored == null || canBeRestored.Value)
			{
				// Only file entries are restored; folder nodes in the archive are ignored.
				IEnumerable<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList().
					Where(l => l.TypeData == TypeData.File);
				foreach (SettingsInfoCollect psArh in psArhives)
				{
					if (progressProcess != null && !progressProcess.IsDoProgress())
						break;

					bool flagSuccess = false;
					// Path.GetFileName drops any subfolder, so every file is written directly into
					// CASDataPath.
					SettingsManager.RestoreFile(psArh.Value.ToString(), arhiveName, Path.Combine(ProductPathInfo.ProductPathInfo.CASDataPath, Path.GetFileName(psArh.Name)), userSettings, TypeSettings, out flagSuccess, false, true);
				}
			}
		}

		public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			error = string.Empty;
			return true;
		}

		#endregion Methods
	}


}
