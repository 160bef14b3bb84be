namespace OBRITIA
{
    /// <summary>Kinds of settings (Settings_* classes); numbers travel on command lines (/restutil:, /types:).</summary>
    public enum TypeSettings : uint
    {
        Registry = 1,
        RegistryPlatform,
        HotKeys,
        Comissions,
        ATM,
        FeedBack,
        RobustnessSettings,
        CASSettings,
        DataCollectSettings,
        InstrumentList,
        InstrumentDictionary,
        InstrumentData,
        ASCII,
        ASCIIExpScheduler,
        Studies,
        OPTHistory,
        DataFeeds,
        BrokerProfile,
        EmailAlert,
        AddOns,
        CustomResolutions,
        Folder,
        WheelNavigation
    }

    /// <summary>Kinds of nodes of the archive tree and of user choices (SettingsInfoCollect.TypeData); numbers travel on /typedata:.</summary>
    public enum TypeData : uint
    {
        Info = 1,
        File,
        FileSkip,
        FileReplace,
        PathFiles,
        RegistryKey,
        RegistryPath,
        CreateBackup,
        CreateBackupPath,
        RunApp,
        DatabasePath,
        OPTDataPath,
        EmptyCache,
        EmptyStorage,
        PersonalInfo,
        CheckUser
    }

    /// <summary>Categories of the backup/restore tree; numbers travel on /types: and in .schd/.sts files.</summary>
    public enum TypeCategory : uint
    {
        None = 0,
        Applicationsettings,
        InstrumentList,
        InstrumentData,
        ASCIIExpScheduler,
        Studies,
        OPTHistory,
        PrivateAuthenticationData,
        DataFeedSettings,
        BrokerProfiles,
        EmailAlerts,
        AddOns,
        CustomResolutions,
        Folder
    }

    /// <summary>Progress and question texts SettingsManager asks its caller for.</summary>
    public enum MsgTypeSource
    {
        MessageNotFound,
        WaitCalculatingArchiveSize,
        NotSpaceOnDrive,
        ErrorFileNotSpaceOnDrive,
        Mb,
        CollectInfo,
        File,
        ArchiveVersion,
        ArchiveCreated,
        CurrentProduct,
        DeleteTempFiles,
        RunningBackup,
        CreateBackup,
        Restore,
        UpdatingAppDatabases,
        DataUpdaterStarted,
        ClearingASCIIData,
        QuestAlreadyFileReplace
    }

    /// <summary>Reasons a category can not (fully) be restored (RestoredErrorsHelper.Errors keys).</summary>
    public enum TypeRestoredError
    {
        Platform,
        PlatformProduct,
        MCVersionMinimal,
        NotFile,
        NotSettingsRegistry,
        NotSettingsInstrumentDataBase,
        NotSettingsDictionaty,
        NotSettingsDataDataBase,
        NothingRestore,
        ASCIIFilesSkip
    }

    /// <summary>What a HelperFiles names: one file or a folder of files.</summary>
    public enum TypeFiles
    {
        File,
        Path
    }

    public enum TypeLogMessage
    {
        Info,
        Warning,
        Error
    }

    /// <summary>Where Log.Write puts a line: before or after the lines written so far.</summary>
    public enum TypeOrderLogMessage
    {
        First,
        Last
    }

    public enum TypeWeight
    {
        Byte,
        KByte,
        MByte
    }
}
