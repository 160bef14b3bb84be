/*
 * Collects and restores the ASCII file mappings kept by a COM storage object created from a fixed
 * CLSID. Collect asks that object for the mapped file list and packs the files into an archive
 * tree through SettingsManager. Restore writes each archived file back and, when a file write
 * reports false, updates that file's mapping through the same COM object. CanBeRestored answers an
 * archive holding skipped files with a warning and a null result, which Restore still accepts.
 * Restore then records an ASCII entry in the caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ProductPathInfo;
using BrineLia;

namespace OBRITIA.Settings
{
    /// <summary>
    /// Настройки ASCII
    /// </summary>
    public class Settings_ASCII : SettingsBase
    {
        public Settings_ASCII(string name, bool isCalcWeight = true)
            : base(TypeSettings.ASCII, name, isCalcWeight)
        { }

        public Settings_ASCII(string name, SettingsInfoCollect arhiveSettings)
            : base(TypeSettings.ASCII, name, arhiveSettings)
        { }

        /// <summary>
        /// Сбор данных c пользовательского компьютера
        /// </summary>
        /// <param name="userSettings"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess)
        {
            // By operator precedence, this returns null when userSettings is non-null and has no
            // InstrumentList entry, or whenever the portfolio file is missing. With a null list,
            // only the file check applies.
            if (userSettings != null && 
                !userSettings.Any(uS => uS.TypeCategory == OBRITIA.TypeCategory.InstrumentList) ||
                !HelperFiles.IsFileExist(ProductPathInfo.ProductPathInfo.PortfolioGDBFilePath))
                return null;

            // Each mapped path becomes a file entry; an empty list from GetASCIIMappingFiles
            // leaves nothing to collect, and the check below then returns null.
            var listFiles = GetASCIIMappingFiles().Select(s => new HelperFiles(TypeFiles.File, s)).ToList();
            var res = SettingsManager.InfoCollect(lRegs: null, lFiles: listFiles, typeSettings: TypeSettings,
                    progressProcess: progressProcess);

            // Both File and FileSkip entries count, so an archive made only of skipped files is
            // still returned.
            if (res.GetAllList().Any(l => l.TypeData == TypeData.File || l.TypeData == TypeData.FileSkip))
                return res;

            return null;
        }

        /// <summary>
        /// Востановление из архива
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="userSettings"></param>
        /// <param name="arhiveName"></param>
        /// <param name="progressProcess"></param>
        /// <returns></returns>
        public override void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess)
        {
            string error = string.Empty;
            var res = CanBeRestored(psiFrom, psiTo, out error);
            // Proceeds on true or null, and this class's CanBeRestored yields only those two
            // values.
            if (res == null || res.Value)
            {
                ArhiveSettings.SetChildsParent();
                var lst = ArhiveSettings.GetAllList().Where(l => l.TypeData == TypeData.File);
                bool isCreatedfiles;
                foreach (var l in lst)
                {
                    // When the progress object reports IsDoProgress as false, the loop stops;
                    // files already restored stay in place.
                    if (progressProcess != null && !progressProcess.IsDoProgress())
                        break;

                    isCreatedfiles = false;
                    if (!SettingsManager.RestoreFile(l.Value.ToString(), arhiveName, l.Name, userSettings, TypeSettings, out isCreatedfiles))
                    {
                        // Файл у пользователя, который был указан в реестре. На существующие файлы мапинг добавлен.
                        UpdateMappedFile(l.Value.ToString(), null);
                    }
                }
                // This entry is added even when the loop above was stopped early.
                userSettings.Add(new SettingsInfoCollect() { TypeSettings = TypeSettings.ASCII, Value = true });
            }
        }

        /// <summary>
        /// Очищаем ассоциации ASCII
        /// Using COM
        /// </summary>
        public static void ASCIIMappingClearAllSettings()
        {
            // Exceptions from creating or calling the COM object are traced and swallowed, so the
            // caller gets no sign of failure.
            try
            {
                var guidLocal = new Guid("6EF496B0-6370-4300-9FFE-E2632F9461D4");
                Type fbAsPortfolioStorageLocal = Type.GetTypeFromCLSID(guidLocal);
                var fbAsStorageLocal = (fbStorage.interop.IascStorage)Activator.CreateInstance(fbAsPortfolioStorageLocal);
                fbAsStorageLocal.Save(null, null);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("ASCIIMappingClearAllSettings {0}", exc.Message);
            }
        }

        /// <summary>
        /// Using COM
        /// </summary>
        /// <param name="oldFile"></param>
        /// <param name="newFile"></param>
        public static void UpdateMappedFile(string oldFile, string newFile)
        {
            // newFile may be null, as Restore passes it; failures are only traced, never rethrown.
            try
            {
                var guidLocal = new Guid("6EF496B0-6370-4300-9FFE-E2632F9461D4");
                Type fbAsPortfolioStorageLocal = Type.GetTypeFromCLSID(guidLocal);
                var fbAsStorageLocal = (fbStorage.interop.IascStorage)Activator.CreateInstance(fbAsPortfolioStorageLocal);
                fbAsStorageLocal.UpdateMappedFile(oldFile, newFile);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("UpdateMappedFile {0}", exc.Message);
            }
        }

        /// <summary>
        /// Using COM
        /// </summary>
        /// <returns></returns>
        public static string[] GetASCIIMappingFiles()
        {
            object res = null;
            try
            {
                var guidLocal = new Guid("6EF496B0-6370-4300-9FFE-E2632F9461D4");
                Type fbAsPortfolioStorageLocal = Type.GetTypeFromCLSID(guidLocal);
                var fbAsStorageLocal = (fbStorage.interop.IascStorage)Activator.CreateInstance(fbAsPortfolioStorageLocal);
                // The list comes back through an object out parameter. If creation or the call
                // throws, res stays null and an empty array is returned, so Collect sees no files.
                fbAsStorageLocal.EnumMappedFiles(0, out res);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("GetASCIIMappingFiles {0}", exc.Message);
            }
            if (res == null)
                res = new string[0];

            return (string[])res;
        }

        /// <summary>
        /// Нельзя восстановить если в архиве есть привыязки файлов
        /// </summary>
        /// <param name="psiFrom"></param>
        /// <param name="psiTo"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error)
        {
            // Only FileSkip entries matter. They yield null, with the ASCIIFilesSkip message
            // prefixed by Name when that message is registered; otherwise the result is true.
            ArhiveSettings.SetChildsParent();
            error = string.Empty;
            if (ArhiveSettings.GetAllList().Any(l => l.TypeData == TypeData.FileSkip))
            {
                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.ASCIIFilesSkip))
                    error = string.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.ASCIIFilesSkip]);
                return null;
            }
            return true;
        }
    }
}
