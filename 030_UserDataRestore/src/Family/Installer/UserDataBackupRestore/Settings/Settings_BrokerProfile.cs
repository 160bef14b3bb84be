/*
 * Backs up and restores broker profile settings: the TraderServer\Systems and Trade Bar registry
 * subtrees under the product's HKCU key, the brokers_profiles file, and the paper trading data
 * folder. Collect builds lists of registry and file sources, skipping missing ones with a warning,
 * and passes them with stop rules to SettingsManager.InfoCollect. Restore first calls
 * CanBeRestored, which returns false when the platforms differ, null when the archive lacks the
 * profiles file or any registry path, and true otherwise. Unless the result is false, Restore
 * deletes the current paper trading folder and then writes back archived registry paths, registry
 * keys under their parent path, and files in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OBRITIA.Settings
{
	public class Settings_BrokerProfile : SettingsBase
	{
		#region Constructors (2)

		/// <summary>
		/// Used when collecting from the live system; isCalcWeight is passed on to the base
		/// unchanged.
		/// </summary>
		public Settings_BrokerProfile(string name, bool isCalcWeight = true)
			: base(TypeSettings.BrokerProfile, name, isCalcWeight)
		{
		}

		/// <summary>
		/// Used when restoring from an archived SettingsInfoCollect tree.
		/// </summary>
		public Settings_BrokerProfile(string name, SettingsInfoCollect arhiveSettings)
			: base(TypeSettings.BrokerProfile, name, arhiveSettings)
		{
		}

		#endregion Constructors

		#region Methods (4)

		// Public Methods (4) 

		public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
		{
			// The Systems key is added without an existence check, unlike Trade Bar below.
			List<HelperRegistry> helperRegestries = new List<HelperRegistry>()
			{
				new HelperRegistry(string.Format(@"{0}\TraderServer\Systems", ProductPathInfo.ProductPathInfo.HKCUProductRegistry))
			};

			string regPath = string.Format(@"{0}\Trade Bar", ProductPathInfo.ProductPathInfo.HKCUProductRegistry);
			string error = string.Empty;
			// A null key means Trade Bar is absent; error holds the reason, which is logged as a
			// warning, and the backup goes on without that key.
			if (HelperRegistry.GetKeyByPath(regPath, out error) == null)
				Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, error), TypeLogMessage.Warning, TypeOrderLogMessage.Last);
			else
				helperRegestries.Add(new HelperRegistry(regPath));

			// Restore finds this file by searching for the same relative path text, so the two
			// strings must stay identical.
			List<HelperFiles> helperFiles = new List<HelperFiles>()
			{
				new HelperFiles(TypeFiles.File, Path.Combine(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, @"TradingCenter\Profiles\brokers_profiles")),
			};
			// The paper trading folder is collected as a whole directory (TypeFiles.Path), and
			// only when it exists.
			if (Directory.Exists(ProductPathInfo.ProductPathInfo.PaperTradingDataPath))
				helperFiles.Add(new HelperFiles(TypeFiles.Path, ProductPathInfo.ProductPathInfo.PaperTradingDataPath));
			else
				Log.Instance.Write(string.Format("({0}) Path '{1}' not found", TypeSettings, ProductPathInfo.ProductPathInfo.PaperTradingDataPath), TypeLogMessage.Warning, TypeOrderLogMessage.Last);

			// Both stop entries target the same Systems key: the first has IsStopThisOnly set and
			// names the key "Systems", the second has IsStopThisOnly cleared and lists a value
			// name.
			List<HelperRegistry> helperStopRegestries = new List<HelperRegistry>()
			{
				new HelperRegistry(string.Format(@"{0}\TraderServer\Systems", ProductPathInfo.ProductPathInfo.HKCUProductRegistry))
				{
					IsStopThisOnly = true,
					StopKeyNames = new string[] { "Systems" }
				},
				new HelperRegistry(string.Format(@"{0}\TraderServer\Systems", ProductPathInfo.ProductPathInfo.HKCUProductRegistry))
				{
					IsStopThisOnly = false,
					StopNames = new string[] { "SSLCertPath " }
				}
			};

			// A result with no children is reported as null, so an empty backup is not stored.
			SettingsInfoCollect psRes = SettingsManager.InfoCollect(helperRegestries, helperFiles, TypeSettings, helperStopRegestries, null, progressProcess);
			if (psRes.ChildrenInfo != null && psRes.ChildrenInfo.Any())
				return psRes;
			return null;
		}

		public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
		{
			string error;
			// Only false (a platform mismatch) prevents the restore; null, meaning a partial
			// archive, still goes ahead.
			bool? canBeRestored = CanBeRestored(psiFrom, psiTo, out error);
			if (canBeRestored == null || canBeRestored.Value)
			{
				// Called before ParentInfo is read below, because the key and file branches use
				// it.
				ArhiveSettings.SetChildsParent();

				bool isSettingsValue = true;
				try
				{
					// The existing paper trading folder is removed entirely, so the archived copy
					// replaces it instead of being merged with it.
					if (HelperFiles.IsDirectoryExist(ProductPathInfo.ProductPathInfo.PaperTradingDataPath))
					{
						// Moving the current directory elsewhere keeps the process from holding
						// open the folder that is about to be deleted.
						Directory.SetCurrentDirectory(ProductPathInfo.ProductPathInfo.ProductCommonApplicationDataPath);
						new DirectoryInfo(ProductPathInfo.ProductPathInfo.PaperTradingDataPath).Delete(true);
					}
				}
				catch (Exception ex)
				{
					string err = string.Format("(BrokerProfile) {0}", ex.Message);
					System.Diagnostics.Trace.TraceError(err);
					Log.Instance.Write(err, TypeLogMessage.Error, TypeOrderLogMessage.Last);
					// If the delete fails, none of the archived entries for this setting are
					// written.
					isSettingsValue = false;
				}

				if (isSettingsValue)
				{
					List<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList();
					foreach (SettingsInfoCollect psArh in psArhives)
					{
						// Checked once per entry; a cancel stops the loop and leaves the entries
						// already restored in place.
						if (progressProcess != null && !progressProcess.IsDoProgress())
							break;

						if (psArh.TypeData == TypeData.RegistryPath)
						{
							// The archived value is a suffix joined directly to the HKCU product
							// key, so it must carry its own leading backslash.
							string regPathRes = string.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, psArh.Value.ToString());
							SettingsManager.RestoreRegistryPath(regPathRes);
						}
						else if (psArh.TypeData == TypeData.RegistryKey)
						{
							// A key is written only when its parent is a registry path; an orphan
							// key is logged and skipped.
							if (psArh.ParentInfo != null && psArh.ParentInfo.TypeData == TypeData.RegistryPath)
							{
								SettingsManager.RestoreRegistryKey(
									string.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry,
									psArh.ParentInfo.Value.ToString()), psArh.Name,
									psArh.RegistryKeySubType, psArh.Value);
							}
							else
								Log.Instance.Write(string.Format("({0}) RegistryPath can not be found, RegistryKey ({1} - {2})", TypeSettings, psArh.Name, psArh.Value), TypeLogMessage.Error, TypeOrderLogMessage.Last);
						}
						else if (psArh.TypeData == TypeData.File)
						{
							if (psArh.ParentInfo != null)
							{
								string dstFile = string.Empty;

								// The profiles file always goes to its fixed location under
								// ProductApplicationDataPath, whatever its archived path.
								if (psArh.Value.ToString().Contains(@"TradingCenter\Profiles\brokers_profiles"))
								{
									dstFile = string.Format("{0}\\{1}", ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, @"TradingCenter\Profiles\brokers_profiles");
									if (SettingsManager.RestoreFile(psArh.Value.ToString(), arhiveName, dstFile, userSettings, TypeSettings))
									{
										try
										{
											// After a successful restore, a .bak copy is written
											// beside the file, overwriting any older one. A
											// failure here is only logged, and the restored file
											// is kept.
											File.Copy(dstFile, string.Format("{0}.bak", dstFile), true);
											BrineLia.FileHelper.GrantAccess(string.Format("{0}.bak", dstFile));
										}
										catch (Exception ex)
										{
											Log.Instance.Write(string.Format("({0}) Error copying file '{1}'", TypeSettings, dstFile), TypeLogMessage.Error, TypeOrderLogMessage.Last);
											System.Diagnostics.Trace.TraceError("({0}) {1}", TypeSettings, ex.Message);
										}
									}
								}
								else
								{
									// The parent folder's archived path is removed from the file's
									// path, and the rest is placed under PaperTradingDataPath. For
									// example, parent C:\P and file C:\P\acc\a.xml give
									// \acc\a.xml. Joined with the format's backslash this gives a
									// doubled separator, which the loop collapses.
									dstFile = string.Format("{0}\\{1}", ProductPathInfo.ProductPathInfo.PaperTradingDataPath, psArh.Value.ToString().Replace(psArh.ParentInfo.Value.ToString(), ""));
									while (dstFile.Contains(@"\\"))
										dstFile = dstFile.Replace(@"\\", @"\");
									// A file whose resolved path would fall outside the paper
									// trading folder, for example through "..", is logged and not
									// written.
									if (IsPathInsideFolder(ProductPathInfo.ProductPathInfo.PaperTradingDataPath, dstFile))
										SettingsManager.RestoreFile(psArh.Value.ToString(), arhiveName, dstFile, userSettings, TypeSettings);
									else
										Log.Instance.Write(string.Format("({0}) Path is outside of '{1}': '{2}'", TypeSettings, ProductPathInfo.ProductPathInfo.PaperTradingDataPath, psArh.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
								}
							}
							else
								Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, psArh.Value.ToString()), TypeLogMessage.Error, TypeOrderLogMessage.Last);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each problem adds one line to error, but only when RestoredErrorsHelper.Errors has a
		/// message for it; the result is still set to null when the message is missing.
		/// </summary>
		public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			StringBuilder sb = new StringBuilder();
			bool? res = psiFrom.BytePlatform == psiTo.BytePlatform;
			if (res != null && res.Value)
			{
				// Done here as well because CanBeRestored can be called on its own, before
				// Restore.
				ArhiveSettings.SetChildsParent();
				List<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList();
				if (!psArhives.Any(s => s.TypeData == TypeData.File && s.Value.ToString().Contains(@"TradingCenter\Profiles\brokers_profiles")))
				{
					if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotFile))
						sb.AppendLine(string.Format("{0}: {1}", Name, string.Format(RestoredErrorsHelper.Errors[TypeRestoredError.NotFile], "brokers_profiles")));
					res = null;
				}
				if (!psArhives.Any(s => s.TypeData == TypeData.RegistryPath))
				{
					if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsRegistry))
						sb.AppendLine(string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsRegistry]));
					res = null;
				}
			}
			else
			{
				if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform))
					sb.AppendLine(string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]));
			}
			// Trim drops the trailing newline left by the last AppendLine.
			error = sb.ToString().Trim();
			return res;
		}

		/// <summary>
		/// The base gets exactly one trailing separator so that a sibling folder such as C:\Paper2
		/// does not match C:\Paper. An empty base resolves to the current directory, the comparison
		/// ignores case, and any exception from GetFullPath gives false.
		/// </summary>
		private static bool IsPathInsideFolder(string baseFolder, string path)
		{
			try
			{
				string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion Methods
	}
}
