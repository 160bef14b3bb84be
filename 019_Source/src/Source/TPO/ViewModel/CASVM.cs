/*
 * Keeps a list of CAS schemes (CASRelease objects), each stored as a .json file in
 * ProductPathInfo.CASDataPath. It also tracks the selected scheme and one of four view types, and
 * CAS_ItemScheme_Selected exposes the part of the scheme that matches that type. On construction
 * it moves an old data folder if needed, builds the type list and loads every scheme. The default
 * scheme is rebuilt on each load, comes first in the list and is rewritten to disk. Changing the
 * selection, the save commands and Dispose all go through CheckSaveCASChanges, which asks the user
 * and then saves, saves under a new name or reverts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using BeldeRia.Properties;
using BeldeRia.TPO.CAS.ViewModel;
using BeldeRia.TPO.Interfaces;
using BeldeRia.TPO.ViewElements.SettingsVE;
using BeldeRia.TPO.CAS.View;
using VisualLibrary.Controls.TabControlExt;
using BeldeRia.TPO.CAS.Converters;
using BeldeRia.TPO.CAS.EnumTypes;
using System.Collections.ObjectModel;
using BeldeRia.TPO.CAS.Model;
using BrineLia;

namespace BeldeRia.TPO.CAS.ViewModel
{
    public class CASVM : BrineLia.BaseViewModel
    {
        public ObservableCollection<CASRelease> CAS_Schemes { get; set; }

        public List<CASItemType> CAS_Schemes_Types { get; set; }

        public IEnumerable<string> CAS_Schemes_TypesName { get; set; }

        public string CASDlgTitle
        {
            get
            {
                // When no scheme is selected, the literal "Default" fills the title's placeholder.
                return string.Format(TPOResource.CASDlgTitle, CAS_Scheme_Selected != null ? CAS_Scheme_Selected.Name : "Default");
            }
        }

        private ChangeStateCASScheme _saveCASSchemeEvent = null;

        /// <summary>
        /// Add and remove use a compare-exchange loop instead of a lock. Each pass combines the
        /// handler with the last value read and retries if another thread replaced the field in the
        /// meantime.
        /// </summary>
        public event ChangeStateCASScheme SaveCASSchemeEvent
        {
            add
            {
                ChangeStateCASScheme ChangeStateCASScheme_tmp = _saveCASSchemeEvent;
                ChangeStateCASScheme ChangeStateCASScheme_tmp2;
                do
                {
                    ChangeStateCASScheme_tmp2 = ChangeStateCASScheme_tmp;
                    ChangeStateCASScheme val = (ChangeStateCASScheme)System.Delegate.Combine(ChangeStateCASScheme_tmp2, value);
                    ChangeStateCASScheme_tmp = System.Threading.Interlocked.CompareExchange(ref _saveCASSchemeEvent, val, ChangeStateCASScheme_tmp2);
                } while ((object)ChangeStateCASScheme_tmp != ChangeStateCASScheme_tmp2);
            }
            remove
            {
                ChangeStateCASScheme ChangeStateCASScheme_tmp = _saveCASSchemeEvent;
                ChangeStateCASScheme ChangeStateCASScheme_tmp2;
                do
                {
                    ChangeStateCASScheme_tmp2 = ChangeStateCASScheme_tmp;
                    ChangeStateCASScheme val = (ChangeStateCASScheme)System.Delegate.Remove(ChangeStateCASScheme_tmp2, value);
                    ChangeStateCASScheme_tmp = System.Threading.Interlocked.CompareExchange(ref _saveCASSchemeEvent, val, ChangeStateCASScheme_tmp2);
                } while ((object)ChangeStateCASScheme_tmp != ChangeStateCASScheme_tmp2);
            }
        }
        CASRelease _cas_Scheme_Selected;
        public CASRelease CAS_Scheme_Selected
        {
            get { return _cas_Scheme_Selected; }
            // isRevert is passed as true, so a declined or cancelled save reverts the old scheme
            // and the call returns true. The switch is skipped only if the check returns false.
            // Change notifications are raised in every case so bindings reread the selection, item
            // and title.
            set
            {
                //sprob san izprasat/ortam - kaj se smena schema
                if (_cas_Scheme_Selected == null ||
                    ((_cas_Scheme_Selected != null) &&
                        CheckSaveCASChanges(_cas_Scheme_Selected, false, true, null,true)))
                {
                    _cas_Scheme_Selected = value;
                }

                OnPropertyChanged(() => CAS_Scheme_Selected);
                OnPropertyChanged(() => CAS_ItemScheme_Selected);
                OnPropertyChanged(() => CASDlgTitle);
            }
        }

        CASItemType _cas_Scheme_Type_Selected;
        public CASItemType CAS_Scheme_Type_Selected
        {
            get { return _cas_Scheme_Type_Selected; }
            set
            {
                _cas_Scheme_Type_Selected = value;
                OnPropertyChanged(() => CAS_Scheme_Type_Selected);
                OnPropertyChanged(() => CAS_ItemScheme_Selected);
                // The selected type and its index set each other. The inequality checks stop the
                // two setters from calling each other endlessly once both agree.
                if (CAS_Scheme_Type_SelectedIndex != CAS_Schemes_Types.IndexOf(_cas_Scheme_Type_Selected))
                    CAS_Scheme_Type_SelectedIndex = CAS_Schemes_Types.IndexOf(_cas_Scheme_Type_Selected);
            }
        }

        /// <summary>
        /// 8 * 60 * 60 = 28800. The value is only stored here, and setting it also signals a change
        /// to CAS_ItemScheme_Selected.
        /// </summary>
        private int _startPoint = 8 * 60 * 60;
        public int StartPoint
        {
            get { return _startPoint; }
            set
            {
                _startPoint = value;
                OnPropertyChanged(() => StartPoint);
                OnPropertyChanged(() => CAS_ItemScheme_Selected);
            }
        }

        int _cas_Scheme_Type_SelectedIndex;
        public int CAS_Scheme_Type_SelectedIndex
        {
            get { return _cas_Scheme_Type_SelectedIndex; }
            set
            {
                _cas_Scheme_Type_SelectedIndex = value;
                OnPropertyChanged(() => CAS_Scheme_Type_SelectedIndex);
                // ElementAt needs value in 0..3, the positions of the four types in
                // CAS_Schemes_Types. Any other value throws ArgumentOutOfRangeException.
                if (CAS_Scheme_Type_Selected != CAS_Schemes_Types.ElementAt(value))
                    CAS_Scheme_Type_Selected = CAS_Schemes_Types.ElementAt(value);
            }
        }

        /// <summary>
        /// Returns the part of the selected scheme for the current type, for example CASWeekly for
        /// Weekly. It returns null when no scheme is selected or the type is not one of the four
        /// cases.
        /// </summary>
        public object CAS_ItemScheme_Selected
        {
            get
            {
                if (CAS_Scheme_Selected != null)
                    switch (CAS_Scheme_Type_Selected)
                    {
                        case CASItemType.Monthly:
                            return CAS_Scheme_Selected.CASMonthly;
                        case CASItemType.Weekly:
                            return CAS_Scheme_Selected.CASWeekly;
                        case CASItemType.Daily:
                            return CAS_Scheme_Selected.CASDaily;
                        case CASItemType.HalfHourly:
                            return CAS_Scheme_Selected.CASHalfHourly;
                        default:
                            return null;
                    }
                return null;
            }
        }

        public CASVM() : base(null)
        {
            init();
        }

        public CASVM(string defaultCAS)
            : base(null)
        {
            init(defaultCAS);
        }

        /// <summary>
        /// Migration runs only when the new data folder is missing and the old one exists. The old
        /// folder is deleted only if DirectoryCopy reports success. Any exception is traced and not
        /// rethrown, so loading still goes ahead.
        /// </summary>
        void init(string defaultCAS = "")
        {
            string oldPath = string.Format("{0}\\{1}\\", ProductPathInfo.ProductPathInfo.ProductCommonApplicationDataPath, "CAS");
            if (!Directory.Exists(ProductPathInfo.ProductPathInfo.CASDataPath))
            {
                //OLD PATH
                if (Directory.Exists(oldPath))
                {
                    try
                    {
                        if (BrineLia.FileHelper.DirectoryCopy(oldPath, ProductPathInfo.ProductPathInfo.CASDataPath, true))
                            Directory.Delete(oldPath, true);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.Message);
                    }
                }
            }


            CAS_Schemes = new ObservableCollection<CASRelease>();
            CAS_Schemes_Types = new List<CASItemType>()
            {
                 CASItemType.Monthly 
                ,CASItemType.Weekly
                ,CASItemType.Daily 
                ,CASItemType.HalfHourly 
            };
            // CAS_Schemes_Types must be filled before this line, because the setter calls IndexOf
            // on it. This sets the index to 0 (Monthly).
            CAS_Scheme_Type_Selected = CAS_Schemes_Types.First();

            
                var convCASTypesToName = new CASTypesToNameConverter();
                // Select runs lazily, so the converter is called again with parameter "uptitle"
                // each time the names are enumerated.
                CAS_Schemes_TypesName = CAS_Schemes_Types.Select(s => (string)convCASTypesToName.Convert(s, null, "uptitle", null));

            
            LoadAll(defaultCAS);
        }

        public void LoadAll(string defaultCAS = "")
        {
            List<string> CASJsonFiles = new List<string>();

            // The extension check is case-sensitive, so only names ending exactly in ".json" are
            // collected, without their extension.
            if (Directory.Exists(ProductPathInfo.ProductPathInfo.CASDataPath))
                CASJsonFiles.AddRange(
                    (from f in Directory.GetFiles(ProductPathInfo.ProductPathInfo.CASDataPath).Where(f => Path.GetExtension(f) == ".json")
                     select Path.GetFileNameWithoutExtension(f)).ToArray());

            // The default scheme's file is deleted and rewritten below from defaultCAS or the
            // built-in default. Edits saved to it earlier are therefore not carried over. Failure
            // to delete is ignored.
            string defaultPath = Path.Combine(ProductPathInfo.ProductPathInfo.CASDataPath, string.Format("{0}.json", TPOResource.CAS_Default));
            try
            {
                if (File.Exists(defaultPath))
                    File.Delete(defaultPath);
            }
            catch (Exception)
            {
            }

            bool isLoaded = false;
            CASRelease casSchemeDefault = null;

            if (!string.IsNullOrEmpty(defaultCAS))
            {
                bool isException = false;
                string exMessage = "";
                // defaultCAS is JSON text, not a path. If parsing fails or gives no scheme,
                // isLoaded stays false and the built-in default is used.
                CASjson jsonCAS = CASRelease.LoadJsonFromContent(defaultCAS, out isException, out exMessage);
                if (!isException && jsonCAS != null)
                {
                    casSchemeDefault = CASRelease.FromJson(jsonCAS, null);
                    isLoaded = casSchemeDefault != null;
                }

            }

            if (!isLoaded)
            {
                casSchemeDefault = CASRelease.GetCASDefault(TPOResource.CAS_Default, null, false);
            }

            // This FileName matches the file name in defaultPath and the name skipped in the loop
            // below, so the default file is not loaded a second time.
            casSchemeDefault.FileName = TPOResource.CAS_Default;
            CAS_Schemes.Add(casSchemeDefault);

            // The default is added first, so it sits at index 0 and becomes the selection.
            CAS_Scheme_Selected = CAS_Schemes.First();

            casSchemeDefault.SaveJson(defaultPath);

            foreach (var fname in CASJsonFiles)
            {
                if (fname != TPOResource.CAS_Default)
                {
                    string personalPath = Path.Combine(ProductPathInfo.ProductPathInfo.CASDataPath, string.Format("{0}.json", fname));
                    bool isException_ = false;
                    string exMessage_ = "";
                    // A file that fails to load returns null and is skipped without a message.
                    CASRelease cas = CASRelease.LoadFromJson(personalPath, out isException_, out exMessage_);
                    if (cas != null)
                        CAS_Schemes.Add(cas);
                }
            }
        }


        /// <summary>
        /// The name joins the CASSettings resource text, a space and a 15-character timestamp such
        /// as yyyyMMdd-HHmmss. Characters not allowed in Windows file names are then removed; the
        /// timestamp has only digits and a hyphen, so this affects only the resource text.
        /// </summary>
        public static string MakeDefaultFileName()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TPOResource.CASSettings).Append(" ");
            sb.Append(DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            return sb.ToString().Trim().Replace("*", "").Replace("|", "").Replace(@"\", "").Replace(":", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("?", "").Replace("/", "");
        }


        /// <summary>
        /// Returns true when nothing needs saving, the scheme was saved, or (with isRevert) the
        /// changes were reverted. It returns false when the user declines or cancels and isRevert
        /// is false. If IsQuestion is false, saving goes ahead without asking.
        /// </summary>
        bool CheckSaveCASChanges(CASRelease cas, bool isSaveAsCommand, bool IsQuestion, object owner, bool isRevert = false)
        {
            bool result = true;
            if (cas != null)
                if (cas.IsChange || isSaveAsCommand)
                {
                    result = false;
                    bool yesNo = true;

                    //Ask
                    if (IsQuestion)
                    {
                        yesNo = false;
                        if (System.Windows.MessageBox.Show(string.Format(TPOResource.MsgQuestionModified, cas.Name),
                                            TPOResource.CASSettings,
                                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            yesNo = true;
                    }


                    if (yesNo)
                    {
                        // The default scheme and Save As never overwrite their own file. The
                        // dialog suggests MakeDefaultFileName and receives all current names. On
                        // OK a copy gets the chosen name and a new GUID as FileName and is saved.
                        // The original's changes are reverted, and the copy is added and selected.
                        if (cas.IsDefault || isSaveAsCommand)
                        {
                            CASSaveDialogView dlg = new CASSaveDialogView(MakeDefaultFileName(),
                                                      (from s in CAS_Schemes select s.Name).ToList()) { Title = TPOResource.CASSettings };
                            BrineLia.UIHelper.SetWindowOwner(dlg, owner);

                            if (dlg.ShowDialog() == true)
                            {
                                CASRelease newScheme = cas.Copy() as CASRelease;
                                newScheme.Name = dlg.SettingsName;
                                newScheme.FileName = Guid.NewGuid().ToString();
                                newScheme.SaveJson("");
                                cas.RevertChanges();
                                CAS_Schemes.Add(newScheme);
                                CAS_Scheme_Selected = newScheme;

                                result = true;
                            }
                            else
                                yesNo = false;
                        }
                        else
                        {
                            // A scheme that is not the default is saved in place.
                            result = true;
                            cas.SaveJson("");
                        }
                    }

                    if (!yesNo)
                    {
                        if (isRevert)
                        {
                            cas.RevertChanges();
                            result = true;
                        }
                    }

                }
            return result;
        }
        public void CheckSaveCASChangesAll(object owner, bool isQuestion, bool isRevertAll = false)
        {
            // Count is read again on each pass, so a scheme added by a Save As dialog inside the
            // check is visited too. With isRevertAll, the || skips the check and every scheme is
            // reverted without asking.
            for (int i = 0; i < CAS_Schemes.Count; i++)
            {
                CASRelease cas = CAS_Schemes[i];
                if (isRevertAll || !(CheckSaveCASChanges(cas, false, isQuestion, owner)))
                    cas.RevertChanges();
            }
        }

        #region Commnds

        public ICommand SaveCommand
        {
            get
            {
                // Each get returns a new command. Its parameter x is passed on as the dialog
                // owner. No question is asked, so a changed scheme that is not the default is
                // saved at once, and the default opens the name dialog.
                return new BaseCommand(x =>
                {
                    CheckSaveCASChanges(CAS_Scheme_Selected, false, false, x, false);

                }, null);
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    CheckSaveCASChanges(CAS_Scheme_Selected, true, false, x, false);

                }, null);
            }
        }

        public ICommand CASLoadCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    // With isRevert false, a declined question returns false, and the scheme is
                    // reverted here before the settings window opens.
                    if (CheckSaveCASChanges(CAS_Scheme_Selected, false, true, x, false) == false)
                        CAS_Scheme_Selected.RevertChanges();

                    // The window binds to this view model, starts on the current scheme and, on
                    // OK, returns the index of the scheme to select.
                    CASSettingsView szs = new CASSettingsView
                    {
                        Title = TPOResource.CASSettings,
                        DataContext = this,
                        SettingsSelectedIndex = CAS_Schemes.IndexOf(CAS_Scheme_Selected),
                        IsSelectedLoadedSettings = true,
                    };
                    BrineLia.UIHelper.SetWindowOwner(szs, x);

                    if (szs.ShowDialog().GetValueOrDefault())
                        CAS_Scheme_Selected = CAS_Schemes[szs.SettingsSelectedIndex];
                }, null);
            }
        }


        public ICommand CASRemoveSettingsCommand
        {
            get
            {
                return new BaseCommand(x =>
                {
                    CASRelease cas = x as CASRelease;
                    // The default scheme is never removed. A file that cannot be deleted is
                    // ignored, and the scheme is still dropped from the list.
                    if (cas != null && !cas.IsDefault)
                    {
                        int casIndex = CAS_Schemes.IndexOf(cas);
                        if (casIndex > -1)
                        {
                            string path = Path.Combine(ProductPathInfo.ProductPathInfo.CASDataPath, string.Format("{0}.json", cas.FileName));
                            if (File.Exists(path))
                            {
                                try
                                {
                                    if (File.Exists(path))
                                        File.Delete(path);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Clearing the field first makes the setter below skip the save check
                            // for the removed scheme. The scheme just before it in the list
                            // becomes the selection.
                            if (_cas_Scheme_Selected == cas)
                                _cas_Scheme_Selected = null;
                            CAS_Schemes.RemoveAt(casIndex);
                            CAS_Scheme_Selected = CAS_Schemes[casIndex - 1];
                        }
                    }

                }, null);
            }
        }

        #endregion

        public override void Dispose()
        {
            // Every changed scheme is offered for saving with a question, owned by the main window
            // when an Application exists. Schemes the user does not save are reverted.
            CheckSaveCASChangesAll(Application.Current != null ? Application.Current.MainWindow : null, true);
        }
    }
}
