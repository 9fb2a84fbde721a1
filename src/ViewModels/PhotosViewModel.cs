/*
 * Keeps the photo list of one member for the photos view. Load binds the list to a member and
 * wraps each of that member's photos. Add imports image files as new Photo rows for that member,
 * and Remove deletes one after confirmation. Each PhotoViewModel receives Remove as its callback,
 * so its RemoveCommand goes through the same path. Reset detaches the list from the member.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using LorneTro.Controllers;
using LorneTro.Models;
using LorneTro.Data;
using System.Collections.ObjectModel;
using LorneTro.Commands;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class PhotosViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        private readonly ObservableCollection<PhotoViewModel> items = new ObservableCollection<PhotoViewModel>();
        private PhotoViewModel selectedItem;
        internal Member Member { get; private set; }

        public PhotosViewModel(IShellController controller)
        {
            this.controller = controller;
            // Add needs Member.Id, so the command is enabled only after Load and until Reset.
            AddCommand = new Command(Add, () => Member != null);
        }

        public virtual PhotoViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (this.selectedItem == value)
                    return;
                this.selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public virtual void Load(Member member)
        {
            this.Member = member;
            // The list is cleared before the null check, so a member with no photo collection
            // shows an empty list.
            items.Clear();
            var photos = member.Photos;
            if (photos != null)
            {
                photos.ForEach(x => items.Add(new PhotoViewModel(controller, x, Remove)));
            }
        }

        private void Remove(PhotoViewModel item)
        {
            if (!controller.AskQuestion("确定要删除该照片?"))
                return;
            using (new WaitCursor())
            {
                using (var session = controller.GenealogyDb.OpenSession())
                {
                    var photo = session.GetPhoto(item.Id);
                    // A row already missing from the database is skipped, but the item is still
                    // removed from the list.
                    if (photo != null)
                    {
                        session.Remove(photo);
                        session.Flush();
                    }
                }

                items.Remove(item);
                // Clears the selection when the removed item was selected, so the view does not
                // keep pointing at it.
                if (item.Equals(selectedItem))
                    SelectedItem = null;
            }
        }

        public virtual void Add()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "照片文件|*.png;*.bmp;*.jpg;*.jpeg;*.gif",
                Title = "选择照片文件..",
                Multiselect = true
            };
            // All chosen files go into one session and are written by a single Flush after the
            // loop. Each new view model holds the bytes already read, so its Content does not
            // query the database.
            if (dlg.ShowDialog(controller.Window).GetValueOrDefault())
            {
                string[] files = dlg.FileNames;
                using (new WaitCursor())
                {
                    using (var session = controller.GenealogyDb.OpenSession())
                    {
                        foreach (var file in files)
                        {
                            var bytes = System.IO.File.ReadAllBytes(file);
                            var photo = new Photo
                            {
                                Name = System.IO.Path.GetFileName(file),
                                OwnerId = Member.Id,
                                Created = DateTime.Now,
                                Memo = null,
                                Content = new ByteArray
                                {
                                    Value = bytes
                                },
                            };
                            session.Add(photo);
                            var vm = new PhotoViewModel(controller, photo, Remove);
                            items.Add(vm);
                        }
                        session.Flush();
                    }
                }
            }
        }

        public virtual ObservableCollection<PhotoViewModel> Items => items;

        public virtual ICommand AddCommand { get; }

        /// <summary>
        /// Returns to the state before Load: no member, no selection and no items, so AddCommand
        /// reports that it cannot execute.
        /// </summary>
        public virtual void Reset()
        {
            SelectedItem = null;
            this.Member = null;
            this.Items.Clear();
        }
    }
}
