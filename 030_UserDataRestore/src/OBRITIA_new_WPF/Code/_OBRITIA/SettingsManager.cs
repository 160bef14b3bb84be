/*
 * Backs up selected settings categories into a package archive and restores them from it,
 * reporting progress through counters and messages that a bound view can observe. CollectSettings
 * checks free space, then runs each selected item's Collect on a worker thread. The static
 * Collect* helpers build the SettingsInfoCollect tree of registry keys, registry values, folders
 * and files that this produces. The files in that tree are packed with ZipFileAdd, and a
 * product-info file and a log are added at the root. RestoreSettings can first start an external
 * backup, then calls each item's Restore, which relies on the static RestoreFile, RestoreRegistry*
 * and SearchPart helpers. The shared Log instance is cleared at the start and end of each run, and
 * its error count decides whether each category is reported as successful.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ASCIIExportScheduler;
using Microsoft.Win32;
using PositionsProvider;
using BrineLia;
using SimplesNetWpf.Package;
using OBRITIA.Settings;
using WPFControls;

namespace OBRITIA
{
    public class SettingsManager : Notify
    {
        public static string RegMain { get { return @"OBRITIA"; } }
        /// <summary>
        /// Base list for MCFileExtensions, which appends to it any extensions listed in the
        /// registry.
        /// </summary>
        public static string[] MCFileDefaultExtensions = new []{"mcd", "wsp", "pws", "ors", "pln", "pla", "sef", "tml","mcreport"};
        /// <summary>
        /// Each read starts from the defaults and appends every semicolon-separated entry of the
        /// HKLM product value "MCExtensions" that is not already present, so order is defaults
        /// first and then registry order. Matching is case-sensitive, so "MCD" would be added
        /// beside "mcd". A trailing semicolon adds an empty entry, for example "abc;" adds "abc"
        /// and "". When the value is absent, only the defaults are returned.
        /// </summary>
        public static string[] MCFileExtensions
        {
            get
            {
                var ret = MCFileDefaultExtensions.ToList();

                var mcFileExtensions = HelperRegistry.GetNameValueByPath(ProductPathInfo.ProductPathInfo.HKLMProductRegistry, "MCExtensions");
                if (mcFileExtensions != null)
                {
                    var exts = mcFileExtensions.ToString().Split(';');

                    foreach (var ext in exts)
                    {
                        if (!ret.Contains(ext))
                        {
                            ret.Add(ext);
                        }
                    }
                }

                return ret.ToArray();
            }
        }

        /// <summary>
        /// Set only at the end of a CollectSettings run that finished and was not cancelled;
        /// otherwise it keeps its previous value.
        /// </summary>
        public ProductSettingsInfo ProductInfo { get; set; }

        /// <summary>
        /// Every long loop polls IsDoProgress on this object to stop early. Messages, cancellation
        /// and the final Finished call go through it as well.
        /// </summary>
        private IProgressProcess ProgressProcess { get; set; }

        public Log Log { get { return Log.Instance; } }
        /// <summary>
        /// The base pair counts selected categories and the sub pair counts items or files inside
        /// the current category. Each setter raises PropertyChanged, so progress bound to them
        /// updates with every increment.
        /// </summary>
        private int _countBaseType = 1;
        public int CountBaseType { get { return _countBaseType; } set { _countBaseType = value; OnPropertyChanged(() => CountBaseType); } }

        private int _selectedBaseType;
        public int SelectedBaseType { get { return _selectedBaseType; } set { _selectedBaseType = value; OnPropertyChanged(() => SelectedBaseType); } }

        private int _countSubType = 1;
        public int CountSubType { get { return _countSubType; } set { _countSubType = value; OnPropertyChanged(() => CountSubType); } }

        private int _selectedSubType;
        public int SelectedSubType { get { return _selectedSubType; } set { _selectedSubType = value; OnPropertyChanged(() => SelectedSubType); } }

        private string _mainStepMessage;
        public string MainStepMessage { get { return _mainStepMessage; } set { _mainStepMessage = value; OnPropertyChanged(() => MainStepMessage); } }

        private string _subStepMessage;
        public string SubStepMessage { get { return _subStepMessage; } set { _subStepMessage = value; OnPropertyChanged(() => SubStepMessage); } }
        /// <summary>
        /// Caption passed to UserRequest and FileReplaceQuestion in the error and question dialogs.
        /// </summary>
        public static string ProcessTitle = "BraraVex";

        /// <summary>
        /// Static, so the map is shared by every instance and by the static helpers. A later
        /// instance created without a map keeps whatever map an earlier instance installed.
        /// </summary>
        private static Dictionary<MsgTypeSource, string> _msgSources = new Dictionary<MsgTypeSource, string>();


        /// <summary>
        /// The optional map replaces the shared message table only when it is non-null; passing
        /// null leaves the current table in place.
        /// </summary>
        public SettingsManager(IProgressProcess progressProcess, Dictionary<MsgTypeSource, string> msgSources = null)
        {
            ProgressProcess = progressProcess;
            if (msgSources != null)
            {
                _msgSources = msgSources;
            }
        }

        /// <summary>
        /// Looks the text up in the shared map. If the key is missing it falls back to the
        /// MessageNotFound entry, and if that is also missing it returns a fixed literal, so it
        /// never returns null for a missing key.
        /// </summary>
        private static string GetMessageStatusByMsgSource(MsgTypeSource typeSource)
        {
            if(_msgSources.Keys.Contains(typeSource))
            {
                return _msgSources[typeSource];
            }else
            {
                if(_msgSources.Keys.Contains(MsgTypeSource.MessageNotFound))
                {
                    return _msgSources[MsgTypeSource.MessageNotFound];
                }
                else
                {
                    return "!@#$%^&*()_+-=";    
                }
            }
        }

        /// <summary>
        /// Builds the archive in stages: resolve the target, check disk space, make a hidden temp
        /// folder, collect and pack each selected category, then add the info and log files, clean
        /// up and report. Every stage first checks IsDoProgress, so a cancel at any point skips the
        /// later stages. In that case the partly written archive is deleted.
        /// </summary>
        public void CollectSettings(IEnumerable<ISettingsCategory> lCatSettings, string filePath, string fileName)
        {
            // Resets the progress counters. CountBaseType counts only categories whose IsSelected
            // is true, so a null IsSelected is treated as not selected.
            SelectedBaseType = 0;
            CountBaseType = lCatSettings.Where(s => (s.IsSelected != null && s.IsSelected.Value)).Count();
            SelectedSubType = 0;
            CountSubType = 1;


            var productInfo = ProductSettingsInfo.CurrentAppProductInfo();

            bool isProgress = true;

            // A non-blank fileName takes precedence: its directory replaces filePath and it
            // becomes the archive path itself.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                filePath = Path.GetDirectoryName(fileName);
            }

            // If the folder cannot be created, the error is shown and the cancel command runs, so
            // the later IsDoProgress checks stop the run.
            if (!Directory.Exists(filePath))
            {
                try
                {
                    Directory.CreateDirectory(filePath);
                    FileHelper.GrantAccess(filePath, true/*forceReset*/);
                }
                catch (Exception ec)
                {
                    ProgressProcess.UserRequest(ec.Message, ProcessTitle);
                    Trace.TraceError("{0}\r{1}", ec.Message, ec.StackTrace);
                    ProgressProcess.CancelProgressCommand.Execute(true);
                }
            }

            var file = !string.IsNullOrWhiteSpace(fileName) ? fileName : Path.Combine(filePath, string.Format(@"BraraVex{0}_Version_{1}_(Build {2})_Backup-{3}_{4}_{5}-{6}_{7}.mcsettings"
                , (Environment.Is64BitProcess ? "64" : "")
                , ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[0] + "." + ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[1]
                , ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[2]
                , DateTime.Now.Day
                , DateTime.Now.Month
                , DateTime.Now.Year
                , DateTime.Now.Hour
                , DateTime.Now.Minute));

            // The disk-space check runs only when progress is active and the process is not in
            // quiet mode. Quiet runs skip it and rely on the per-file error handling in
            // ZipFileAdd.
            if ((isProgress = ProgressProcess.IsDoProgress()) && !ProgressProcess.IsQuietMode())
            {
                MainStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.WaitCalculatingArchiveSize);

                var weight = 0.0d;
                bool isNotJobCalculateWeight = true;
                // Repeats the size sum until every item of every selected category reports a
                // weight of zero or more; a negative Weight means that item is still computing.
                do
                {
                    weight = 0.0d;
                    if(!(isProgress = ProgressProcess.IsDoProgress()))break;
                    isNotJobCalculateWeight = true;

                    foreach (var settingsCategory in lCatSettings.OrderBy(l=>(l as SettingsCategory).CountAllParent))
                    {
                        if (!(isProgress = ProgressProcess.IsDoProgress()) || !isNotJobCalculateWeight)
                        {
                            break;
                        }

                        // Categories that are unselected, null-selected or empty contribute
                        // nothing. Only those that have items get a "skipped manually" log line.
                        if ((settingsCategory.IsSelected == null || !settingsCategory.IsSelected.Value || settingsCategory.LSettings == null || !settingsCategory.LSettings.Any()))
                        {
                            if(settingsCategory.LSettings != null && settingsCategory.LSettings.Any())Log.Write(string.Format("Backup {0} skipped manually", settingsCategory.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                            continue;
                        }

                        foreach (var item in settingsCategory.LSettings)
                        {
                            // One negative weight abandons this pass; the outer loop then waits
                            // and sums everything again from zero.
                            if (item.Weight < 0)
                            {
                                isNotJobCalculateWeight = false;
                                break;
                            }

                            // The estimate sums the compressed weight, not the raw Weight, because
                            // that is what the archive will occupy.
                            weight += item.WeightCompress;
                        }
                    }

                    if(!isNotJobCalculateWeight)
                    {
                        // Waits half a second between passes while item weights are still being
                        // computed.
                        Thread.Sleep(500);  
                    }
                    
                } while (!isNotJobCalculateWeight);

                try
                {
                    // Adds a 2% margin; an estimate of 500 becomes 510.
                    weight += weight / 100 * 2; // дополнительно 2%

                    var customMessageBoxResult = CustomMessageBoxResult.Retry;
                    // Loops while the user chooses Retry. It ends when the free space reported for
                    // the archive's drive reaches the estimate, or when any answer other than
                    // Retry is given. The message shows the drive root, the rounded need, the free
                    // space, the rounded shortfall and a unit label.
                    while (customMessageBoxResult == CustomMessageBoxResult.Retry)
                    {
                        var sizeInMb = HelperFiles.GetAvailableSpace(file);
                        if (sizeInMb >= weight) break;

                        customMessageBoxResult = ProgressProcess.UserRequest(string.Format(GetMessageStatusByMsgSource(MsgTypeSource.NotSpaceOnDrive)
                            , Path.GetPathRoot(file)
                            , Math.Round(weight, 0)
                            , sizeInMb
                            , Math.Round(weight - sizeInMb, 0)
                            , GetMessageStatusByMsgSource(MsgTypeSource.Mb)
                                                                                                ), string.Empty, CustomMessageBoxButtons.RetryCancel, CustomMessageBoxImage.Warning);

                        // Cancel only triggers the cancel command; the run then stops at the next
                        // IsDoProgress check.
                        if (customMessageBoxResult == CustomMessageBoxResult.Cancel)
                        {
                            ProgressProcess.CancelProgressCommand.Execute(true);
                        }
                    }
                } catch(Exception e)
                {
                    Trace.TraceError(e.Message);
                }
            }

            var archiveDateTime = DateTime.Now;

            // A hidden working folder with a random suffix, created beside the archive. It holds
            // the info and log files before they are packed, and RemoveTempFiles deletes it at the
            // end.
            var tempDir = Path.Combine(filePath, string.Format("mc_{0}", Path.GetRandomFileName()));
            if ((isProgress = ProgressProcess.IsDoProgress()))
            {
                try
                {
                    Directory.CreateDirectory(tempDir).Attributes = FileAttributes.Hidden;
                    FileHelper.GrantAccess(tempDir, true/*forceReset*/);
                }
                catch (Exception ec)
                {
                    ProgressProcess.UserRequest(ec.Message, ProcessTitle);
                    Trace.TraceError("{0}\r{1}", ec.Message, ec.StackTrace);
                    ProgressProcess.CancelProgressCommand.Execute(true);
                }
            }

            bool isCollect = true;
            bool isError = false;
            if ((isProgress = ProgressProcess.IsDoProgress()))
            {
                // Both files are written into tempDir and packed with tempDir as the base, so they
                // sit at the archive root under these names.
                var fileInfo = Path.Combine(tempDir, @"MCBackup.mcinfo");
                var logName = Path.Combine(tempDir, @"MCBackup.log");

                // Turns log writing on and clears earlier entries, so the per-category error
                // counts and the saved log cover only this run.
                Log.IsWrite = true;
                Log.Logs.Clear();

                try
                {
                    Trace.TraceInformation("Backup started");
                    // OpenOrCreate lets an existing archive of the same name be reused; ZipFileAdd
                    // replaces any part that already exists.
                    using (var zip = Package.Open(file, FileMode.OpenOrCreate))
                    {
                        // Receives a CreateBackup marker for every item that was collected
                        // completely; each item's Collect also receives this list.
                        var userSettings = new List<SettingsInfoCollect>();

                        // Categories are processed in ascending CountAllParent order, which the
                        // weight pass above also uses.
                        foreach (var item in lCatSettings.OrderBy(l => (l as SettingsCategory).CountAllParent))
                        {
                            if (!(isProgress = ProgressProcess.IsDoProgress()))
                            {
                                break;
                            }

                            if (item.IsSelected == null ||
                                (!item.IsSelected.Value || item.LSettings == null || !item.LSettings.Any()))
                            {
                                if (item.LSettings != null && item.LSettings.Any()) Log.Write(string.Format("Backup {0} skipped manually", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                                continue;
                            }
                            
                            Log.Write(string.Format("Backup {0} started", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                            
                            SelectedBaseType++;
                            MainStepMessage = string.Format("{0}/{1}: {2}", SelectedBaseType, CountBaseType, item.Name);

                            // The number of error entries before the category is compared with the
                            // number after it to decide whether the category had errors.
                            var errCountFirst = Log.Logs.Where(l => l.TypeLogMessage == TypeLogMessage.Error).Count();

                            if (item.LSettings != null)
                            {
                                SelectedSubType = 0;
                                CountSubType = item.LSettings.Count;
                                SubStepMessage = string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.CollectInfo), item.Name);

                                // Info node for this category. It is added to the product info
                                // only if at least one item survives collection.
                                var pInfoCats = new SettingsInfoCollect { Name = item.Name, TypeData = TypeData.Info, TypeCategory = item.TypeCategory };

                                // Items run in ascending Order. Each Collect runs on its own
                                // thread so that this thread can keep refreshing SubStepMessage
                                // while it works.
                                foreach (var settingsItem in item.LSettings.OrderBy(l => l.Order))
                                {
                                    if (!(isProgress = ProgressProcess.IsDoProgress()))
                                    {
                                        break;
                                    }

                                    // isJobCollect is cleared under syncJobCollect when the worker
                                    // finishes, and the polling loop below reads it under the same
                                    // lock.
                                    var isJobCollect = true;
                                    var syncJobCollect = new object();
                                    SettingsInfoCollect addInfo = null;
                                    var thread = new Thread(() =>
                                        {
                                            addInfo = settingsItem.Collect(userSettings, ProgressProcess);
                                            lock (syncJobCollect)
                                            {
                                                isJobCollect = false;    
                                            }
                                        });
                                    thread.Start();

                                    var sb = new StringBuilder();
                                    // Polls about every 100 ms until the worker signals
                                    // completion, each time showing the current
                                    // ProgressProcess.Message.
                                    while (true)
                                    {
                                        lock (syncJobCollect)
                                        {
                                            if(!isJobCollect) break;
                                            sb.Clear();
                                            
                                            var message = ProgressProcess.Message;
                                            if(message != null)
                                            {
                                                // Long messages are shortened to the first 25
                                                // characters, "..." and the last 16 characters. A
                                                // 60-character path becomes 44 characters.
                                                if (message.Length > 40)
                                                {
                                                    sb.Append(message.Substring(0, 25));
                                                    sb.Append("...");
                                                    sb.Append(message.Substring(message.Length - 16, 16));
                                                }
                                                else
                                                {
                                                    sb.Append(message);
                                                }
                                            }
                                            
                                            SubStepMessage = string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.CollectInfo), sb.ToString());
                                            Thread.Sleep(100);
                                        }
                                    }

                                    // A null result from Collect means the item adds nothing, not
                                    // even a CreateBackup marker.
                                    if (addInfo != null)
                                    {
                                        var isItemCollect = true;

                                        double wc, w;
                                        // Only the compressed weight is stored on the item's node
                                        // and added to the category total.
                                        settingsItem.GetWeight(out wc, out w, addInfo);
                                        addInfo.Weight = wc;
                                        pInfoCats.Weight += wc;

                                        // Distinct file paths already recorded by categories
                                        // earlier in this run. The files below exclude them, so a
                                        // file shared by two categories is packed once.
                                        var filesPInfo = productInfo.LSettingsInfo.SelectMany(s => s.GetAllList().Where(inf => inf.TypeData == TypeData.File).Select(f => f.Value.ToString())).Distinct().ToArray();
                                        var notFilesPInfo = addInfo.GetAllList().Where(inf => inf.TypeData == TypeData.File && !filesPInfo.Contains(inf.Value.ToString()));
                                        var notFilesPInfoSelect = notFilesPInfo.Select(f => f.Value.ToString()).Distinct().ToArray();

                                        SettingsInfoCollect infoCollect;
                                        // The sub-progress now counts the files to pack for this
                                        // item, replacing the item count set above.
                                        CountSubType = notFilesPInfoSelect.Length;
                                        // Top-level folder nodes only, meaning PathFiles nodes
                                        // whose parent is not a PathFiles node. Their paths decide
                                        // where a file's name inside the archive begins.
                                        var pathStopFiles = addInfo.GetAllList().Where(inf => inf.TypeData == TypeData.PathFiles && !(inf.ParentInfo.TypeData == TypeData.PathFiles)).Select(f => f.Value.ToString()).Distinct().ToArray();
                                        foreach (var selfile in notFilesPInfoSelect)
                                        {
                                            if (!(isProgress = ProgressProcess.IsDoProgress()))
                                            {
                                                break;
                                            }

                                            SelectedSubType++;

                                            // Shortens the directory to 10 characters for the
                                            // status text only; the full path is still used for
                                            // packing.
                                            var lastDir = Path.GetDirectoryName(selfile);
                                            if (lastDir.Length > 10)
                                            {
                                                lastDir = lastDir.Substring(0, 10);
                                            }

                                            SubStepMessage = string.Format("{0} \"{1}...\\{2}\"", GetMessageStatusByMsgSource(MsgTypeSource.File), lastDir, Path.GetFileName(selfile));

                                            // By default the archive entry is the bare file name.
                                            // A matching folder stop keeps the last folder level
                                            // of that stop in the entry name.
                                            var pathForZip = Path.GetDirectoryName(selfile);
                                            foreach (var pathStop in pathStopFiles)
                                            {
                                                // Drops one trailing backslash, then cuts at the
                                                // last backslash. For example, "C:\Data\Profiles\"
                                                // becomes "C:\Data", so "C:\Data\Profiles\a.xml" is
                                                // stored as "Profiles\a.xml". When several stops
                                                // match, the last one in the array wins.
                                                var pathStopTemp = pathStop.Trim().Last() == '\\' ? pathStop.Substring(0, pathStop.Length - 1) : pathStop;
                                                pathStopTemp = pathStopTemp.LastIndexOf('\\') > 0 ? pathStopTemp.Substring(0, pathStopTemp.LastIndexOf('\\')) : pathStopTemp;
                                                if (selfile.Contains(pathStopTemp))
                                                {
                                                    pathForZip = pathStopTemp;
                                                }
                                            }

                                            if (ZipFileAdd(zip, file, selfile, pathForZip))
                                            {
                                                Log.Write(string.Format("File '{0}' reserved successfully", selfile), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                                            }
                                            else
                                            {
                                                // A failure aborts the rest of this item only if the
                                                // item reports the file as critical. Otherwise the
                                                // file is marked FileSkip in the collected tree and
                                                // packing continues.
                                                isItemCollect = !settingsItem.GetIsFileCriticalError(selfile);

                                                Log.Write(string.Format("Error reserving file '{0}'", selfile), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                                                // SingleOrDefault expects one node per path in this
                                                // item's tree. The TypeData change is saved in the
                                                // info file, so restore can see which files were not
                                                // packed.
                                                if ((infoCollect = notFilesPInfo.SingleOrDefault(f => (string)f.Value == selfile)) != null)
                                                {
                                                    infoCollect.TypeData = TypeData.FileSkip;
                                                }

                                                if (!isItemCollect) break;
                                            }
                                        }

                                        // Only a fully packed item gets its CreateBackup marker
                                        // and a place in the category node.
                                        if (isItemCollect)
                                        {
                                            userSettings.Add(new SettingsInfoCollect { TypeCategory = item.TypeCategory, TypeSettings = settingsItem.TypeSettings, TypeData = TypeData.CreateBackup, Value = true });
                                            pInfoCats.ChildrenInfo.Add(addInfo);
                                        }
                                        
                                    }
                                }

                                // Categories whose items all failed or returned null leave no
                                // trace in the saved product info.
                                if (pInfoCats.ChildrenInfo.Any())
                                {
                                    productInfo.LSettingsInfo.Add(pInfoCats);
                                }
                            }

                            // Any error logged while this category ran, by this method or by the
                            // helpers, sets isError and makes the overall result null instead of
                            // true.
                            if (errCountFirst == Log.Logs.Where(l => l.TypeLogMessage == TypeLogMessage.Error).Count())
                            {
                                Log.Write(string.Format("Backup {0} completed successfully", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                            }
                            else
                            {
                                isError = true;
                                Log.Write(string.Format("Backup {0} has errors", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                            }

                        }

                        // The finishing step is skipped when cancelled, so a cancelled archive
                        // never gets its info file.
                        if ((isProgress = ProgressProcess.IsDoProgress()))
                        {
                            productInfo.CreateDateTime = DateTime.Now;
                            // Collection time in seconds, measured from just before the temp
                            // folder was created.
                            productInfo.TimeSecondCollect = (productInfo.CreateDateTime - archiveDateTime).TotalSeconds;

                            // The info file is saved after every category has added its node,
                            // because it must describe the complete archive.
                            ProductSettingsInfo.Save(fileInfo, productInfo);

                            // Packed with tempDir as the base, so the entry is just
                            // "MCBackup.mcinfo".
                            ZipFileAdd(zip, file, fileInfo, tempDir);

                            // These two lines are written with the First order value, unlike the
                            // per-category lines, which use Last.
                            Log.Write(string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.ArchiveVersion), productInfo.FriendlyVersionName), TypeLogMessage.Info, TypeOrderLogMessage.First);
                            Log.Write(string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.ArchiveCreated), productInfo.CreateDateTime), TypeLogMessage.Info, TypeOrderLogMessage.First);
                            // The log is saved and packed last so it includes every line written
                            // above.
                            Log.Save(logName);

                            ZipFileAdd(zip, file, logName, tempDir);
                        }
                    }

                    // Access is granted after the using block has disposed the package and
                    // released the file.
                    FileHelper.GrantAccess(file, true/*forceReset*/);

                }
                catch (Exception e)
                {
                    // Any exception during packing marks the whole run as failed, which deletes
                    // the archive below and makes the result false.
                    Trace.TraceError("CollectSettings {0}, {1}", e.Message, e.StackTrace);
                    isCollect = false;
                }

                Log.IsWrite = false;
            }

            // The archive is removed when collection threw or the run was cancelled, and
            // ProductInfo is published only when it succeeded.
            if (!isCollect || !(isProgress = ProgressProcess.IsDoProgress()))
            {
                if (File.Exists(file))
                {
                    try
                    {
                        var fi = new FileInfo(file);
                        fi.Delete();
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("CollectSettings {0}, {1}", e.Message, e.StackTrace);
                    }
                }
            }
            else
            {
                ProductInfo = productInfo;
            }

            // The temp folder is removed in every case, including failure and cancellation.
            RemoveTempFiles(filePath, tempDir);

            Log.Logs.Clear();

            // The result is three-valued: true for success without errors, null for success with
            // category errors, and false when collection threw.
            bool? b = null;
            if (isCollect)
            {
                if (!isError)
                {
                    b = true;
                }
            }
            else { b = false; }

            // Reports the archive path and whether any selected category is a data feed, broker
            // profile or e-mail alert category, under PersonalInfo.
            ProgressProcess.Finished(b, isProgress, new Dictionary<TypeData, object> { { TypeData.File, file }, { TypeData.PersonalInfo, lCatSettings.Where(cat => (cat.IsSelected != null && cat.IsSelected.Value)).Any(cat => (cat.TypeCategory == TypeCategory.DataFeedSettings || cat.TypeCategory == TypeCategory.BrokerProfiles || cat.TypeCategory == TypeCategory.EmailAlerts))} });
        }


        /// <summary>
        /// Copies the file at the given path into the package under the name left after removing
        /// the puth prefix and one separator. For example, file "C:\Data\Profiles\a.xml" with puth
        /// "C:\Data" becomes the escaped relative name "Profiles\a.xml", which SearchPart unescapes
        /// when restoring. Returns false if the copy failed and the user did not retry
        /// successfully.
        /// </summary>
        private bool ZipFileAdd(Package zip, string zipPath, string file, string puth)
        {
            // The name is escaped as one data segment, so the backslashes stay inside one part
            // name instead of forming URI path segments. The file must lie below puth, or
            // Substring fails outside the try block.
            var part = PackUriHelper.CreatePartUri(new Uri(Uri.EscapeDataString(file.Substring(puth.Length + 1)), UriKind.Relative));
            try
            {
                // An existing part with the same name is deleted first, because CreatePart does
                // not replace an existing part.
                if (zip.PartExists(part))
                {// удаляем существующий файл
                    zip.DeletePart(part);
                }

                // The content type is empty and compression is Normal.
                var prt = zip.CreatePart(part, "", CompressionOption.Normal);

                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                using (Stream dest = prt.GetStream())
                {
                    fileStream.CopyTo(dest);
                }

                return true;
            }
            catch (Exception e)
            {
                // A half-written part is removed so that a retry, or the finished archive, does
                // not contain a truncated copy.
                Trace.TraceError(e.Message+": " + file);
                if (zip.PartExists(part))
                {// удаляем существующий файл
                    zip.DeletePart(part);
                }

                long availableSpace;
                // The prompt appears only when the helper says the file cannot fit and the process
                // is not in quiet mode. Otherwise the failure just returns false.
                if (!HelperFiles.CanBeAvailableSpace(zipPath, file,out availableSpace) && !ProgressProcess.IsQuietMode())
                {
                    HelperFiles.GetWeight(new[] { zipPath }, TypeWeight.MByte);
                    var sizeInMb = HelperFiles.GetWeight(new[] { file }, TypeWeight.MByte);
                    // Adds 2% to the file size. If free space is below that, the value becomes the
                    // shortfall: a 100 MB file needs 102, and with 40 free the message shows 62.
                    sizeInMb += (sizeInMb / 100 * 2);
                    if(availableSpace < sizeInMb)
                    {
                        sizeInMb -= availableSpace;
                    }
                    var customMessageBoxResult = ProgressProcess.UserRequest(string.Format(GetMessageStatusByMsgSource(MsgTypeSource.ErrorFileNotSpaceOnDrive), file
                        , Path.GetPathRoot(zipPath)
                        , availableSpace
                        , Math.Round(sizeInMb, 0)
                        , GetMessageStatusByMsgSource(MsgTypeSource.Mb)
                                                                             ), string.Empty, CustomMessageBoxButtons.RetryCancel, CustomMessageBoxImage.Warning);

                    if (customMessageBoxResult == CustomMessageBoxResult.Retry)
                    {
                        // Retry repeats the whole attempt recursively, so each further failure can
                        // prompt again.
                        return ZipFileAdd(zip, zipPath, file, puth);
                    }

                    // Any answer other than Retry cancels the run, and false is returned.
                    ProgressProcess.CancelProgressCommand.Execute(true);
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the temp folder and sets the counters to their final state. Both parts of the
        /// step message show CountBaseType, because SelectedBaseType is set equal to it just
        /// before.
        /// </summary>
        private void RemoveTempFiles(string filePath, string tempDir)
        {
            SelectedBaseType = CountBaseType;
            MainStepMessage = string.Format("{0}/{1}: {2}", CountBaseType, SelectedBaseType, GetMessageStatusByMsgSource(MsgTypeSource.DeleteTempFiles));
            CountSubType = 1;
            SelectedSubType = 0;
            SubStepMessage = tempDir;
            var isRetried = false;
            // Deleting once usually ends the loop. After the first failure it forces a garbage
            // collection, waits 200 ms and tries again; a second failure is traced and the folder
            // is left in place.
            while (HelperFiles.IsDirectoryExist(tempDir))
            {
                try
                {
                    // Moves the working directory to the archive folder before deleting, so the
                    // process's current directory is not inside tempDir.
                    Directory.SetCurrentDirectory(filePath);
                    var di = new DirectoryInfo(tempDir);
                    di.Delete(true);
                }
                catch (Exception e)
                {
                    if (isRetried)
                    {
                        Trace.TraceError("RemoveTempFiles {0}, {1}", e.Message, e.StackTrace);
                        break;
                    }
                    isRetried = true;
                    GC.Collect();
                    Thread.Sleep(200);
                }
            }
            
            SelectedSubType = 1;
        }

        /// <summary>
        /// Builds an Info root for one settings type from registry and file descriptions. A
        /// registry entry with a value name adds that single value, and one without adds the whole
        /// key tree. A file entry of type Path adds a folder recursively, and any other entry adds
        /// one file. Null lists are skipped, and progressProcess is only passed to the folder
        /// walks.
        /// </summary>
        public static SettingsInfoCollect InfoCollect(List<HelperRegistry> lRegs, List<HelperFiles> lFiles, TypeSettings typeSettings, IEnumerable<HelperRegistry> lRegStop = null,string additionalInfo = null, IProgressProcess progressProcess = null)
        {
            var infoItem = new SettingsInfoCollect { TypeSettings = typeSettings, TypeData = TypeData.Info, Value = additionalInfo };

            if (lRegs != null)
            {
                foreach (var hrItem in lRegs)
                {
                    // Entries with a blank key are ignored, whatever their other fields say.
                    if (string.IsNullOrWhiteSpace(hrItem.RegKey)) continue;
                    if (!string.IsNullOrWhiteSpace(hrItem.RegName))
                    {
                        CollectRegistryKey(infoItem, hrItem, hrItem.StopNames, hrItem.StopKinds);
                    }
                    else
                    {
                        CollectRegistryPath(infoItem, hrItem.RegKey, hrItem.StopKeys, hrItem.StopKeyNames, hrItem.StopNames, hrItem.StopKinds, lRegStop,null, progressProcess);
                    }
                }
            }

            if (lFiles != null)
            {
                foreach (var fItem in lFiles)
                {
                    // File entries with a blank value are ignored.
                    if (string.IsNullOrWhiteSpace(fItem.Value)) continue;
                    if (fItem.TypeFiles == TypeFiles.Path)
                    {
                        CollectFilesPath(infoItem, fItem.Value, fItem.Extensions, progressProcess);
                    }
                    else
                    {
                        CollectFile(infoItem, fItem.Value);
                    }
                }
            }

            return infoItem;
        }

        /// <summary>
        /// Matching rule used for every stop list. A stop entry x matches a name y when y contains
        /// x, ignoring case. If x contains "==", the marker is removed and the match must be exact,
        /// ignoring case. For example, "temp" matches "MyTempKey", while "==temp" matches only
        /// "Temp". Contains with this comparer passes the list element as x and the tested name as
        /// y.
        /// </summary>
        private class CompareStopKey : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                if (x != null && y != null)
                {
                    var o = x.Contains("==");
                    var r = !o ? y.ToLowerInvariant().Contains(x.ToLowerInvariant()) : x.ToLowerInvariant().Replace("==", "") == y.ToLowerInvariant();
                    return r;
                }
                return false;
            }

            /// <summary>
            /// Enumerable.Contains only calls Equals, so this hash does not take part in the
            /// matching.
            /// </summary>
            public int GetHashCode(string codeh)
            {
                return codeh.GetHashCode();
            }
        }

        /// <summary>
        /// Adds one registry value under parent unless its name matches StopNames or its kind is in
        /// stopKinds. A read error is logged and adds nothing.
        /// </summary>
        public static void CollectRegistryKey(SettingsInfoCollect parent, HelperRegistry hrItem, string[] StopNames, RegistryValueKind[] stopKinds)
        {
            if (parent != null)
            {
                // стоп имен
                if (StopNames != null)
                {
                    // The stop names are lowercased before the comparer sees them; the comparer
                    // also lowercases, so matching ignores case either way.
                    if (StopNames.Select(s => s.ToLowerInvariant()).Contains(hrItem.RegName.ToLowerInvariant(), new CompareStopKey()))
                    {
                        return;
                    }
                }

                var regError = string.Empty;
                // The kind is read before the value so that excluded kinds are never read.
                var regType = HelperRegistry.GetNameValueKindByPath(hrItem.RegKey, hrItem.RegName);

                // стоп типов
                if(stopKinds != null)
                {
                    if(stopKinds.Contains(regType))
                    {
                        return;
                    }
                }

                // A value already present on hrItem is kept, and the registry is read only when it
                // is null.
                if (hrItem.RegValue == null)
                {
                    hrItem.RegValue = HelperRegistry.GetNameValueByPath(hrItem.RegKey, hrItem.RegName, out regError);
                }

                // The new node gets the value's kind so that restore can write it back with the
                // same kind.
                if (string.IsNullOrWhiteSpace(regError))
                {
                    var itemReg = new SettingsInfoCollect(parent)
                    {
                        TypeSettings = parent.TypeSettings,
                        TypeData = TypeData.RegistryKey,
                        Name = hrItem.RegName,
                        Value = hrItem.RegValue,
                        RegistryKeySubType = regType
                    };
                }
                else if (!string.IsNullOrWhiteSpace(regError))
                {
                    // The error text names the settings type, key and value name, and goes to both
                    // the product log and the trace.
                    var err = string.Format("({0})  Impossible to get access to registry key value '{1}', in '{2}', Message: {3}", parent.TypeSettings, hrItem.RegKey, hrItem.RegName, regError);
                    OBRITIA.Log.Instance.Write(err, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError(err);
                }
            }
        }

        /// <summary>
        /// Recursively adds a registry key and its subkeys under parent. Four stop lists apply.
        /// stopKeys drop a key and its whole subtree. stopKeyNames keep the key node and still
        /// descend into it, but skip its values. stopNames and stopKinds filter single values.
        /// Entries in lRegStop whose key equals this path (ignoring case) add to the lists: entries
        /// marked IsStopThisOnly apply only here, and the others are merged and passed down to
        /// every subkey.
        /// </summary>
        public static void CollectRegistryPath(SettingsInfoCollect parent, string path, string[] stopKeys, string[] stopKeyNames, string[] stopNames, RegistryValueKind[] stopKinds ,IEnumerable<HelperRegistry> lRegStop = null, string[] tempStopKeyNames = null, IProgressProcess progressProcess = null)
        {
            // Null lists become empty so the Union calls below never see null.
            if (stopKeys == null) stopKeys = new string[0];
            if (stopKeyNames == null) stopKeyNames = new string[0];
            if (stopNames == null) stopNames = new string[0];
            if (stopKinds == null) stopKinds = new RegistryValueKind[0];
            if (tempStopKeyNames == null) tempStopKeyNames = new string[0];

            // Stops that hold only for this path; they are never passed down, except for the key
            // names.
            var tempStopKeys = new string[]{};
            var tempStopKeyNamesTemp = new string[]{};
            var tempStopNames = new string[]{};
            var tempStopKinds = new RegistryValueKind[]{};
            
            if(lRegStop != null && lRegStop.Any())
            {
                var tempThisAndSubDir = lRegStop.Where(r => r.RegKey.ToLowerInvariant() == path.ToLowerInvariant() && !r.IsStopThisOnly);
                var tempForThisDir = lRegStop.Where(r => r.RegKey.ToLowerInvariant() == path.ToLowerInvariant() && r.IsStopThisOnly);

                // IsStopThisOnly stops for this exact path. Kinds are de-duplicated, while the
                // other lists may repeat.
                if(tempForThisDir.Any())
                {
                    tempStopKeys = tempForThisDir.Where(r => r.StopKeys != null).SelectMany(r => r.StopKeys).ToArray(); 
                    tempStopKeyNamesTemp = tempForThisDir.Where(r => r.StopKeyNames != null).SelectMany(r => r.StopKeyNames).ToArray(); 
                    tempStopNames = tempForThisDir.Where(r => r.StopNames != null).SelectMany(r => r.StopNames).ToArray(); 
                    tempStopKinds = tempForThisDir.Where(r => r.StopKinds != null).SelectMany(r => r.StopKinds).Distinct().ToArray();
                }

                // Inherited stops grow here, and the enlarged arrays are what the recursive calls
                // receive.
                if(tempThisAndSubDir.Any())
                {
                    stopKeys = (stopKeys.Union(tempThisAndSubDir.Where(r => r.StopKeys != null).SelectMany(r => r.StopKeys)).ToArray());
                    stopKeyNames = (stopKeyNames.Union(tempThisAndSubDir.Where(r => r.StopKeyNames != null).SelectMany(r => r.StopKeyNames)).ToArray());
                    stopNames = (stopNames.Union(tempThisAndSubDir.Where(r => r.StopNames != null).SelectMany(r => r.StopNames)).ToArray());
                    stopKinds = (stopKinds.Union(tempThisAndSubDir.Where(r => r.StopKinds != null).SelectMany(r => r.StopKinds)).Distinct().ToArray());    
                }
            }

            if (parent != null)
            {
                //стоп папок
                if (stopKeys.Union(tempStopKeys).Select(s => s.ToLowerInvariant()).Contains(path.Split('\\').Last().ToLowerInvariant(), new CompareStopKey()))
                {
                    // The last path segment matched a key stop, so neither a node nor anything
                    // below it is added.
                    return;
                }

                // The node stores the path with the HKCU product key prefix removed, so restore
                // can rebuild it under the current product key.
                var itemCSFolder = new SettingsInfoCollect(parent)
                                   {
                                       TypeSettings = parent.TypeSettings,
                                       TypeData = TypeData.RegistryPath,
                                       Value = path.Replace(ProductPathInfo.ProductPathInfo.HKCUProductRegistry, ""),
                                   };

                // The values are read only if the last segment does not match a key-name stop. The
                // parent's this-only key names, passed in as tempStopKeyNames, count here, so they
                // also affect the direct subkeys.
                var regError = string.Empty;

                //стоп только папок
                if (!stopKeyNames.Union(tempStopKeyNamesTemp).Union(tempStopKeyNames).Select(s => s.ToLowerInvariant()).Contains(path.Split('\\').Last().ToLowerInvariant(), new CompareStopKey()))
                {
                    var regItems = HelperRegistry.GetAllValuesByPath(path, out regError);
                    if (regItems != null)
                    {
                        foreach (var regItem in regItems)
                        {
                            // Progress is only checked when a sink was given. The recursive calls
                            // below pass none, so cancellation and messages apply only at the top
                            // level.
                            if (progressProcess != null)
                            {
                                if (!progressProcess.IsDoProgress())
                                {
                                    break;
                                }
                                progressProcess.Message = regItem.RegKey;    
                            }

                            // Each value is filtered with the inherited stops plus this path's own
                            // this-only stops.
                            CollectRegistryKey(itemCSFolder, regItem, stopNames.Union(tempStopNames).ToArray(), stopKinds.Union(tempStopKinds).ToArray());
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(regError))
                    {
                        OBRITIA.Log.Instance.Write(regError, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                        Trace.TraceError(regError);
                        // If the values cannot be read, the key's node is dropped from parent and
                        // its subkeys are not visited.
                        parent.ChildrenInfo.Remove(itemCSFolder);
                        return;
                    }
                }

                // Subkeys are listed even when the values were skipped because of a key-name stop.
                var subPaths = HelperRegistry.GetAllSubPathsByPath(path, out regError);
                if (subPaths != null)
                {
                    foreach (var regSubPath in subPaths)
                    {
                        if (progressProcess != null)
                        {
                            if (!progressProcess.IsDoProgress())
                            {
                                // A cancel returns at once, leaving the subkeys collected so far
                                // in the tree.
                                return;
                            }
                            progressProcess.Message = regSubPath;    
                        }

                        // The subkey is tested by its name here, and the recursive call tests its
                        // last segment again on entry.
                        if (!stopKeys.Union(tempStopKeys).Select(s => s.ToLowerInvariant()).Contains(regSubPath.ToLowerInvariant(), new CompareStopKey()))
                        {
                            // The recursive call passes this path's this-only key names as the
                            // child's tempStopKeyNames, so those names also hide values one level
                            // down.
                            CollectRegistryPath(itemCSFolder, string.Format(@"{0}\{1}", path, regSubPath), stopKeys, stopKeyNames, stopNames, stopKinds, lRegStop, tempStopKeyNamesTemp);
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(regError))
                {
                    // A failure to list subkeys drops this key's node from parent, including any
                    // values already added to it.
                    OBRITIA.Log.Instance.Write(regError, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError(regError);
                    parent.ChildrenInfo.Remove(itemCSFolder);
                }
            }
        }

        /// <summary>
        /// Adds a folder node for an existing directory and then one file node for each file found
        /// under it. A missing directory is logged as an error and adds nothing.
        /// </summary>
        public static void CollectFilesPath(SettingsInfoCollect parent, string path, string[] extensions, IProgressProcess progressProcess)
        {
            if (parent != null)
            {
                if (HelperFiles.IsDirectoryExist(path))
                {
                    var itemCSFolder = new SettingsInfoCollect(parent)
                    {
                        TypeSettings = parent.TypeSettings,
                        TypeData = TypeData.PathFiles,
                        Value = path,
                        Name = HelperFiles.GetVirtualNamePathByPath(path)
                    };

                    string[] files = null;
                    try
                    {
                        // Enumeration errors are swallowed, leaving files null, so an unreadable
                        // folder yields an empty folder node.
                        files = HelperFiles.GetFilesPath(path, true, extensions, progressProcess);
                    }
                    catch (Exception)
                    {
                    }

                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            if (progressProcess != null)
                            {
                                if (!progressProcess.IsDoProgress())
                                {
                                    // A cancel returns at once, keeping the file nodes added so
                                    // far.
                                    return;
                                }
                                progressProcess.Message = file;    
                            }
                            
                            CollectFile(itemCSFolder, file);
                        }
                    }
                }
                else
                {
                    var err = string.Format("({0}) Path not found: '{1}'", parent.TypeSettings, path);
                    OBRITIA.Log.Instance.Write(err, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError(err);
                }
            }
        }

        /// <summary>
        /// Adds a file node for an existing file, skipping hidden files. A missing file is logged
        /// as an error; other exceptions are swallowed.
        /// </summary>
        public static void CollectFile(SettingsInfoCollect parent, string fileName)
        {
            if (parent != null)
            {
                if (HelperFiles.IsFileExist(fileName))
                {
                    try
                    {
                        var fileInfo = new FileInfo(fileName);
                        // Hidden files are never added, which also keeps the temp folder's own
                        // contents out of a folder walk.
                        if (fileInfo.Attributes.HasFlag(FileAttributes.Hidden))
                        {
                            return;
                        }

                        // A file that is not added from inside a folder walk gets its own folder
                        // node for its directory. Every file therefore sits under a PathFiles
                        // node, which CollectSettings relies on to find the archive base for each
                        // file.
                        if (parent.TypeData != TypeData.PathFiles)
                        {
                            parent = new SettingsInfoCollect(parent)
                                         {
                                             TypeSettings = parent.TypeSettings,
                                             TypeData = TypeData.PathFiles,
                                             Value = Path.GetDirectoryName(fileName),
                                             Name = HelperFiles.GetVirtualNamePathByPath(Path.GetDirectoryName(fileName))
                                         };
                        }

                        var fileInfoItem = new SettingsInfoCollect(parent)
                                               {
                                                   TypeSettings = parent.TypeSettings,
                                                   TypeData = TypeData.File,
                                                   Value = fileName,
                                                   Name = HelperFiles.GetVirtualNamePathByPath(fileName)
                                               };
                    }
                    catch (Exception ec)
                    {
                    }
                }
                else
                {
                    var err = string.Format("({0}) File '{1}' not found", parent.TypeSettings, fileName);
                    OBRITIA.Log.Instance.Write(err, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError(err);
                }
            }
        }

        /// <summary>
        /// Restores the selected categories from an archive. If the user asked for it, an external
        /// backup runs first. Then each selected category's items call Restore in order. Afterwards
        /// the data updater may run, the log is saved, and the three-valued result and log path are
        /// reported through Finished.
        /// </summary>
        public void RestoreSettings(IEnumerable<ISettingsCategory> lCatSettings, List<SettingsInfoCollect> userSettings, ProductSettingsInfo psiOfArchive, string arhiveName, string logFile = "")
        {
            Trace.TraceInformation("Restore started");

            // Product info of the running installation, passed to every Restore beside the
            // archive's info so items can handle version differences.
            ProductSettingsInfo currectProduct = ProductSettingsInfo.CurrentAppProductInfo();

            SelectedBaseType = 0;
            CountBaseType = lCatSettings.Where(l => l.IsSelected != null && l.IsSelected.Value).Count();
            SelectedSubType = 0;
            CountSubType = 1;

            var isProgress = true;

            // Without a log path, it goes to the Personal folder as "MCRestore-<short date>-<short
            // time>.log". Dots, colons and slashes are changed to underscores, so a time of
            // "14:05" becomes "14_05".
            if (string.IsNullOrWhiteSpace(logFile))
            {
                logFile = Path.Combine(HelperFiles.GetPathByVirtualName(Environment.SpecialFolder.Personal), string.Format("{0}.log", string.Format("MCRestore-{0}-{1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()).Replace('.', '_').Replace(':', '_').Replace('/','_')));
            }

            // Enables and clears the log so that the error counts and the saved file cover only
            // this restore.
            Log.IsWrite = true;
            Log.Logs.Clear();

            Log.Write(string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.ArchiveCreated), psiOfArchive.CreateDateTime), TypeLogMessage.Info, TypeOrderLogMessage.Last);
            Log.Write(string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.ArchiveVersion), psiOfArchive.FriendlyVersionName), TypeLogMessage.Info, TypeOrderLogMessage.Last);
            Log.Write(string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.CurrentProduct), currectProduct.FriendlyVersionName), TypeLogMessage.Info, TypeOrderLogMessage.Last);

            var isNormalyFinish = true;
            var isBadInstall = false;

            // A CreateBackup entry with a true value asks for a backup of the current data before
            // anything is overwritten.
            if (userSettings.Any(us => us.TypeData == TypeData.CreateBackup && (bool) us.Value))
            {
                MainStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.RunningBackup);
                SubStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.CreateBackup);

                try
                {
                    // The first non-blank CreateBackupPath value is used as the target folder, and
                    // the Personal folder is the fallback.
                    var path = userSettings.Any(us => us.TypeData == TypeData.CreateBackupPath && !string.IsNullOrWhiteSpace(us.Value.ToString())) ? userSettings.First(us => us.TypeData == TypeData.CreateBackupPath && !string.IsNullOrWhiteSpace(us.Value.ToString())).Value.ToString() : HelperFiles.GetPathByVirtualName(Environment.SpecialFolder.Personal);
                    // Uses the same naming pattern as CollectSettings, based on the current time.
                    var file = Path.Combine(path, string.Format(@"BraraVex{0}_Version_{1}_(Build {2})_Backup-{3}_{4}_{5}-{6}_{7}.mcsettings"
                                                                                       , (Environment.Is64BitProcess ? "64" : "")
                                                                                       , ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[0] + "." + ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[1]
                                                                                       , ProductPathInfo.ProductPathInfo.ProductVersion.Split('.')[2]
                                                                                       , DateTime.Now.Day
                                                                                       , DateTime.Now.Month
                                                                                       , DateTime.Now.Year
                                                                                       , DateTime.Now.Hour
                                                                                       , DateTime.Now.Minute));

                    // The list of categories to back up is written to a hidden file of the same
                    // name with the ".sts" extension and passed to the backup process.
                    var tempFile = file.Replace(".mcsettings", ".sts");
                    var ds = new StringBuilder();

                    // Each selected category adds one line: its TypeCategory as an unsigned
                    // number, or, for Folder categories, the folder path of its first item if that
                    // item is a Settings_Folder and the folder exists.
                    foreach (var cat in lCatSettings.Where(ci => ci.IsSelected != null && ci.IsSelected.Value).OrderBy(l => (l as SettingsCategory).CountAllParent))
                    {
                        if (cat.TypeCategory != TypeCategory.Folder)
                        {
                            ds.AppendLine(((uint)cat.TypeCategory).ToString());
                        }
                        else
                        {
                            if (cat.LSettings != null && cat.LSettings.Any())
                            {
                                if (cat.LSettings.First() is Settings_Folder)
                                {
                                    var path1 = (((Settings_Folder)cat.LSettings.First()).PathFiles);
                                    if (HelperFiles.IsDirectoryExist(path1))
                                    {
                                        ds.AppendLine(path1);
                                    }
                                }
                            }
                        }
                    }

                    File.WriteAllText(tempFile, ds.ToString());
                    FileHelper.GrantAccess(tempFile, true);
                    File.SetAttributes(tempFile, FileAttributes.Hidden);

                    var proc = new Process();
                    proc.StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "UserDataBackup.exe"),
                        Arguments = string.Format("/path:\"{0}\" /cdtypes:\"{1}\"", file, tempFile),
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    // Blocks until the external backup exits. Its exit code is not checked, so the
                    // completion line is logged whenever it exits.
                    proc.Start();
                    proc.WaitForExit();

                    Log.Write(string.Format("Backup completed: '{0}'", file), TypeLogMessage.Info, TypeOrderLogMessage.Last);

                    File.Delete(tempFile);
                }
                catch (Exception e)
                {
                    // A failed backup is logged as an error but does not stop the restore. That
                    // error does not count toward any category's error count, because the counts
                    // are taken later.
                    Log.Write(string.Format("Error reserving start: {0}", e.Message), TypeLogMessage.Error, TypeOrderLogMessage.Last);
                    Trace.TraceError("(SettingsManager) Restore Settings, Running User Data Backup - {0}, {1}", e.Message, e.StackTrace);
                }
            }

            try
            {
                // Categories restore in ascending CountAllParent order, as in collection.
                foreach (var item in lCatSettings.OrderBy(l => (l as SettingsCategory).CountAllParent))
                {
                    if (!(isProgress = ProgressProcess.IsDoProgress()))
                    {
                        break;
                    }

                    // Unselected, null-selected and empty categories are skipped; only those that
                    // have items are logged as skipped.
                    if (item.IsSelected == null ||
                        (!item.IsSelected.Value || item.LSettings == null || !item.LSettings.Any()))
                    {
                        if (item.LSettings != null && item.LSettings.Any()) Log.Write(string.Format("Restore {0} skipped manually", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                        continue;
                    }

                    Log.Write(string.Format("Restore {0} started", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);

                    // The error counts before and after a category decide whether that category
                    // restored cleanly.
                    var errCountFirst = Log.Logs.Where(l => l.TypeLogMessage == TypeLogMessage.Error).Count();

                    SelectedBaseType++;
                    MainStepMessage = string.Format("{0}/{1}: {2}", SelectedBaseType, CountBaseType, item.Name);

                    if (item.LSettings != null)
                    {
                        SelectedSubType = 0;
                        CountSubType = item.LSettings.Count;
                        SubStepMessage = string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.Restore), item.Name);

                        foreach (var settingsItem in item.LSettings.OrderBy(l => l.Order))
                        {
                            if (!(isProgress = ProgressProcess.IsDoProgress()))
                            {
                                break;
                            }

                            SelectedSubType++;
                            SubStepMessage = string.Format("{0} {1}", GetMessageStatusByMsgSource(MsgTypeSource.Restore), settingsItem.Name);

                            // ASCII items run the data updater before their own Restore.
                            // RunDataUpdaterStep puts the status messages back afterwards.
                            if (settingsItem.TypeSettings == TypeSettings.ASCII)
                            {
                                RunDataUpdaterStep();    
                            }
                            

                            // Each item reads its data from the archive and may add answers to
                            // userSettings, such as replace or skip choices, that later items see.
                            settingsItem.Restore(psiOfArchive, currectProduct, userSettings, arhiveName, ProgressProcess);
                        }
                    }

                    if (errCountFirst == Log.Logs.Where(l => l.TypeLogMessage == TypeLogMessage.Error).Count())
                    {
                        Log.Write(string.Format("Restore {0} completed successfully", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                    }
                    else
                    {
                        isBadInstall = true;
                        Log.Write(string.Format("Restore {0} has errors", item.Name), TypeLogMessage.Info, TypeOrderLogMessage.Last);
                    }
                }
            }
            catch (Exception ec)
            {
                // An exception ends the category loop and makes the result false.
                Trace.TraceError("(SettingsManager) Restore Settings - {0}, {1}", ec.Message, ec.StackTrace);
                isNormalyFinish = false;
            }

            // The final updater step is skipped when the run was cancelled.
            if (isProgress)
            {
                // Runs when instrument-list or ASCII settings are flagged true. The ASCII mappings
                // are cleared first only if ASCII itself is not flagged.
                if(userSettings.Any(us => us.TypeSettings == TypeSettings.InstrumentList && us.Value != null && us.Value is bool && (bool)us.Value 
                    || us.TypeSettings == TypeSettings.ASCII && us.Value != null && us.Value is bool && (bool)us.Value))
                {
                    if (!userSettings.Any(us => us.TypeSettings == TypeSettings.ASCII && us.Value != null && us.Value is bool && (bool)us.Value))
                    {
                        MainStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.UpdatingAppDatabases);
                        SubStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.ClearingASCIIData);
                        Settings.Settings_ASCII.ASCIIMappingClearAllSettings();    
                    }

                    RunDataUpdaterStep();
                }                


            }

            // The log is saved even after a failure or a cancel, so the reported log path always
            // points to a file.
            Log.Save(logFile);

            Log.IsWrite = false;
            Log.Logs.Clear();

            // Three-valued result: false if an exception occurred, true if no category logged
            // errors, otherwise null.
            bool? b = null;
            if (!isNormalyFinish)
            {
                b = false;
            }
            else if (!isBadInstall)
            {
                b = true;
            }

            if (isProgress)
            {
                if (b == true)
                {
                    if (userSettings.Any(us => us.TypeData == TypeData.RunApp && (bool) us.Value))
                    {
                        // Only after a complete, error-free restore, and only if a RunApp entry is
                        // true, does this create a named manual-reset event. Its name is a fixed
                        // GUID string followed by "RunApp".
                        new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("{0}{1}", "{ada0c8a2-744d-4e3a-a803-fd05a59ff6a8}", TypeData.RunApp.ToString()));
                    }    
                }
            }

            // Reports the archive name under File and the log path under Info.
            ProgressProcess.Finished(b, isProgress, new Dictionary<TypeData, object> { { TypeData.File, arhiveName }, { TypeData.Info, logFile } });
        }


        /// <summary>
        /// Saves the two status messages, shows the updater status while the external updater runs
        /// to completion, and then puts the saved messages back.
        /// </summary>
        public void RunDataUpdaterStep()
        {
            var tempMainStep = MainStepMessage;
            var tempSubStep = SubStepMessage;

            MainStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.UpdatingAppDatabases);
            SubStepMessage = GetMessageStatusByMsgSource(MsgTypeSource.DataUpdaterStarted);
            RunDataUpdater();

            MainStepMessage = tempMainStep;
            SubStepMessage = tempSubStep;
        }
        /// <summary>
        /// Starts the updater beside the product and waits for it without a window. A failure to
        /// start is logged as an error, so it counts against the category being restored.
        /// </summary>
        public static void RunDataUpdater()
        {
            try
            {
                var proc = new Process();
                proc.StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(ProductPathInfo.ProductPathInfo.ProductPath, "DataUpdater.exe"),
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception e)
            {
                var err = string.Format("Error starting DataUpdater.exe - {0}", e.Message);
                OBRITIA.Log.Instance.Write(err, TypeLogMessage.Error, TypeOrderLogMessage.Last);
                Trace.TraceError(err);
            }
        }

        /// <summary>
        /// Returns the helper's result and logs only when it fails with an error text; a false
        /// result without text is silent.
        /// </summary>
        public static bool RemoveRegistryPath(string path)
        {
            var regError = string.Empty;
            var r = HelperRegistry.RemoveRegistryPath(path, out regError);
            if(!r && !string.IsNullOrEmpty(regError))
            {
                Trace.TraceError(regError);
                OBRITIA.Log.Instance.Write(string.Format("Error remove registry path '{0}'", path), TypeLogMessage.Error, TypeOrderLogMessage.Last);
            }

            return r;
        }

        /// <summary>
        /// Errors are detected only from the text the helper returns.
        /// </summary>
        public static void RestoreRegistryPath(string path)
        {
            var regError = string.Empty;
            HelperRegistry.GetKeyByPath(path, out regError, true, true, false);
            if (!string.IsNullOrEmpty(regError))
            {
                Trace.TraceError(regError);
                OBRITIA.Log.Instance.Write(string.Format("Error restoring registry path '{0}'", path), TypeLogMessage.Error, TypeOrderLogMessage.Last);
            }
        }

        /// <summary>
        /// Writes one value with the given kind. A failure is logged with the path, name and value.
        /// </summary>
        public static void RestoreRegistryKey(string path, string name, RegistryValueKind kind, object value)
        {
            var regError = string.Empty;
            HelperRegistry.SetNameValueByPath(path, name, kind, value, out regError);
            if(!string.IsNullOrEmpty(regError))
            {
                Trace.TraceError(regError);
                OBRITIA.Log.Instance.Write(string.Format("Error restoring registry key value '{0}' - ('{1}', '{2}')", path, name, value), TypeLogMessage.Error, TypeOrderLogMessage.Last);
             }
        }

        /// <summary>
        /// Overload that ignores whether the file was skipped.
        /// </summary>
        public static bool RestoreFile(string fileName, string arhiveName, string newPath, List<SettingsInfoCollect> userSettings, TypeSettings typeSettings, bool isForcibly = false, bool isTypeQuestions = true)
        {
            var isSkip = false;
            return RestoreFile(fileName, arhiveName, newPath, userSettings, typeSettings, out isSkip, isForcibly, isTypeQuestions);
        }

        /// <summary>
        /// Normalises both paths, opens the archive read-only, finds the part by the original file
        /// name and copies it to newPath, or to fileName when newPath resolves to nothing. Returns
        /// false when the archive file does not exist.
        /// </summary>
        public static bool RestoreFile(string fileName, string arhiveName, string newPath, List<SettingsInfoCollect> userSettings, TypeSettings typeSettings, out bool isSkiped, bool isForcibly = false, bool isTypeQuestions = true)
        {
            // Collapses repeated backslashes. A leading single backslash is then doubled again, so
            // "\\\\server\\share" becomes "\server\share" and finally "\\server\share".
            while(fileName.Contains("\\\\"))
            {
                fileName = fileName.Replace("\\\\", "\\");
            }

            if (fileName.StartsWith("\\"))
            {
                fileName = string.Format("\\{0}", fileName);
            }

            isSkiped = false;

            bool ret;

            if (HelperFiles.IsFileExist(arhiveName))
            {
                using (var zip = Package.Open(arhiveName, FileMode.Open, FileAccess.Read))
                {
                    // newPath may hold a virtual folder name and is resolved to a real path before
                    // the same normalisation is applied.
                    newPath = HelperFiles.GetPathByVirtualNamePath(newPath);
                    if(newPath != null)
                    {
                        while (newPath.Contains("\\\\"))
                        {
                            newPath = newPath.Replace("\\\\", "\\");
                        }

                        if (newPath.StartsWith("\\"))
                        {
                            newPath = string.Format("\\{0}", newPath);
                        }
                    }


                    // The part is looked up by fileName, not by the target path, so files can be
                    // restored to a different location than the one they were packed from.
                    ret = CopyFileArhiveToPath(SearchPart(zip, fileName), newPath != null && !string.IsNullOrWhiteSpace(newPath) ? newPath : fileName, userSettings, typeSettings, out isSkiped, isForcibly, isTypeQuestions);
                }
            }
            else
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Writes one archive part to fileName, creating the folder if needed. An existing file is
        /// replaced, skipped or asked about, depending on isForcibly and the FileReplace and
        /// FileSkip answers in userSettings. A skip still returns true, with isSkiped set. A null
        /// part, blank name, folder failure or exception logs "not restored" and returns false.
        /// </summary>
        private static bool CopyFileArhiveToPath(PackagePart partArhive, string fileName, List<SettingsInfoCollect> userSettings, TypeSettings typeSettings, out bool isSkiped, bool isForcibly = false, bool isTypeQuestions = true)
        {
            isSkiped = false;
            if (partArhive != null && !string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    var check = true;

                    // If the folder cannot be created, check stays false and the method falls
                    // through to the failure log.
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    {
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                            FileHelper.GrantAccess(Path.GetDirectoryName(fileName), true);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError("CopyFileArhiveToPath CreateDirectory {0}", e.Message);
                            check = false;
                        }
                    }

                    if (check)
                    {
                        if (!isForcibly && File.Exists(fileName))
                        {
                            // A stored FileSkip answer for "*" or for this file's extension skips
                            // the file without asking. Answers are stored in userSettings, so they
                            // hold for the rest of the restore.
                            if (userSettings.Any(us =>
                                                        (us.Value.ToString() == @"*" ||
                                                         us.Value.ToString() == Path.GetExtension(fileName)) &&
                                                        us.TypeData == TypeData.FileSkip))
                            {
                                isSkiped = true;
                                OBRITIA.Log.Instance.Write(string.Format("({0}) File '{1}' skipped", typeSettings, fileName), TypeLogMessage.Info,
                                                        TypeOrderLogMessage.Last);
                                return true;
                            }

                            // The user is asked only if no stored FileReplace answer covers "*" or
                            // this extension.
                            if (!userSettings.Any(us =>
                                                         (us.Value.ToString() == @"*" ||
                                                          us.Value.ToString() == Path.GetExtension(fileName)) &&
                                                         us.TypeData == TypeData.FileReplace))
                            {
                                // isTypeQuestions picks the button set with the to-all choices;
                                // without it the buttons are Yes, No and Cancel. No is passed as
                                // the last argument.
                                var quest = FileReplaceQuestion.Show(string.Format(GetMessageStatusByMsgSource(MsgTypeSource.QuestAlreadyFileReplace)
                                    , Path.GetFileName(fileName)), ProcessTitle
                                                                  , isTypeQuestions
                                                                        ? CustomMessageBoxButtons.YesNoYesToAllNoToAll
                                                                        : CustomMessageBoxButtons.YesNoCancel
                                                                  , CustomMessageBoxImage.Question
                                                                  , CustomMessageBoxResult.No);

                                // Yes and YesToall store a replace answer for this extension or
                                // for all files. NoToall and NoToAll2 store a skip answer the same
                                // way. No skips only this file.
                                switch (quest)
                                {
                                    case CustomMessageBoxResult.Yes:
                                        userSettings.Add(new SettingsInfoCollect { TypeData = TypeData.FileReplace, TypeSettings = typeSettings, Value = Path.GetExtension(fileName) });
                                        break;
                                    case CustomMessageBoxResult.YesToall:
                                        userSettings.Add(new SettingsInfoCollect { TypeData = TypeData.FileReplace, TypeSettings = typeSettings, Value = @"*" });
                                        break;
                                    case CustomMessageBoxResult.No:
                                        isSkiped = true;
                                        break;
                                    case CustomMessageBoxResult.NoToall:
                                        userSettings.Add(new SettingsInfoCollect { TypeData = TypeData.FileSkip, TypeSettings = typeSettings, Value = Path.GetExtension(fileName) });
                                        isSkiped = true;
                                        break;
                                    case CustomMessageBoxResult.NoToAll2:
                                        userSettings.Add(new SettingsInfoCollect { TypeData = TypeData.FileSkip, TypeSettings = typeSettings, Value = @"*" });
                                        isSkiped = true;
                                        break;
                                }

                                if (isSkiped)
                                {
                                    OBRITIA.Log.Instance.Write(string.Format("({0}) File '{1}' skipped", typeSettings, fileName), TypeLogMessage.Info,
                                                            TypeOrderLogMessage.Last);
                                    return true;
                                }
                            }
                        }

                        // OpenWrite does not truncate, so SetLength below cuts off any leftover
                        // bytes when the existing file was longer than the archived one.
                        using (Stream source = partArhive.GetStream(FileMode.Open, FileAccess.Read))
                        {
                            using (var destination = File.OpenWrite(fileName))
                            {
                                source.CopyTo(destination);
                                destination.SetLength(destination.Position);
                                destination.Close();
                            }
                        }

                        FileHelper.GrantAccess(fileName, true);

                        OBRITIA.Log.Instance.Write(string.Format("({0}) File '{1}' restored successfully", typeSettings, fileName), TypeLogMessage.Info,
                                                TypeOrderLogMessage.Last);
                        return true;
                    }
                }
                catch (Exception ec)
                {
                    Trace.TraceError("({0}) CopyFileArhiveToPath {1}", typeSettings, ec.Message);
                }
            }

            // Reached on every failure path, including a missing part, which SearchPart has
            // already logged.
            OBRITIA.Log.Instance.Write(string.Format("({0}) File '{1}' not restored", typeSettings, fileName), TypeLogMessage.Error, TypeOrderLogMessage.Last);
            return false;
        }

        /// <summary>
        /// Returns the first part whose unescaped name matches fileName, and logs an error and
        /// returns null when none does.
        /// </summary>
        private static PackagePart SearchPart(Package zipPart, string fileName)
        {
            var parts = zipPart.GetParts();

            foreach (var part in parts)
            {
                // Undoes the escaping from ZipFileAdd and turns slashes into backslashes, so a
                // part name compares like a Windows path.
                var tempName = Uri.UnescapeDataString(part.Uri.OriginalString).Replace(@"/", @"\");
                // A match is either a path whose tail equals the part name, such as
                // "C:\Data\Profiles\a.xml" for "\Profiles\a.xml", or a bare name equal to the part
                // name with all backslashes removed, such as "MCBackup.mcinfo".
                if (fileName.Replace(@"/", @"\").EndsWith(tempName, StringComparison.OrdinalIgnoreCase) || string.Equals(fileName, tempName.Replace(@"\", ""), StringComparison.OrdinalIgnoreCase))
                {
                    return part;
                }
            }

            OBRITIA.Log.Instance.Write(string.Format("File '{0}' not fond in the archive ", fileName), TypeLogMessage.Error, TypeOrderLogMessage.Last);
            return null;
        }
    }
}
