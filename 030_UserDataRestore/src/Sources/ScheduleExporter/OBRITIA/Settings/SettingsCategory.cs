/*
 * Models one node in a tree of restorable settings categories. Each node holds a three-state
 * selection (true, false, or null for mixed), its own settings objects and its child categories,
 * and raises change notifications through Notify. Selection is pushed down to children by the
 * IsSelected setter and pulled back up in Child_PropertyChanged when IsTabParent is set. Weight is
 * summed from the node's settings or from its selected children, and re-announced whenever a child
 * or setting changes. CalculateRestorationAbility recurses through the tree, fixing CanBeRestored
 * bottom-up and disabling nodes that cannot be restored, and GetSettingsByFormat converts a node
 * to and from a semicolon-separated line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using BrineLia;

namespace OBRITIA.Settings
{
    public class SettingsCategory : Notify, ISettingsCategory
    {
        #region Implementations of ISettingsCategory

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        private int _order;
        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
                OnPropertyChanged(() => Order);
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Computed from Description on every read; the Description setter only announces
        /// Description itself.
        /// </summary>
        public bool IsDescriptionVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Description);
            }
        }

        private TypeCategory _typeCategory;
        public TypeCategory TypeCategory
        {
            get
            {
                return _typeCategory;
            }
            set
            {
                _typeCategory = value;
                OnPropertyChanged(() => TypeCategory);
            }
        }

        private bool _isDeleted;
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                _isDeleted = value;
                OnPropertyChanged(() => IsDeleted);
            }
        }
        /// <summary>
        /// True while the IsSelected setter pushes a value into the children, so
        /// Child_PropertyChanged ignores the echoed child notifications and does not recompute this
        /// node in the middle of the loop.
        /// </summary>
        private bool _isJobSelected { get; set; }
        private bool? _isSelected;
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only a parent that is explicitly false forces this node to false; a true or
                // mixed (null) parent lets the value through.
                if (Parent != null && Parent.IsSelected != null && !Parent.IsSelected.Value)
                    value = false;
                _isSelected = value;

                // A null value is never pushed down, so marking a node as mixed leaves its
                // children as they were.
                if (value != null && Children != null && Children.Any())
                {
                    _isJobSelected = true;
                    Children.ForEach(delegate(ISettingsCategory d) 
                                         { 
                                             // Children whose CanBeRestored is false keep their
                                             // state. Selecting a node with such a child leaves
                                             // the node mixed, but the local value stays true, so
                                             // later children are still selected: children
                                             // restorable true, false, true given true end as
                                             // true, unchanged, true, with this node null.
                                             if(d.CanBeRestored == null || d.CanBeRestored.Value)
                                                 d.IsSelected = value;
                                             else
                                             {
                                                 if (value != null && value.Value)
                                                     _isSelected = null;                                             
                                             }

                                         });
                    _isJobSelected = false;
                }
                OnPropertyChanged(() => IsSelected);
                // IsEnabled is announced with the selection because it is reported together with
                // it.
                OnPropertyChanged(() => IsEnabled);
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                // Whatever _isEnabled holds, a node whose parent is explicitly unselected reads as
                // disabled.
                if (Parent != null && Parent.IsSelected != null && !Parent.IsSelected.Value)
                    return false;
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(() => IsEnabled);
            }
        }

        public ISettingsCategory Parent { get; set; }

        public List<ISettingsCategory> Children { get; set; }

        public bool IsTabParent { get; set; }

        /// <summary>
        /// Counts ancestors by following Parent while it is a SettingsCategory, stopping at null or
        /// at another ISettingsCategory type; for root, then A, then this node, the result is 2.
        /// </summary>
        public int CountParent
        {
            get
            {
                var count = 0;
                var category = Parent as SettingsCategory;
                while (category != null)
                {
                    count++;
                    category = category.Parent as SettingsCategory;
                }
                return count;
            }
        }

        /// <summary>
        /// Walks the same chain by the same rule as CountParent and returns the same number.
        /// </summary>
        public int CountAllParent
        {
            get
            {
                var count = 0;
                var category = Parent as SettingsCategory;
                while (category != null)
                {
                    count++;
                    category = category.Parent as SettingsCategory;
                }
                return count;
            }
        }

        /// <summary>
        /// Order matters: IsSelected is first set while Parent and Children are still null, so the
        /// initial value is neither forced by a parent nor pushed anywhere. A saved helper matching
        /// Name and TypeCategory then overrides it after SetParent, which notifies the new parent.
        /// SingleOrDefault throws if two helpers match.
        /// </summary>
        public SettingsCategory(string name, string description, TypeCategory typeCategory,bool? isSelected = true, bool isDeleted = false, IEnumerable<SettingsCategoryHelper> lCategories = null, ISettingsCategory parent = null)
        {
            Name = name;
            Description = description;
            TypeCategory = typeCategory;
            IsSelected = isSelected;
            IsDeleted = isDeleted;
            Children = new List<ISettingsCategory>();
            SetParent(parent);
            if (lCategories != null)
            {
                var c = lCategories.SingleOrDefault(s => s.Compare(this));
                if (c != null)
                {
                    IsSelected = c.IsSelected;                    
                }
            }
        }

        /// <summary>
        /// A null parent is ignored. Otherwise the parent records this node and subscribes to its
        /// changes, so calling this twice with the same parent adds the node twice.
        /// </summary>
        public void SetParent(ISettingsCategory parent)
        {
            if (parent != null)
            {
                Parent = parent;
                parent.AddChild(this);
            }
        }

        /// <summary>
        /// Adding a child can change a tab parent's summed weight, so Weight and IsWeightView are
        /// re-announced.
        /// </summary>
        public void AddChild(ISettingsCategory sCategory)
        {
            Children.Add(sCategory);
            sCategory.PropertyChanged += Child_PropertyChanged;
            OnChangedWeight();
        }

        /// <summary>
        /// Parses the line written by the instance overload, needing at least five fields: name,
        /// type, selection, deleted flag and path. "Fonts;3;-1;0;" splits into five fields and
        /// gives type 3, selection null and deleted false. A selection below zero means null, 1
        /// means true and any other value false. Fewer fields or any unparsable number gives null.
        /// </summary>
        public static SettingsCategoryHelper GetSettingsByFormat(string format)
        {
            var fSplit = format.Split(new[] { ';' });
            uint type;
            int select;
            uint del;
            if (fSplit.Length > 4)
            {
                if (UInt32.TryParse(fSplit[1], out type)
                    && int.TryParse(fSplit[2], out select)
                    && UInt32.TryParse(fSplit[3], out del))
                {
                    bool? isSelect = null;
                    if (select > -1)
                        isSelect = (select == 1);
                    return new SettingsCategoryHelper(fSplit[0], type,
                                                      isSelect,
                                                      (del == 1), fSplit[4]);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes selection as 1, 0 or -1 and deleted as 1 or 0. The path is taken only for a
        /// Folder category whose first setting is a Settings_Folder; otherwise it is empty.
        /// </summary>
        public string GetSettingsByFormat()
        {
            var settings = TypeCategory == TypeCategory.Folder && LSettings != null ? LSettings.FirstOrDefault() as Settings_Folder : null;

            var format = String.Format("{0};{1};{2};{3};{4}",
                                          Name,
                                          (uint)TypeCategory,
                                          IsSelected.HasValue ? IsSelected.Value ? 1 : 0 : -1,                                          
                                          IsDeleted ? 1 : 0,
                                          settings != null ? settings.PathFiles : "");
            return format;
        }

        #endregion Implementations of ISettingsCategory

        #region Implementations of IDisposable

        /// <summary>
        /// Disposes and clears this node's own settings, but only detaches the children
        /// (unsubscribing where Notify reports a subscription) without disposing them.
        /// </summary>
        public void Dispose()
        {
            if (LSettings != null)
            {
                LSettings.ForEach(s => { s.Dispose(); });
                LSettings.Clear();
            }
            Children.ForEach(s =>
                                 {
                                     if ((s as Notify).isPropertyChanged)
                                         s.PropertyChanged -= Child_PropertyChanged;
                                 });
            Children.Clear();
        }

        #endregion Implementations of IDisposable

        /// <summary>
        /// Two categories count as equal when TypeCategory matches and Name matches by plain string
        /// equality; a null on either side gives false.
        /// </summary>
        public static bool Compare(ISettingsCategory category1, ISettingsCategory category2)
        {
            if (category1 == null || category2 == null)
                return false;
            if (category1.TypeCategory == category2.TypeCategory && category1.Name == category2.Name)
                return true;
            return false;
        }

        public bool Compare(ISettingsCategory category)
        {
            return Compare(this, category);
        }

        /// <summary>
        /// Only tab parents aggregate. Child selection and weight changes re-announce this node's
        /// weight, and selection changes not caused by this node's own push-down recompute its
        /// selection.
        /// </summary>
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            if (IsTabParent)
            {
                var ssender = sender;
                if (e.PropertyName == Notify.GetPropertyName(() => ((ISettingsCategory)ssender).IsSelected)
                    || e.PropertyName == Notify.GetPropertyName(() => ((ISettings)ssender).Weight))
                {
                    OnChangedWeight();
                    if (e.PropertyName == Notify.GetPropertyName(() => ((SettingsCategory)ssender).IsSelected))
                        if (!_isJobSelected)
                        {
                            var children = Children.ToList();

                            // Mixed or null children count as unselected. With three children, two
                            // selected and one not gives null; all three gives true; none gives
                            // false, including when every child is null.
                            if (children.Where(s => s.IsSelected != null && s.IsSelected.Value).Count() != 0)
                            {
                                if (children.Count != children.Where(s => s.IsSelected != null && s.IsSelected.Value).Count())
                                {
                                    IsSelected = null;
                                    return;
                                }
                            }
                            IsSelected = children.Count == children.Where(s => s.IsSelected != null && s.IsSelected.Value).Count();
                        }
                }
            }
        }

        /// <summary>
        /// The list is created on first use. The subscription lets later weight changes of the
        /// setting reach this node, but adding it raises nothing by itself.
        /// </summary>
        public  void AddSettings(ISettings settings)
        {
            if (LSettings == null)
                LSettings = new List<ISettings>();
            settings.PropertyChanged += settings_PropertyChanged;
            LSettings.Add(settings);
        }

        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ssender = sender;
            if (e.PropertyName == Notify.GetPropertyName(() => ((ISettings)ssender).Weight))
            {
                OnChangedWeight();
            }
        }

        public List<ISettings> LSettings
        {
            get;
            set;
        }

        /// <summary>
        /// The node's own settings take precedence, and a single negative weight among them makes
        /// the whole result -1. A tab parent without settings sums only selected children whose
        /// weight is above -1: children of 5 (selected), -1 (selected) and 3 (unselected) give 5.
        /// Any other node weighs 0.
        /// </summary>
        public double Weight
        {
            get
            {
                if (LSettings != null && LSettings.Any())
                {
                    var list = LSettings.ToList();
                    if (list.Any(d => d.Weight < 0))
                        return -1;
                    return list.Sum(s => s.Weight);
                }
                if (IsTabParent)
                {
                    var list = Children.ToList();
                    return list.Where(c => c.Weight > -1 && c.IsSelected != null && c.IsSelected.Value).Sum(c => c.Weight);
                }
                return 0;
            }
        }

        protected void OnChangedWeight()
        {
            OnPropertyChanged(() => Weight);
            OnPropertyChanged(() => IsWeightView);
        }

        /// <summary>
        /// False whenever Weight is -1 or below.
        /// </summary>
        public bool IsWeightView
        {
            get
            {
                return Weight > -1;
            }
        }

        /// <summary>
        /// Needs a states map with at least three entries; at the end it is looked up by key 1 for
        /// true, 0 for false and 2 for null, and a missing key throws. Changes to IsSelected made
        /// here reach the parent through the usual notifications.
        /// </summary>
        public void CalculateRestorationAbility(ProductSettingsInfo psiFrom, ProductSettingsInfo psiTo, Dictionary<UInt32,string> states)
        {
            if(states == null || states.Count < 3)
                return;
            // A node without settings first recurses into every child, each of which must be a
            // SettingsCategory for the cast to succeed, and then derives its own state from
            // theirs.
            if(LSettings == null)
            {
                if (Children != null)
                {
                    foreach (var cat in Children)
                    {
                        ((SettingsCategory)cat).CalculateRestorationAbility(psiFrom, psiTo, states);
                    }
                    // Over the distinct child states: a mix that includes true or null and also
                    // false or null gives null, only true gives true, and only false (or no
                    // children at all) gives false and disables the node. For example {true,
                    // false} gives null and {true} gives true.
                    var cbr = Children.Select(cat => cat.CanBeRestored).Distinct();
                    if(cbr.Any(catState => catState == null || catState.Value))
                    {
                        if(cbr.Any(catState => catState == null || !catState.Value))
                        {
                            CanBeRestored = null;
                        }
                        else
                        {
                            CanBeRestored = true;
                        }
                    }
                    else
                    {
                        CanBeRestored = false;
                        IsSelected = false;
                        IsEnabled  = false;              
                    }
                    // Collects child tooltips that carry a real message, meaning ones that differ
                    // from the child's plain state text, without duplicates and one per line.
                    var sb = Children.Where(cat=>!string.IsNullOrWhiteSpace(cat.CanBeRestoredToolTip) && cat.CanBeRestoredToolTip != cat.CanBeRestoredText).Select(cat => cat.CanBeRestoredToolTip).Distinct();
                    if(sb.Any())
                    {
                        var v11 = new StringBuilder();
                        foreach (var s in sb)
                        {
                            v11.AppendLine(s);
                        }
                        CanBeRestoredToolTip = v11.ToString().Trim();
                    }
                    
                }
                else
                {
                    CanBeRestored = false;
                    IsSelected = false;
                    IsEnabled  = false;  
                }                  
            }
            else
            {
                // A node with settings asks each one whether it can be restored from psiFrom to
                // psiTo, gathering the non-blank messages and the states.
                var sb = new StringBuilder();
                var lstate = new List<bool?>();
                foreach (var s in LSettings)
                {
                    var text = string.Empty;
                    var state = s.CanBeRestored(psiFrom, psiTo, out text);
                    if (!string.IsNullOrWhiteSpace(text))
                        sb.AppendLine(text);
                    lstate.Add(state);
                }
                CanBeRestoredToolTip = sb.ToString().Trim();
                // An empty settings list counts as not restorable.
                if(lstate.Count() == 0)
                {
                    CanBeRestored = false;
                    IsSelected = false;
                    IsEnabled  = false;
                }
                else
                    if (lstate.Distinct().Count() > 1)
                    {
                        CanBeRestored = null;
                    }
                    else
                    {
                        CanBeRestored = lstate.First();
                        if (CanBeRestored != null && CanBeRestored.Value == false)
                        {
                            IsSelected = false;
                            IsEnabled  = false;
                        }
                    }
            }
            // A node that is fully restorable at this point is checked further and may still be
            // downgraded.
            if(CanBeRestored != null && CanBeRestored.Value)
            {
                if(LSettings != null && LSettings.Any())
                {
                    // Some category types need a specific kind of setting. When it is missing the
                    // node drops to null, and if RestoredErrorsHelper has a message for that case
                    // the text "Name: message" is added when the tooltip is blank, or only "\r"
                    // when it already has text.
                    switch (TypeCategory)
                    {
                        case TypeCategory.Applicationsettings:
                            if (!LSettings.Any(s => s is Settings_Registry))
                            {
                                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsRegistry))
                                    CanBeRestoredToolTip += (string.IsNullOrWhiteSpace(CanBeRestoredToolTip) ? String.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsRegistry]) : "\r");
                                CanBeRestored = null;
                            }
                                
                            break;
                        case TypeCategory.InstrumentList:
                            if(!LSettings.Any(s=>s is Settings_InstrumentDataBase))
                            {
                                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsInstrumentDataBase))
                                    CanBeRestoredToolTip += (string.IsNullOrWhiteSpace(CanBeRestoredToolTip) ? String.Format("{0}: {1}", Name,RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsInstrumentDataBase]) : "\r");
                                CanBeRestored = null;
                            }
                            // An instrument list needs both a database and a dictionary setting,
                            // and each missing kind is checked separately.
                            if(!LSettings.Any(s=>s is Settings_InstrumentDictionary))
                            {
                                if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsDictionaty))
                                    CanBeRestoredToolTip += (string.IsNullOrWhiteSpace(CanBeRestoredToolTip) ? String.Format("{0}: {1}", Name,RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsDictionaty]) : "\r");
                                CanBeRestored = null;
                            }
                            break;
                        case TypeCategory.InstrumentData:
                            if(!LSettings.Any(s=>s is Settings_InstrumentDataBaseData))
                            {
                                if(RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NotSettingsDataDataBase))
                                    CanBeRestoredToolTip += (string.IsNullOrWhiteSpace(CanBeRestoredToolTip) ? String.Format("{0}: {1}",Name,RestoredErrorsHelper.Errors[TypeRestoredError.NotSettingsDataDataBase]) : "\r");
                                CanBeRestored = null;
                            }
                            break;
                    }
                }
                else
                {
                    // Reached when the state came from children. Such a node of a concrete type
                    // that is not a tab parent has nothing of its own to restore, so it is
                    // switched off and given the NothingRestore message when one exists.
                    if (TypeCategory != TypeCategory.None && !IsTabParent)
                    {
                        CanBeRestored = false;
                        IsSelected = false;
                        IsEnabled = false;
                        if (RestoredErrorsHelper.Errors.Keys.Contains(TypeRestoredError.NothingRestore))
                            CanBeRestoredToolTip = String.Format("{0}: {1}", Name, RestoredErrorsHelper.Errors[TypeRestoredError.NothingRestore]);
                    }
                }
            }            

            // Without a message of its own, the tooltip falls back to the state text chosen here.
            CanBeRestoredText = states[CanBeRestored != null ? CanBeRestored.Value ? 1u : 0u : 2u];
            if(string.IsNullOrWhiteSpace(CanBeRestoredToolTip))
                CanBeRestoredToolTip = CanBeRestoredText;
        }
        /// <summary>
        /// Plain auto-properties that raise no change notifications; null means only part of the
        /// node can be restored.
        /// </summary>
        public bool? CanBeRestored { get; set; }
        public string CanBeRestoredText { get; set; }
        public string CanBeRestoredToolTip { get; set; }
    }
}
