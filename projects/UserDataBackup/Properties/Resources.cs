using System.Globalization;
using System.Resources;

namespace UserDataBackup.Properties
{
    /// <summary>Strongly typed access to Properties/Resources.resx (the texts of the backup program).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("UserDataBackup.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ASCII
        {
            get { return ResourceManager.GetString("ASCII", resourceCulture); }
        }

        internal static string ASCIIExportScheduler
        {
            get { return ResourceManager.GetString("ASCIIExportScheduler", resourceCulture); }
        }

        internal static string ASCIIExportSchedulerDesc
        {
            get { return ResourceManager.GetString("ASCIIExportSchedulerDesc", resourceCulture); }
        }

        internal static string ATMSettings
        {
            get { return ResourceManager.GetString("ATMSettings", resourceCulture); }
        }

        internal static string AddOns
        {
            get { return ResourceManager.GetString("AddOns", resourceCulture); }
        }

        internal static string AddOnsDesc
        {
            get { return ResourceManager.GetString("AddOnsDesc", resourceCulture); }
        }

        internal static string AppSettings
        {
            get { return ResourceManager.GetString("AppSettings", resourceCulture); }
        }

        internal static string AppSettingsDesc
        {
            get { return ResourceManager.GetString("AppSettingsDesc", resourceCulture); }
        }

        internal static string ArchiveCreated
        {
            get { return ResourceManager.GetString("ArchiveCreated", resourceCulture); }
        }

        internal static string ArchiveVersion
        {
            get { return ResourceManager.GetString("ArchiveVersion", resourceCulture); }
        }

        internal static string BackupCompletedError
        {
            get { return ResourceManager.GetString("BackupCompletedError", resourceCulture); }
        }

        internal static string BackupCompletedPersonalInfo
        {
            get { return ResourceManager.GetString("BackupCompletedPersonalInfo", resourceCulture); }
        }

        internal static string BackupCompletedSuccess
        {
            get { return ResourceManager.GetString("BackupCompletedSuccess", resourceCulture); }
        }

        internal static string BackupCompletedWarning
        {
            get { return ResourceManager.GetString("BackupCompletedWarning", resourceCulture); }
        }

        internal static string BrokerProfiles
        {
            get { return ResourceManager.GetString("BrokerProfiles", resourceCulture); }
        }

        internal static string BrokerProfilesDesc
        {
            get { return ResourceManager.GetString("BrokerProfilesDesc", resourceCulture); }
        }

        internal static string CAS
        {
            get { return ResourceManager.GetString("CAS", resourceCulture); }
        }

        internal static string CannotBeFound
        {
            get { return ResourceManager.GetString("CannotBeFound", resourceCulture); }
        }

        internal static string Comissions
        {
            get { return ResourceManager.GetString("Comissions", resourceCulture); }
        }

        internal static string CurrentProduct
        {
            get { return ResourceManager.GetString("CurrentProduct", resourceCulture); }
        }

        internal static string CustomResolutions
        {
            get { return ResourceManager.GetString("CustomResolutions", resourceCulture); }
        }

        internal static string CustomResolutionsDesc
        {
            get { return ResourceManager.GetString("CustomResolutionsDesc", resourceCulture); }
        }

        internal static string DataCollectSettings
        {
            get { return ResourceManager.GetString("DataCollectSettings", resourceCulture); }
        }

        internal static string DataFeed
        {
            get { return ResourceManager.GetString("DataFeed", resourceCulture); }
        }

        internal static string DataFeedDesc
        {
            get { return ResourceManager.GetString("DataFeedDesc", resourceCulture); }
        }

        internal static string Desktop
        {
            get { return ResourceManager.GetString("Desktop", resourceCulture); }
        }

        internal static string Dictionary
        {
            get { return ResourceManager.GetString("Dictionary", resourceCulture); }
        }

        internal static string EmailAlert
        {
            get { return ResourceManager.GetString("EmailAlert", resourceCulture); }
        }

        internal static string EmailAlertDesc
        {
            get { return ResourceManager.GetString("EmailAlertDesc", resourceCulture); }
        }

        internal static string ErrorParameter
        {
            get { return ResourceManager.GetString("ErrorParameter", resourceCulture); }
        }

        internal static string FeedBack
        {
            get { return ResourceManager.GetString("FeedBack", resourceCulture); }
        }

        internal static string Hide
        {
            get { return ResourceManager.GetString("Hide", resourceCulture); }
        }

        internal static string HotKeys
        {
            get { return ResourceManager.GetString("HotKeys", resourceCulture); }
        }

        internal static string InfoBackup
        {
            get { return ResourceManager.GetString("InfoBackup", resourceCulture); }
        }

        internal static string InfoUserFolders
        {
            get { return ResourceManager.GetString("InfoUserFolders", resourceCulture); }
        }

        internal static string Instrument
        {
            get { return ResourceManager.GetString("Instrument", resourceCulture); }
        }

