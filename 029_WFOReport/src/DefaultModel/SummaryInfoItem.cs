/*
 * Holds one named, typed summary entry with an arbitrary payload object and a selection flag,
 * raising change notifications through the Notify base. Name, type and payload are set only by the
 * constructor; only the selection flag can be changed from outside.
 */
namespace WFOReport.Model
{
    using Enums;

    using BrineLia;

    public class SummaryInfoItem : Notify
    {
        #region Class Members

        private string _name;
        private bool _isSelected;
        private TypeSummaryInfoItems _typeSummaryInfoItem;
        private object _tag;

        /// <summary>
        /// Gets the Name
        /// </summary>
        /// <value>The Name</value>
        public string Name
        {
            get { return this._name; }
            private set
            {
                this._name = value;
                // The notification fires from this setter, so it is also raised during
                // construction, before any listener could be attached.
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Gets or sets the _msi
        /// </summary>
        private ManagerSummaryInfo _msi { get; set; }

        /// <summary>
        /// Gets the IsSelected
        /// </summary>
        /// <value>The IsSelected</value>
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                this._isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        public TypeSummaryInfoItems TypeSummaryInfoItem
        {
            get { return this._typeSummaryInfoItem; }
            private set
            {
                this._typeSummaryInfoItem = value;
                OnPropertyChanged(() => TypeSummaryInfoItem);
            }
        }

        public object Tag
        {
            get { return this._tag; }
            private set
            {
                // Unlike the other setters, this one raises no change notification.
                this._tag = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// All three arguments are stored as given, with no null or range checks.
        /// </summary>
        public SummaryInfoItem(string name, TypeSummaryInfoItems typeSummaryInfoItem, object tag)
        {
            this.Name = name;
            this.TypeSummaryInfoItem = typeSummaryInfoItem;
            this.Tag = tag;
        }
        #endregion
    }
}
