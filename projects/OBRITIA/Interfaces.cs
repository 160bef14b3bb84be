using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using WPFControls;

namespace OBRITIA
{
    /// <summary>One kind of settings: collects itself into the archive tree and restores itself from it.</summary>
    public interface ISettings : INotifyPropertyChanged, IDisposable
    {
        TypeSettings TypeSettings { get; set; }
        string Name { get; set; }
        int Order { get; set; }
        double Weight { get; set; }
        double WeightCompress { get; set; }
        SettingsInfoCollect ArhiveSettings { get; set; }

        SettingsInfoCollect Collect(List<SettingsInfoCollect> userSettings, IProgressProcess progressProcess);
        void Restore(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, List<SettingsInfoCollect> userSettings, string arhiveName, IProgressProcess progressProcess);
        bool? CanBeRestored(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, out string error);
        void GetWeight(out double weight, out double weightCompress, SettingsInfoCollect info = null, Dictionary<string, double> percentCompression = null);
        bool GetIsFileCriticalError(string fileName);
    }

    /// <summary>A node of the backup/restore category tree.</summary>
    public interface ISettingsCategory : INotifyPropertyChanged, IDisposable
    {
        string Name { get; set; }
        string Description { get; set; }
        int Order { get; set; }
        TypeCategory TypeCategory { get; set; }
        bool? IsSelected { get; set; }
        bool IsEnabled { get; set; }
        bool IsDeleted { get; set; }
        ISettingsCategory Parent { get; set; }
        List<ISettingsCategory> Children { get; set; }
        List<ISettings> LSettings { get; set; }
        double Weight { get; }
        bool? CanBeRestored { get; set; }
        string CanBeRestoredText { get; set; }
        string CanBeRestoredToolTip { get; set; }

        void AddChild(ISettingsCategory sCategory);
        void AddSettings(ISettings settings);
        bool Compare(ISettingsCategory category);
        string GetSettingsByFormat();
    }

    /// <summary>The caller of a backup or restore run: progress state, questions to the user, the end report.</summary>
    public interface IProgressProcess
    {
        bool IsViewProgress { get; set; }
        string TitleProgress { get; }
        Stream IconProgress { get; }
        string Message { get; set; }
        ICommand CancelProgressCommand { get; }

        bool IsDoProgress();
        bool IsQuietMode();
        CustomMessageBoxResult UserRequest(string Message, string Title, CustomMessageBoxButtons button = CustomMessageBoxButtons.OK, CustomMessageBoxImage img = CustomMessageBoxImage.None);
        void Finished(bool? isSuccess, bool isJob, Dictionary<TypeData, object> lSettings = null);
    }
}
