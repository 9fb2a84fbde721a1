/*
 * Holds a set of on/off display options as bindable view-model state, each a bool field behind a
 * property that raises a change notification. The constructor switches most options on. Init then
 * records the owning workspace and, when that workspace already has a member view model, tells it
 * to reinitialise from these options. The properties share no logic beyond the common setter
 * pattern, so toggling one never changes another.
 */
namespace LorneTro.ViewModels
{
    public class FormOptions : BaseViewModel
    {
        /// <summary>
        /// Every option assigned here starts true. IsOldVersion, HasBirthDeathDate and HasHistory
        /// are not assigned, so they start at the bool default, false.
        /// </summary>
        public FormOptions()
        {
            this.hasName = true;
            this.hasVillage = true;
            this.hasAnnotation = true;
            this.hasSuffix = true;
            this.hasHangNo = true;
            this.hasAppendix = true;
            this.hasPendant = true;

            this.hasSpouseAppendix = true;
            this.hasNoStatChildren = true;
            // This one line goes through the property rather than the field. The setter therefore
            // sees that false and true differ and raises a HasHiddenFromDetails notification
            // during construction; the other lines set fields directly and raise nothing.
            this.HasHiddenFromDetails = true;
            this.hasHiddenFromOutline = true;
            this.hasAppendGong = true;
            this.hasBranchTitle = true;
            this.hasChildSuffix = true;
        }

        #region fields

        /// <summary>
        /// Set by Init; null until Init has run.
        /// </summary>
        private WorkspaceViewModel workspace;

        #endregion

        /// <summary>
        /// Call this after the workspace's MemberViewModel exists if that view model should pick up
        /// the options right away. When it is null, the InitOptions call is skipped and this method
        /// does not retry it. Calling Init again replaces the stored workspace.
        /// </summary>
        internal void Init(WorkspaceViewModel workspace)
        {
            this.workspace = workspace;

            // 选项发送更改后刷新列表
            var vm = workspace.MemberViewModel;
            if (null != vm)
                vm.InitOptions();
        }

        #region properties

        private bool isOldVersion;
        /// <summary>
        /// Every property here repeats this setter pattern: compare, store, then notify, so
        /// assigning the current value raises nothing. The string passed to OnPropertyChanged is
        /// the public property name and has to be kept in step with it on any rename.
        /// </summary>
        public bool IsOldVersion
        {
            get { return isOldVersion; }
            set
            {
                if (isOldVersion != value)
                {
                    isOldVersion = value;
                    this.OnPropertyChanged("IsOldVersion");
                }
            }
        }

        private bool hasName;
        public bool HasName
        {
            get { return hasName; }
            set
            {
                if (hasName != value)
                {
                    hasName = value;
                    this.OnPropertyChanged("HasName");
                }
            }
        }

        private bool hasVillage;
        public bool HasVillage
        {
            get { return hasVillage; }
            set
            {
                if (hasVillage != value)
                {
                    hasVillage = value;
                    this.OnPropertyChanged("HasVillage");
                }
            }
        }

        private bool hasAnnotation;
        public bool HasAnnotation
        {
            get { return hasAnnotation; }
            set
            {
                if (hasAnnotation != value)
                {
                    hasAnnotation = value;
                    this.OnPropertyChanged("HasAnnotation");
                }
            }
        }

        private bool hasSuffix;
        public bool HasSuffix
        {
            get { return hasSuffix; }
            set
            {
                if (hasSuffix != value)
                {
                    hasSuffix = value;
                    this.OnPropertyChanged("HasSuffix");
                }
            }
        }

        private bool hasHangNo;
        public bool HasHangNo
        {
            get { return hasHangNo; }
            set
            {
                if (hasHangNo != value)
                {
                    hasHangNo = value;
                    this.OnPropertyChanged("HasHangNo");
                }
            }
        }

        private bool hasAppendix;
        public bool HasAppendix
        {
            get { return hasAppendix; }
            set
            {
                if (hasAppendix != value)
                {
                    hasAppendix = value;
                    this.OnPropertyChanged("HasAppendix");
                }
            }
        }

        private bool hasPendant;
        public bool HasPendant
        {
            get { return hasPendant; }
            set
            {
                if (hasPendant != value)
                {
                    hasPendant = value;
                    this.OnPropertyChanged("HasPendant");
                }
            }
        }

        private bool hasBranchTitle;
        public bool HasBranchTitle
        {
            get { return hasBranchTitle; }
            set
            {
                if (hasBranchTitle != value)
                {
                    hasBranchTitle = value;
                    this.OnPropertyChanged("HasBranchTitle");
                }
            }
        }

        private bool hasChildSuffix;
        public bool HasChildSuffix
        {
            get { return hasChildSuffix; }
            set
            {
                if (hasChildSuffix != value)
                {
                    hasChildSuffix = value;
                    this.OnPropertyChanged("HasChildSuffix");
                }
            }
        }

        private bool hasSpouseAppendix;
        public bool HasSpouseAppendix
        {
            get { return hasSpouseAppendix; }
            set
            {
                if (hasSpouseAppendix != value)
                {
                    hasSpouseAppendix = value;
                    this.OnPropertyChanged("HasSpouseAppendix");
                }
            }
        }

        private bool hasNoStatChildren;
        /// <summary>
        /// The field is named hasNoStatChildren, but the notification carries the property name
        /// HasNonStatChildren, which is the name listeners see.
        /// </summary>
        public bool HasNonStatChildren
        {
            get { return hasNoStatChildren; }
            set
            {
                if (hasNoStatChildren != value)
                {
                    hasNoStatChildren = value;
                    this.OnPropertyChanged("HasNonStatChildren");
                }
            }
        }

        private bool hasHiddenFromDetails;
        public bool HasHiddenFromDetails
        {
            get { return hasHiddenFromDetails; }
            set
            {
                if (hasHiddenFromDetails != value)
                {
                    hasHiddenFromDetails = value;
                    this.OnPropertyChanged("HasHiddenFromDetails");
                }
            }
        }

        private bool hasHiddenFromOutline;
        public bool HasHiddenFromOutline
        {
            get { return hasHiddenFromOutline; }
            set
            {
                if (hasHiddenFromOutline != value)
                {
                    hasHiddenFromOutline = value;
                    this.OnPropertyChanged("HasHiddenFromOutline");
                }
            }
        }

        private bool hasAppendGong;
        public bool HasAppendGong
        {
            get { return hasAppendGong; }
            set
            {
                if (hasAppendGong != value)
                {
                    hasAppendGong = value;
                    this.OnPropertyChanged("HasAppendGong");
                }
            }
        }

        /// <summary>
        /// This option and HasHistory below are left out of the constructor, so they begin false
        /// while most other flags begin true.
        /// </summary>
        bool hasBirthDeathDate;
        public bool HasBirthDeathDate
        {
            get { return hasBirthDeathDate; }
            set
            {
                if (hasBirthDeathDate != value)
                {
                    hasBirthDeathDate = value;
                    this.OnPropertyChanged("HasBirthDeathDate");
                }
            }
        }

        bool hasHistory;
        public bool HasHistory
        {
            get { return hasHistory; }
            set
            {
                if (hasHistory != value)
                {
                    hasHistory = value;
                    this.OnPropertyChanged("HasHistory");
                }
            }
        }

        #endregion
    }
}
