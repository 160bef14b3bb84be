using System.Collections.Generic;
using System.Linq;

namespace OBRITIA.Settings
{
    /// <summary>
    /// The product's registry settings (HKCU product key, the stop lists of Settings_Registry) as one platform wrote them:
    /// restored only onto the same 32/64-bit platform.
    /// </summary>
    public class Settings_RegistryPlatform : Settings_Registry
    {
        public Settings_RegistryPlatform(string name, bool isCalcWeight = true)
            : base(name, false)
        {
            TypeSettings = TypeSettings.RegistryPlatform;
            if (isCalcWeight)
            {
                Weight = -1;
                WeightCompress = -1;
                ThreadGetWeight();
            }
        }

        public Settings_RegistryPlatform(string name, SettingsInfoCollect arhiveSettings)
            : base(name, arhiveSettings)
        {
            TypeSettings = TypeSettings.RegistryPlatform;
        }

        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            SettingsInfoCollect info = base.Collect(userSettings, progressProcess);
            if (info != null)
                foreach (SettingsInfoCollect item in info.GetAllList())
                    item.TypeSettings = TypeSettings.RegistryPlatform;
            return info;
        }

        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            if (psiFrom.BytePlatform != psiTo.BytePlatform)
            {
                error = RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.Platform)
                    ? string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.Platform]) : string.Empty;
                return false;
            }
            return base.CanBeRestored(psiFrom, psiTo, out error);
        }
    }
}
