/*
 * Backs up and restores the AlertFactory registry subtree under the product's HKCU key. Collect
 * includes the subtree only when the key exists, and returns the result only when it has children.
 * CanBeRestored never returns false: it gives null with an error message when the archive has no
 * registry path, and true otherwise, with no platform check. Restore therefore always proceeds. It
 * recreates each archived registry path and writes each registry key under its parent path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBRITIA.Settings
{
	public class Settings_EmailAlert : SettingsBase
	{
		#region Constructors (2)

		public Settings_EmailAlert(string name, bool isCalcWeight = true)
			: base(TypeSettings.EmailAlert, name, isCalcWeight)
		{
		}

		public Settings_EmailAlert(string name, SettingsInfoCollect arhiveSettings)
			: base(TypeSettings.EmailAlert, name, arhiveSettings)
		{
		}

		#endregion Constructors

		#region Methods (4)

		// Public Methods (4) 

		public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
		{
			string regPath = string.Format(@"{0}\AlertFactory", ProductPathInfo.ProductPathInfo.HKCUProductRegistry);
			// Starts empty and receives the AlertFactory key only if that key exists.
			List<HelperRegistry> helperRegestries = new List<HelperRegistry>();

			string error = string.Empty;
			// A null result means the key is missing; error holds the reason, which is logged as a
			// warning.
			if (HelperRegistry.GetKeyByPath(regPath, out error) == null)
				Log.Instance.Write(string.Format("({0}) {1}", TypeSettings, error), TypeLogMessage.Warning, TypeOrderLogMessage.Last);
			else
				helperRegestries.Add(new HelperRegistry(regPath));

			// When the key is missing, InfoCollect is never called and null is returned.
			if (helperRegestries.Any())
			{
				SettingsInfoCollect psRes = SettingsManager.InfoCollect(helperRegestries, null, TypeSettings, null, null, progressProcess);
				if (psRes.ChildrenInfo != null && psRes.ChildrenInfo.Any())
					return psRes;
			}
			return null;
		}

		public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
		{
			string error;
			bool? canBeRestored = CanBeRestored(psiFrom, psiTo, out error);
			if (canBeRestored == null || canBeRestored.Value)
			{
				// Links the children to their parents before the loop, so ParentInfo can be used
				// to find each key's path.
				ArhiveSettings.SetChildsParent();
				List<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList();
				foreach (SettingsInfoCollect psArh in psArhives)
				{
					// A cancel stops the loop; entries already written stay in place.
					if (progressProcess != null && !progressProcess.IsDoProgress())
						break;

					if (psArh.TypeData == TypeData.RegistryPath)
					{
						// The stored value is a suffix appended directly to the HKCU product key.
						SettingsManager.RestoreRegistryPath(string.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry, psArh.Value.ToString()));
					}
					else if (psArh.TypeData == TypeData.RegistryKey)
					{
						// Keys without a registry-path parent are logged as errors and skipped;
						// entries of any other type are ignored.
						if (psArh.ParentInfo != null && psArh.ParentInfo.TypeData == TypeData.RegistryPath)
							SettingsManager.RestoreRegistryKey(
								string.Format("{0}{1}", ProductPathInfo.ProductPathInfo.HKCUProductRegistry,
								psArh.ParentInfo.Value.ToString()), psArh.Name,
								psArh.RegistryKeySubType, psArh.Value);
						else
							Log.Instance.Write(string.Format("({0}) RegistryPath can not be found, RegistryKey ({1} - {2})", TypeSettings, psArh.Name, psArh.Value), TypeLogMessage.Error, TypeOrderLogMessage.Last);
					}
				}
			}
		}

		public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
		{
			error = string.Empty;
			bool? res = true;
			ArhiveSettings.SetChildsParent();
			List<SettingsInfoCollect> psArhives = ArhiveSettings.GetAllList();
			// An archive without any registry path gives null, not false, so Restore still runs.
			if (!psArhives.Any(s => s.TypeData == TypeData.RegistryPath))
			{
				if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsRegistry))
					error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsRegistry]);
				res = null;
			}
			return res;
		}

		#endregion Methods
	}
}
