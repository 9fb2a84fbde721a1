/*
 * Base view model for editing one person record. It exposes the person's fields as
 * change-notifying properties, keeps the birth and death dates as FormattedDate objects, and
 * manages an optional photo. Init copies a Person model into the view model, and Save copies the
 * edited values back, normalizing the description date and updating the avatar through the given
 * session. Derived classes supply RelationshipName and RaiseOldVersionChanged. The two photo
 * commands only change the Photo property; nothing is stored until Save runs.
 */
using System.Collections.Generic;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public abstract class PersonViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by every instance as the gender picker source. The null entry comes first and
        /// stands for an unspecified gender, so a person with no gender still matches an item.
        /// </summary>
        private static readonly List<DictionaryItem<Models.Gender?>> genderItems;
        static PersonViewModel()
        {
            genderItems = new List<DictionaryItem<Models.Gender?>>();
            genderItems.Add(new DictionaryItem<Models.Gender?>
            {
                Value = null,
                Name = "未指定"
            });
            genderItems.Add(new DictionaryItem<Models.Gender?>
            {
                Value = Models.Gender.Male,
                Name = "男"
            });
            genderItems.Add(new DictionaryItem<Models.Gender?>
            {
                Value = Models.Gender.Female,
                Name = "女"
            });
        }

        private System.Windows.Controls.Control control;
        private FormOptions formOptions;
        /// <summary>
        /// Protected, so derived classes can read or set it directly; a direct write skips the
        /// change notification the property raises.
        /// </summary>
        protected string puMing;
        private string name;
        private int ordinal, status;
        private Models.Gender? gender;
        /// <summary>
        /// Init clears and refills these objects in place, so the handlers attached in the
        /// constructor stay attached to them.
        /// </summary>
        private FormattedDate birthDate = new FormattedDate();
        private FormattedDate deathDate = new FormattedDate();
        private string history;
        private string description;
        private string annotation;
        private int relationship;
        private string appendix;
        protected byte[] photo;

        public FormOptions FormOptions
        {
            get => formOptions;
            set
            {
                if (formOptions != value)
                {
                    formOptions = value;
                    OnPropertyChanged(nameof(FormOptions));
                }
            }
        }

        public virtual System.Windows.Controls.Control Control
        {
            get => control;
            set
            {
                if (control != value)
                {
                    control = value;
                    OnPropertyChanged(nameof(Control));
                }
            }
        }

        protected PersonViewModel()
        {
            // Forwards changes inside the date objects as changes of BirthDate and DeathDate, so
            // bindings on those properties refresh when only part of a date changes.
            birthDate.PropertyChanged += BirthDatePropertyChanged;
            deathDate.PropertyChanged += DeathDatePropertyChanged;

            // The command parameter is used only to find an owner window for the dialog: either a
            // Window itself or the window hosting a control. Anything else leaves the owner null.
            PickPhotoCommand = new Commands.RelayCommand(x =>
            {
                System.Windows.Window window = null;
                if (x is System.Windows.Window)
                {
                    window = x as System.Windows.Window;
                }
                else if (x is System.Windows.Controls.Control)
                {
                    window = System.Windows.Window.GetWindow((x as System.Windows.Controls.Control));
                }
                var dlg = new Microsoft.Win32.OpenFileDialog()
                {
                    Title = "选择照片...",
                    Multiselect = false,
                    Filter = "图片文件|*.png;*.jpg;*.jpeg"
                };
                // Cancelling or closing the dialog yields false or null, and the photo is left
                // unchanged.
                if (!dlg.ShowDialog(window).GetValueOrDefault())
                    return;
                // The whole file is read into memory; the database is untouched until Save.
                this.Photo = System.IO.File.ReadAllBytes(dlg.FileName);
            });
            // Can execute only while the photo field is non-null. Only an explicit No answer
            // aborts; Yes clears the photo.
            RemovePhotoCommand = new Commands.RelayCommand(x =>
            {
                System.Windows.Window window = null;
                if (x is System.Windows.Window)
                {
                    window = x as System.Windows.Window;
                }
                else if (x is System.Windows.Controls.Control)
                {
                    window = System.Windows.Window.GetWindow((x as System.Windows.Controls.Control));
                }
                if (System.Windows.MessageBox.Show(window, "确定要移除该照片吗?", "提示", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                    return;
                this.Photo = null;
            }, x => photo != null);
        }

        private void DeathDatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DeathDate));
        }

        private void BirthDatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(BirthDate));
        }

        public virtual System.Windows.Input.ICommand PickPhotoCommand { get; }

        public virtual System.Windows.Input.ICommand RemovePhotoCommand { get; }

        public virtual int Id { get; internal set; }

        /// <summary>
        /// Returns the shared static list, so all instances bind to the same items.
        /// </summary>
        public virtual IEnumerable<DictionaryItem<Models.Gender?>> GenderSource => genderItems;

        public virtual IEnumerable<DictionaryItem<int>> Statuses => Consts.GetStatuses();

        public virtual string PuMing
        {
            get => puMing;
            set
            {
                if (this.puMing != value)
                {
                    this.puMing = value;
                    OnPropertyChanged(nameof(PuMing));
                }
            }
        }

        public virtual string Name
        {
            get => name;
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public virtual Models.Gender? Gender
        {
            get => gender;
            set
            {
                if (this.gender != value)
                {
                    this.gender = value;
                    OnPropertyChanged(nameof(Gender));
                }
            }
        }

        public virtual FormattedDate BirthDate { get => birthDate; set => birthDate = value; }

        public virtual FormattedDate DeathDate { get => deathDate; set => deathDate = value; }

        public virtual int Status
        {
            get => status;
            set
            {
                if (this.status != value)
                {
                    this.status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Subclasses derive RelationshipName from Relationship, so it is announced as changed as
        /// well.
        /// </summary>
        public virtual int Relationship
        {
            get => relationship;
            set
            {
                if (this.relationship != value)
                {
                    this.relationship = value;
                    OnPropertyChanged(nameof(Relationship));
                    OnPropertyChanged(nameof(RelationshipName));
                }
            }
        }

        public virtual int Ordinal
        {
            get => ordinal;
            set
            {
                if (this.ordinal != value)
                {
                    this.ordinal = value;
                    OnPropertyChanged(nameof(Ordinal));
                }
            }
        }

        public virtual string History
        {
            get => history;
            set
            {
                if (this.history != value)
                {
                    this.history = value;
                    OnPropertyChanged(nameof(History));
                }
            }
        }

        public virtual string Annotation
        {
            get => annotation;
            set
            {
                if (this.annotation != value)
                {
                    this.annotation = value;
                    OnPropertyChanged(nameof(Annotation));
                }
            }
        }

        public virtual string Appendix
        {
            get => appendix;
            set
            {
                if (this.appendix != value)
                {
                    this.appendix = value;
                    OnPropertyChanged(nameof(Appendix));
                }
            }
        }

        public virtual string Description
        {
            get => description;
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Compares array references, not contents, so assigning a different array with the same
        /// bytes still raises a notification.
        /// </summary>
        public virtual byte[] Photo
        {
            get => photo;
            set
            {
                if (photo == value)
                    return;
                photo = value;
                OnPropertyChanged(nameof(Photo));
            }
        }

        /// <summary>
        /// Returns false with a message and writes nothing when puMing is null or empty. Otherwise
        /// it copies every field into source and returns true with message null. The session is
        /// used only for a new avatar row, and that is the only case that flushes here.
        /// </summary>
        internal virtual bool Save(Data.ISession session, Person source, bool formatDescriptionDate, out string message)
        {
            message = null;
            if (string.IsNullOrEmpty(puMing))
            {
                message = "配偶谱名不能为空";
                return false;
            }
            source.PuMing = this.puMing;
            source.Name = name;
            source.Gender = gender;
            source.Status = status;
            source.Ordinal = ordinal;
            source.Relationship = relationship;
            source.History = history;
            // When requested, the date in the description is normalized by
            // DescriptionUtility.CheckDate and written back through the property, so the form
            // shows the stored text.
            if (formatDescriptionDate)
            {
                source.Description = DescriptionUtility.CheckDate(this.description);
                Description = source.Description;
            }
            else
            {
                source.Description = this.description;
            }
            // A description that DescriptionUtility reports as holding death information forces
            // Status to 1 on both the model and the view model, overriding the status chosen in
            // the form.
            if (!string.IsNullOrEmpty(source.Description) && DescriptionUtility.ContainsDeadInfo(source.Description))
            {
                source.Status = 1;
                Status = source.Status;
            }

            source.Annotation = annotation;
            source.Appendix = appendix;
            // Each date is stored as its format plus its value string, the same pair that Init
            // reads back.
            source.BirthDateFmt = birthDate.Format;
            source.BirthDate = birthDate.GetValue();
            source.DeathDateFmt = deathDate.Format;
            source.DeathDate = deathDate.GetValue();
            var avatar = source.Avatar;
            // Three cases are handled. A photo with no existing avatar creates a ByteArray, adds
            // it to the session, links it and flushes. A photo with an avatar overwrites the
            // avatar's bytes. No photo with an existing avatar clears the bytes but keeps the
            // avatar row.
            if (photo != null)
            {
                if (avatar == null)
                {
                    avatar = new ByteArray()
                    {
                        Value = photo
                    };
                    session.Add(avatar);
                    source.Avatar = avatar;
                    session.Flush();
                }
                else
                {
                    avatar.Value = photo;
                }
            }
            else if (avatar != null)
            {
                avatar.Value = null;
            }
            return true;
        }

        /// <summary>
        /// Goes through the property setters, so each changed value raises its notification.
        /// </summary>
        protected virtual void Init(Person person)
        {
            Id = person.Id;
            PuMing = person.PuMing;
            Name = person.Name;
            Relationship = person.Relationship;
            Gender = person.Gender;
            Status = person.Status;
            Ordinal = person.Ordinal;
            History = person.History;
            Description = person.Description;
            Annotation = person.Annotation;
            Appendix = person.Appendix;
            // A missing avatar gives a null photo, which also disables RemovePhotoCommand.
            Photo = person.Avatar?.Value;
            var str = person.BirthDate;
            // A null stored format becomes the enum's default value.
            var fmt = person.BirthDateFmt.GetValueOrDefault();
            // Cleared before filling, so no part of a previously loaded date survives; an empty
            // date string leaves the date blank with the Solar format selected.
            birthDate.Clear();
            if (!string.IsNullOrEmpty(str))
            {
                birthDate.SetValue(fmt, str);
            }
            else
            {
                birthDate.Format = DateFormat.Solar;
            }

            str = person.DeathDate;
            fmt = person.DeathDateFmt.GetValueOrDefault();
            deathDate.Clear();
            if (!string.IsNullOrEmpty(str))
            {
                deathDate.SetValue(fmt, str);
            }
            else
            {
                deathDate.Format = DateFormat.Solar;
            }
        }
        public abstract string RelationshipName { get; }

		internal abstract void RaiseOldVersionChanged(bool isOldVersion);
    }
}
