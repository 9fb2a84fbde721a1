/*
 * Wraps one stored Photo model for display and editing. Name and Memo write straight into the
 * wrapped model, and SaveCommand then copies those two values to the database copy in a fresh
 * session. The image bytes are loaded lazily on the first read of Content. RemoveCommand hands
 * this instance to a callback supplied by the owner.
 */
using LorneTro.Controllers;
using LorneTro.Models;
using LorneTro.Commands;
using System;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class PhotoViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        private readonly Photo photo;

        public virtual int Id { get => photo.Id; }

        public PhotoViewModel(IShellController controller, Photo photo, Action<PhotoViewModel> removeAction = null)
        {
            this.controller = controller;
            this.photo = photo;
            // Loads the stored row by Id in its own session, rather than attaching the wrapped
            // model, and copies only Name and Memo into it.
            SaveCommand = new Command(() =>
            {
                using (new WaitCursor())
                {
                    using (var s = this.controller.GenealogyDb.OpenSession())
                    {
                        var stored = s.GetPhoto(this.photo.Id);
                        stored.Name = this.photo.Name;
                        stored.Memo = this.photo.Memo;
                        s.Flush();
                    }
                }
                this.controller.Information("保存成功");
            });
            RemoveCommand = new Command(() =>
            {
                // Without a callback the command does nothing.
                removeAction?.Invoke(this);
            });
        }

        public virtual DateTime Created => photo.Created;

        public virtual string Name
        {
            get => photo.Name;
            set
            {
                if (photo.Name == value)
                    return;
                photo.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public virtual string Memo
        {
            get => photo.Memo;
            set
            {
                if (photo.Memo == value)
                    return;
                photo.Memo = value;
                OnPropertyChanged(nameof(Memo));
            }
        }

        public virtual byte[] Content
        {
            get
            {
                // Loaded once and cached on the model. If the lookup returns null, each later read
                // queries again and yields null.
                if (photo.Content == null)
                {
                    using (var session = controller.GenealogyDb.OpenSession())
                    {
                        var content = session.GetPhotoContent(this.Id);
                        photo.Content = content;
                    }
                }
                return photo.Content?.Value;
            }
        }

        public virtual System.Windows.Input.ICommand RemoveCommand { get; }

        public virtual System.Windows.Input.ICommand SaveCommand { get; }
    }
}
