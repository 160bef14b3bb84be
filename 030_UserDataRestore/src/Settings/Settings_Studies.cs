/*
 * Backs up studies by having a utility executable in the product folder export them to a temp
 * file, and restores that file together with the tml templates from the application data folder.
 * The lowercased product name picks the variant. Names containing "net" use a .pln export and an
 * automatic import on restore. Others get a .pla file, produced through a generated XML action
 * list and left for manual import. Collect records the exported file in _tempFile, which
 * GetIsFileCriticalError compares against and Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ProductPathInfo;

namespace OBRITIA.Settings
{
	/// <summary>
	/// Saved studies
	/// </summary>
	public class Settings_Studies : SettingsBase
	{
		#region [Public] Static Properties

		/// <summary>
		/// Name of exsists temp file
		/// </summary>
		public static string NameFilePla { get;set; }

		/// <summary>
		/// Standard name of temp file
		/// </summary>
		public static string NameStudyFile
		{
			get
			{
				// The check runs on the lowercased product name, so any casing of "net" selects
				// the .pln name; every other product gets the .pla name.
				if (!ProductPathInfo.ProductPathInfo.ProductName.ToLowerInvariant().Contains("net"))
					return "StudiesBackupStd.pla";
				return "StudiesBackupNet.pln";
			}
		}

		#endregion [Public] Static Properties

		#region [Private] Fields

		/// <summary>
		/// Path of the studies file exported by the last Collect; empty until then.
		/// </summary>
		private string _tempFile = string.Empty;

		#endregion [Private] Fields

		#region [Ctor]

		/// <summary>
		/// .Ctor
		/// </summary>
		public Settings_Studies(string name, bool isCalcWeight = true)
			: base(OBRITIA.TypeSettings.Studies, name, isCalcWeight)
		{
		}

		/// <summary>
		/// .Ctor
		/// </summary>
		public Settings_Studies(string name, SettingsInfoCollect arhiveSettings)
			: base(OBRITIA.TypeSettings.Studies, name, arhiveSettings)
		{
		}

		#endregion [Ctor]

		#region [Public] Methods

		/// <summary>
		/// Collect information of studies
		/// </summary>
		/// <param name="userSettings"></param>
		/// <param name="progressProcess"></param>
		/// <returns></returns>
		public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
		{
			string fileName;
			bool isGetStudies = false;
			// Both generators return false and an empty name on failure. Collect then returns
			// null, so the studies are left out of the backup.
			if (ProductPathInfo.ProductPathInfo.ProductName.ToLowerInvariant().Contains("net"))
			{
				isGetStudies = GetFileStudiesNet(out fileName);
			}
			else
			{
				isGetStudies = GetFileStudiesStd(out fileName);
			}
			if (!isGetStudies)
				return null;

			_tempFile = fileName;

			// Besides the exported file, the application data folder is scanned only for files
			// with the tml extension.
			var hs = new List<HelperFiles>
			         {
			         	new HelperFiles(TypeFiles.File, fileName),
			         	// templates
			         	new HelperFiles(TypeFiles.Path, ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, new[] { "tml" })
			         };
			SettingsInfoCollect sinfo = SettingsManager.InfoCollect(null, hs, TypeSettings, null, null, progressProcess);

			// If neither the export nor the templates yield a File entry, nothing is backed up.
			if (sinfo.GetAllList().Any(s => s.TypeData == TypeData.File))
				return sinfo;
			return null;
		}


		/// <summary>
		/// Is an error on the file critical
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public override bool GetIsFileCriticalError(string fileName)
		{
			// Only the exported studies file counts as critical; a failure on any template file
			// does not. Before Collect runs, _tempFile is empty and only an empty name matches.
			bool flag = fileName == _tempFile;
			if (flag)
				return true;
			return false;
		}

		/// <summary>
		/// Restore
		/// </summary>
		/// <param name="psiFrom"></param>
		/// <param name="psiTo"></param>
		/// <param name="userSettings"></param>
		/// <param name="arhiveName"></param>
		/// <param name="progressProcess"></param>
		public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName,
			IProgressProcess progressProcess)
		{
			string e;
			bool? can = CanBeRestored(psiFrom, psiTo, out e);
			// CanBeRestored here never returns null, so the loop runs only when both platforms are
			// equal.
			if (!can.HasValue || can.Value)
			{
				ArhiveSettings.SetChildsParent();
				List<SettingsInfoCollect> lSets = ArhiveSettings.GetAllList();
				// restore file by file
				foreach (SettingsInfoCollect sic in lSets)
				{
					// Cancellation is checked before every entry, including entries that are not
					// files.
					if (progressProcess != null && !progressProcess.IsDoProgress()) break;
					if (sic.TypeData == TypeData.File)
					{
						// root path info
						if (sic.ParentInfo != null)
						{
							// The studies file is recognised by this machine's NameStudyFile. A
							// .pla file in the archive is therefore skipped when the product name
							// contains "net", and a .pln file is skipped otherwise.
							if (sic.Value.ToString().Contains(NameStudyFile))
							{
								// The restored copy goes to the user's Personal folder. Its name
								// is built from the current day, month, year, hour and minute
								// without zero padding, and it takes the extension after the first
								// dot of NameStudyFile, pla or pln.
								string temp = Path.Combine(HelperFiles.GetPathByVirtualName(Environment.SpecialFolder.Personal),
														   string.Format("StudiesRestored-{0}_{1}_{2}-{3}_{4}.{5}",
																		 DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year,
																		 DateTime.Now.Hour, DateTime.Now.Minute, NameStudyFile.Split(new[] { '.' })[1]));
								if (SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName, temp, userSettings, TypeSettings, true, true))
								{
									// For a "net" product the utility imports the file with
									// /import, and the copy is deleted once it exits. If starting
									// the utility throws, the error is logged and the copy stays.
									if (ProductPathInfo.ProductPathInfo.ProductName.ToLowerInvariant().Contains("net"))
									{
										try
										{
											var p = new Process
											        {
											        	// ReSharper disable AssignNullToNotNullAttribute
											        	StartInfo = new ProcessStartInfo
											        	            {
											        	            	FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "SEFUtility.exe"),
																		Arguments = string.Format("/import /path:\"{0}\"", temp),
																		UseShellExecute = false,
																		CreateNoWindow = true
											        	            }
											        	// ReSharper restore AssignNullToNotNullAttribute
											        };
											p.Start();
											p.WaitForExit();
											HelperFiles.DeleteFile(temp);
										}
										catch (Exception ex)
										{
											var msg = string.Format("({0}) Error starting SEFUtility.exe - {1}", TypeSettings, ex.Message);
											Log.Instance.Write(msg, TypeLogMessage.Error, TypeOrderLogMessage.Last);
											Trace.TraceError(msg);
										}
									}
									else
									{
										// Other products keep the restored file and publish its
										// path in the static NameFilePla; the log asks the user to
										// import it by hand.
										NameFilePla = temp;
										// ReSharper disable PossibleNullReferenceException
										Log.Instance.Write(
											string.Format("({0}) File '{1}' was restored successfully. Please import the file manually to have the studies restored.",
														  TypeSettings, temp), TypeLogMessage.Info, TypeOrderLogMessage.Last);
										// ReSharper restore PossibleNullReferenceException
									}
								}
							}
							else if (sic.Value.ToString().ToLowerInvariant().Contains(".tml") // templates (*.tml) from templates folder (ProductApplicationDataPath)
									 && sic.ParentInfo != null)
							{
								// correct path
								SettingsInfoCollect cor = sic.ParentInfo;
								// Climbs from the file's parent for as long as the next ancestor
								// is a PathFiles entry, stopping at the topmost folder of that
								// chain. For example, if that folder's value is D:\Old\Data and
								// the file is D:\Old\Data\sub\a.tml, the file goes to
								// ProductApplicationDataPath followed by \sub\a.tml.
								while (cor.ParentInfo != null)
								{
									if (cor.ParentInfo.TypeData == TypeData.PathFiles)
										cor = cor.ParentInfo;
									else
										break;
								}
								string newpath = sic.Value.ToString()
									.Replace(cor.Value.ToString(), ProductPathInfo.ProductPathInfo.ProductApplicationDataPath);
								// The RestoreFile result is not checked, so this method reports no
								// failure for a template itself.
								SettingsManager.RestoreFile(sic.Value.ToString(), arhiveName, newpath, userSettings, TypeSettings, true, true);
							}
						}
						else
						{
							// Files without parent info cannot be placed and are only logged.
							Log.Instance.Write(string.Format("({0}) Path info can not be found '{1}'", TypeSettings, sic.Value),
							                   TypeLogMessage.Error,
							                   TypeOrderLogMessage.Last);
						}
					}
				}
			}
		}

		/// <summary>
		/// Generate standart file
		/// </summary>
		/// <returns></returns>
		public bool GetFileStudiesStd(out string file)
		{
			// The action list asks the utility to export to the temp file path, which is inserted
			// into the Value attribute as it is.
			string n = NameStudyFile;
			file = HelperFiles.GetTempFileByName(n);
			var sb = new StringBuilder();
			sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.AppendLine("<ActionsList>");
			sb.AppendLine("<Action Type=\"Export\" Sequence=\"1\" >");
			sb.AppendLine(string.Format("<ActionParameter Name=\"Destination\" Value=\"{0}\" />", file));
			sb.AppendLine("<ActionParameter Name=\"Flags\" Value=\"0\" />");
			sb.AppendLine("</Action>");
			sb.AppendLine("</ActionsList>");

			// CreateTextTempFile writes the action list as StudiesConfig.xml. On failure, the text
			// left in temp is logged as the error message.
			string temp;
			// temp dir
			if (HelperFiles.CreateTextTempFile("StudiesConfig.xml", sb.ToString(), out temp))
			{
				try
				{
					// The utility gets only the quoted config path and runs with no window. This
					// method blocks until it exits, then deletes the config.
					var proc = new Process
					           {
					           	// ReSharper disable AssignNullToNotNullAttribute
					           	StartInfo = new ProcessStartInfo
					           	            {
					           	            	FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "SEFUtility.exe"),
					           	            	Arguments = string.Format("\"{0}\"", temp),
					           	            	UseShellExecute = false,
					           	            	CreateNoWindow = true
					           	            }
					           	// ReSharper restore AssignNullToNotNullAttribute
					           };
					proc.Start();
					proc.WaitForExit();
					HelperFiles.DeleteFile(temp);
					// Success depends only on the export file existing afterwards, not on the
					// utility's exit code.
					if (HelperFiles.IsFileExist(file))
						return true;
				}
				catch (Exception ex)
				{
					// ReSharper disable PossibleNullReferenceException
					var msg = string.Format("({0}) {1}", TypeSettings, ex.Message);
					// ReSharper restore PossibleNullReferenceException
					Log.Instance.Write(msg, TypeLogMessage.Error, TypeOrderLogMessage.Last);
					Trace.TraceError(msg);
				}
			}
			else
			{
				// ReSharper disable PossibleNullReferenceException
				Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, temp), TypeLogMessage.Error, TypeOrderLogMessage.Last);
				// ReSharper restore PossibleNullReferenceException
			}
			// Every failure path ends here: the failed export is logged and the caller gets an
			// empty name and false.
			Log.Instance.Write(string.Format("({0}) File '{1}' cannot be created.", TypeSettings, file), TypeLogMessage.Error,
			                   TypeOrderLogMessage.Last);
			file = "";
			return false;
		}

		/// <summary>
		/// Generate net file
		/// </summary>
		/// <returns></returns>
		public bool GetFileStudiesNet(out string file)
		{
			string n = NameStudyFile;
			// The utility is told with /export to write to the temp path that GetTempFileByName
			// gives for the .pln name.
			file = HelperFiles.GetTempFileByName(n);
			try
			{
				var proc = new Process
				           {
				           	// ReSharper disable AssignNullToNotNullAttribute
				           	StartInfo = new ProcessStartInfo
				           	            {
				           	            	FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "SEFUtility.exe"),
				           	            	Arguments = string.Format("/export /path:\"{0}\"", file),
				           	            	UseShellExecute = false,
				           	            	CreateNoWindow = true
				           	            }
				           	// ReSharper restore AssignNullToNotNullAttribute
				           };
				proc.Start();
				proc.WaitForExit();
				if (HelperFiles.IsFileExist(file))
				{
					// Unlike the standard variant, this method records _tempFile itself on
					// success; Collect then sets it again to the same path.
					_tempFile = file;
					return true;
				}
			}
			catch (Exception ex)
			{
				// ReSharper disable PossibleNullReferenceException
				var msg = string.Format("({0}) {1}", TypeSettings, ex.Message);
				// ReSharper restore PossibleNullReferenceException
				Log.Instance.Write(msg, TypeLogMessage.Error, TypeOrderLogMessage.Last);
				Trace.TraceError(msg);
			}
			// An exception and a missing output file both end with an empty name and false.
			file = "";
			return false;
		}

		/// <summary>
		/// Can be restored to other hardware
		/// </summary>
		/// <param name="psiFrom"></param>
		/// <param name="psiTo"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			error = string.Empty;
			// The error text is added only when RestoredErrorsHelper has a message for
			// TypeRestoredError.PlatformProduct; the result itself depends only on the two
			// platforms.
			if (psiFrom.Platform != psiTo.Platform
				&& RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.PlatformProduct))
				error += string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.PlatformProduct]);
			return psiFrom.Platform == psiTo.Platform;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public override void Dispose()
		{
			// The studies file exported by Collect is deleted before the base class stops the
			// weight thread.
			if (!string.IsNullOrWhiteSpace(_tempFile))
				HelperFiles.DeleteFile(_tempFile);
			base.Dispose();
		}
		#endregion [Public] Methods
	}
}
