/*
 * Restores chosen settings kinds from an archive without showing a window. A RestoreMainWindowVM
 * is given the archive name and, if data types are passed, is narrowed to those folders. Each
 * requested TypeSettings value is matched to a setting object, whose Restore then runs with no
 * progress reporter. The shared Log is cleared, enabled, saved to logpath and cleared again, so
 * the file holds only this run's entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ProductPathInfo;
using OBRITIA;
using OBRITIA.Settings;
using UserDataRestore.Views;
using UserDataRestore.ViewModels;

namespace UserDataRestore
{
	public static class RestoreUtility
	{
		#region [Public] Methodss

		/// <summary>
		/// Restore the selected settings from the archive
		/// </summary>
		/// <param name="arhiveName"></param>
		/// <param name="restUtilitySettings"></param>
		/// <param name="restUtilityTypeData"></param>
		/// <param name="logpath"></param>
		public static void RestoreAll(string arhiveName, uint[] restUtilitySettings, uint[] restUtilityTypeData, string logpath)
		{
			if (restUtilitySettings.Any())
			{
				var rm = new RestoreMainWindowVM();
				rm.FileName = arhiveName;
				if (!string.IsNullOrWhiteSpace(rm.FileName))
				{
					if (restUtilityTypeData != null && restUtilityTypeData.Any())
						rm.EnumerateRestorationFolders(restUtilityTypeData);

					List<SettingsInfoCollect> userSettings = rm.GetUserSettings();
					var psi = ProductSettingsInfo.CurrentAppProductInfo();
					var allSettings = rm.AppSettings.SelectMany(s => s.LSettings);
					Log.Instance.IsWrite = true;
					Log.Instance.Logs.Clear();
					// Each uint is cast to TypeSettings. Values with no matching setting are
					// skipped, and a repeated value restores that setting twice.
					foreach (var tc in restUtilitySettings.Select(s => (TypeSettings)s))
					{
						ISettings set = allSettings.FirstOrDefault(t => t.TypeSettings == tc);
						if (set != null)
						{
							set.Restore(rm._psiOfArchive, psi, userSettings, arhiveName, null);
						}
					}
					Log.Instance.SaveReadFormat(logpath);
					Log.Instance.IsWrite = false;
					Log.Instance.Logs.Clear();
				}
			}
		}

		#endregion Methodss
	}
}
