/*
 * Backs up and restores the two instrument dictionary files. When the user picked a different
 * database folder, it also points the product's database registry values at that folder. Collect
 * always passes both files to SettingsManager.InfoCollect, but returns the result only when at
 * least one of them exists on disk. Restore reads the DatabasePath entry from userSettings. If
 * that folder differs from the current dictionary folder and a progress object is given, a user
 * who is neither Administrator nor Power User is handed off to a separate process, and this call
 * returns. Otherwise Restore rewrites the registry values and copies the files into the target
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace OBRITIA.Settings
{
	public class Settings_InstrumentDictionary : SettingsBase
	{
		#region Constructors (2)

		public Settings_InstrumentDictionary(string name, bool isCalcWeight = true)
			: base(TypeSettings.InstrumentDictionary, name, isCalcWeight)
		{
		}

		public Settings_InstrumentDictionary(string name, SettingsInfoCollect arhiveSettings)
			: base(TypeSettings.InstrumentDictionary, name, arhiveSettings)
		{
		}

		#endregion Constructors

		#region Methods (5)

		// Public Methods (5) 

		public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
		{
			List<HelperFiles> helperFiles = new List<HelperFiles>
			{
				new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.DictionaryFilePath),
				new HelperFiles(TypeFiles.File, ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath)
			};

			SettingsInfoCollect psRes = SettingsManager.InfoCollect(null, helperFiles, TypeSettings, null, null, progressProcess);
			if (HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.DictionaryFilePath) || HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath))
				return psRes;
			return null;
		}

		/// <summary>
		/// Only exact, case-sensitive matches with either dictionary path count as critical.
		/// </summary>
		public override bool GetIsFileCriticalError(string fileName)
		{
			if (fileName == ProductPathInfo.ProductPathInfo.DictionaryFilePath || fileName == ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath)
				return true;
			return false;
		}

		public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
		{
			string error;
			bool? canBeRestored = CanBeRestored(psiFrom, psiTo, out error);
			if (canBeRestored == null || canBeRestored.Value)
			{
				ArhiveSettings.SetChildsParent();

				// No DatabasePath entry gives null, and the relocation is skipped. More than one
				// entry throws; this line is outside the try below, so that exception leaves
				// Restore.
				SettingsInfoCollect pathPath = userSettings.SingleOrDefault(us => us.TypeData == TypeData.DatabasePath);
				// The current dictionary folder with a trailing backslash; for example
				// C:\Db\dict.dat gives C:\Db\. The string comparison below is exact, so a stored
				// value counts as unchanged only if it matches this text, trailing backslash
				// included.
				string dstPath = string.Format("{0}\\", Path.GetDirectoryName(ProductPathInfo.ProductPathInfo.DictionaryFilePath));
				bool isValueSettings = true;
				try
				{
					if (pathPath != null && pathPath.Value.ToString() != dstPath)
					{
						// With no progress object, the rights check is skipped and the registry is
						// written directly by this process.
						if (progressProcess != null)
						{
							using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
							{
								WindowsPrincipal principal = new WindowsPrincipal(identity);
								// Если нет прав администратора запускаем отдельный процесс для восстановления ключей реестра
								if (!principal.IsInRole(WindowsBuiltInRole.Administrator) && !principal.IsInRole(WindowsBuiltInRole.PowerUser))
								{
									// Файл для хранения log-а запущенного процесса созданного с правами администратора
									string procLogFilePath = Path.Combine(Path.GetTempPath(), string.Format("{0}", Path.GetRandomFileName()));

									string error1 = string.Empty;
									// Passes the archive path, the numeric setting type, and the
									// temporary log path to the launched product executable.
									string arguments = string.Format("/isadmin:1 /path:\"{0}\" /restutil:{1} /logpath:\"{2}\"", arhiveName, (uint)TypeSettings, procLogFilePath);
									// Added only when the entry's weight is exactly zero.
									if (pathPath.Weight == 0d)
										arguments += string.Format(" /typedata:\"{0}\"", (uint)TypeData.DatabasePath);
									System.Diagnostics.Process proc = BrineLia.HelperProcess.CreateElevatedProcessRunAs(ProductPathInfo.ProductPathInfo.ProductApplicationName, arguments, out error1);
									if (proc != null)
									{
										try
										{
											// Waits without a timeout. The child's log is then
											// merged into this log and the temporary file is
											// deleted.
											proc.WaitForExit();

											if (File.Exists(procLogFilePath))
											{
												Log.Instance.LoadReadFormat(procLogFilePath);
												File.Delete(procLogFilePath);
											}
											else
												Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, "Can not be found log file from elevated process."), TypeLogMessage.Error, TypeOrderLogMessage.Last);
										}
										catch (Exception ex)
										{
											Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, ex.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
										}
									}
									else
										Log.Instance.Write(string.Format("({0}) '{1}'", TypeSettings, error1), TypeLogMessage.Error, TypeOrderLogMessage.Last);

									// Returns whether or not the child process succeeded; the
									// files below are not restored in this process.
									return;
								}
							}
						}

						// Each of the four values is the chosen folder joined with the file name
						// of the current path. For example, D:\NewDb and a portfolio database file
						// named p.gdb give D:\NewDb\p.gdb.
						SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "Path", Microsoft.Win32.RegistryValueKind.String, Path.Combine(pathPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath)));
						SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabasePortfolioRegistry, "DictionaryPath", Microsoft.Win32.RegistryValueKind.String, Path.Combine(pathPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)));
						SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "Path", Microsoft.Win32.RegistryValueKind.String, Path.Combine(pathPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.StorageGDBFilePath)));
						SettingsManager.RestoreRegistryKey(ProductPathInfo.ProductPathInfo.DatabaseStorageRegistry, "CachePath", Microsoft.Win32.RegistryValueKind.String, Path.Combine(pathPath.Value.ToString(), Path.GetFileName(ProductPathInfo.ProductPathInfo.CacheGDBFilePath)));

						// Switching dstPath makes the files below follow the registry values into
						// the chosen folder.
						dstPath = pathPath.Value.ToString();
					}

				}
				catch (Exception ex)
				{
					Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, ex.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
					// Any failure while writing the registry means no dictionary files are
					// restored.
					isValueSettings = false;
				}

				if (isValueSettings)
				{
					List<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList();
					foreach (SettingsInfoCollect psArh in psArhives)
					{
						if (progressProcess != null && !progressProcess.IsDoProgress())
							break;

						if (psArh.TypeData == TypeData.File)
						{
							if (psArh.ParentInfo != null)
							{
								string dstFile = string.Empty;

								// Entries are matched by file name contained in the archived path;
								// if both names match, the second check wins.
								if (psArh.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath)))
									dstFile = Path.Combine(dstPath, Path.GetFileName(ProductPathInfo.ProductPathInfo.DictionaryFilePath));

								if (psArh.Value.ToString().Contains(Path.GetFileName(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath)))
									dstFile = Path.Combine(dstPath, Path.GetFileName(ProductPathInfo.ProductPathInfo.UnicodeDictionaryFilePath));

								// File entries that match neither dictionary name are skipped
								// without a log entry.
								if (!string.IsNullOrEmpty(dstFile))
									SettingsManager.RestoreFile(psArh.Value.ToString(), arhiveName, dstFile, userSettings, TypeSettings);
							}
							else
								Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, psArh.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
						}
					}
				}
			}
		}

		/// <summary>
		/// Always true: no platform or content check is done for this setting.
		/// </summary>
		public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			error = string.Empty;
			return true;
		}

		#endregion Methods
	}
}