        internal static string InstrumentData
        {
            get { return ResourceManager.GetString("InstrumentData", resourceCulture); }
        }

        internal static string InstrumentDataDesc
        {
            get { return ResourceManager.GetString("InstrumentDataDesc", resourceCulture); }
        }

        internal static string InstrumentDesc
        {
            get { return ResourceManager.GetString("InstrumentDesc", resourceCulture); }
        }

        internal static string MB
        {
            get { return ResourceManager.GetString("MB", resourceCulture); }
        }

        internal static string MessageErrorRun
        {
            get { return ResourceManager.GetString("MessageErrorRun", resourceCulture); }
        }

        internal static string MessageErrorRun2
        {
            get { return ResourceManager.GetString("MessageErrorRun2", resourceCulture); }
        }

        internal static string MessageErrorRun3
        {
            get { return ResourceManager.GetString("MessageErrorRun3", resourceCulture); }
        }

        internal static string MsgBackupUser
        {
            get { return ResourceManager.GetString("MsgBackupUser", resourceCulture); }
        }

        internal static string MsgDirectoryContained
        {
            get { return ResourceManager.GetString("MsgDirectoryContained", resourceCulture); }
        }

        internal static string MsgDirectoryReplaceQuestion
        {
            get { return ResourceManager.GetString("MsgDirectoryReplaceQuestion", resourceCulture); }
        }

        internal static string MsgDirectoryUsed
        {
            get { return ResourceManager.GetString("MsgDirectoryUsed", resourceCulture); }
        }

        internal static string MsgTypeCollectInfo
        {
            get { return ResourceManager.GetString("MsgTypeCollectInfo", resourceCulture); }
        }

        internal static string MsgTypeDeleteTempFiles
        {
            get { return ResourceManager.GetString("MsgTypeDeleteTempFiles", resourceCulture); }
        }

        internal static string MsgTypeErrorFileNotSpaceOnDrive
        {
            get { return ResourceManager.GetString("MsgTypeErrorFileNotSpaceOnDrive", resourceCulture); }
        }

        internal static string MsgTypeFile
        {
            get { return ResourceManager.GetString("MsgTypeFile", resourceCulture); }
        }

        internal static string MsgTypeMessageNotFound
        {
            get { return ResourceManager.GetString("MsgTypeMessageNotFound", resourceCulture); }
        }

        internal static string MsgTypeNotSpaceOnDrive
        {
            get { return ResourceManager.GetString("MsgTypeNotSpaceOnDrive", resourceCulture); }
        }

        internal static string MsgTypeWaitCalculatingArchiveSize
        {
            get { return ResourceManager.GetString("MsgTypeWaitCalculatingArchiveSize", resourceCulture); }
        }

        internal static string MyDocuments
        {
            get { return ResourceManager.GetString("MyDocuments", resourceCulture); }
        }

        internal static string OPTHistory
        {
            get { return ResourceManager.GetString("OPTHistory", resourceCulture); }
        }

        internal static string OPTHistoryDesc
        {
            get { return ResourceManager.GetString("OPTHistoryDesc", resourceCulture); }
        }

        internal static string PersonalInfoQuestion
        {
            get { return ResourceManager.GetString("PersonalInfoQuestion", resourceCulture); }
        }

        internal static string PrivateData
        {
            get { return ResourceManager.GetString("PrivateData", resourceCulture); }
        }

        internal static string PrivateDataDesc
        {
            get { return ResourceManager.GetString("PrivateDataDesc", resourceCulture); }
        }

        internal static string QuoteCancelBackup
        {
            get { return ResourceManager.GetString("QuoteCancelBackup", resourceCulture); }
        }

        internal static string Registry
        {
            get { return ResourceManager.GetString("Registry", resourceCulture); }
        }

        internal static string Robustness
        {
            get { return ResourceManager.GetString("Robustness", resourceCulture); }
        }

        internal static string Schedule
        {
            get { return ResourceManager.GetString("Schedule", resourceCulture); }
        }

        internal static string Scheduler
        {
            get { return ResourceManager.GetString("Scheduler", resourceCulture); }
        }

        internal static string Show
        {
            get { return ResourceManager.GetString("Show", resourceCulture); }
        }

        internal static string Studies
        {
            get { return ResourceManager.GetString("Studies", resourceCulture); }
        }

        internal static string StudiesDesc
        {
            get { return ResourceManager.GetString("StudiesDesc", resourceCulture); }
        }

        internal static string StudiesRONotBacked
        {
            get { return ResourceManager.GetString("StudiesRONotBacked", resourceCulture); }
        }

        internal static string TitleBackup
        {
            get { return ResourceManager.GetString("TitleBackup", resourceCulture); }
        }

        internal static string TitleProgressBackup
        {
            get { return ResourceManager.GetString("TitleProgressBackup", resourceCulture); }
        }

        internal static string ViewBackupOptions
        {
            get { return ResourceManager.GetString("ViewBackupOptions", resourceCulture); }
        }
    }
}
