/*
 * Backs a dialog that saves a new typographic layout record, built either from the user's chosen
 * type, layout and page options or from an existing TypographicElement being imported. The bound
 * properties hold the user's input. CreateCommand checks that a name was given, serializes the
 * element to bytes, adds a Typographic to the settings store, exposes it as Result and closes the
 * window with DialogResult true. CancelCommand closes the window without setting DialogResult, so
 * the caller's ShowDialog returns false and Result stays null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.ViewModels;
using LorneTro.ViewModels;

namespace LorneTro.Typographics.ViewModels
{
    public class CreateViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        /// <summary>
        /// The owner of the message boxes and the window both commands close; setting its
        /// DialogResult works only while it is shown as a dialog.
        /// </summary>
        private readonly Window window;
        private string name;
        private string category;
        private TypographicType type;
        private TypographicLayout layout;
        private string description;
        private IEnumerable<string> categorySource;
        private bool isDoublePage;

        /// <summary>
        /// Null until CreateCommand succeeds; after that it is the record that was added to the
        /// settings store.
        /// </summary>
        public virtual Typographic Result { get; private set; }

        /// <summary>
        /// The choices for the category field come from the first constructor; the import
        /// constructor leaves this null.
        /// </summary>
        public virtual IEnumerable<string> CategorySource 
        {
            get { return categorySource; }
            set { categorySource = value; }
        }

        /// <summary>
        /// Defaults to true for a new layout; the import constructor overwrites it with the model's
        /// value.
        /// </summary>
        private bool isLeftOpen = true;

        /// <summary>
        /// Creates the view model for a brand-new layout; the element is built only when
        /// CreateCommand runs, from the type, layout and page flags current at that moment.
        /// </summary>
        public CreateViewModel(IShellController controller, Window window, IEnumerable<string> categorySource)
        {            
            this.categorySource = categorySource;
            this.controller = controller;
            this.window = window;

            // Only this constructor turns IsEnabled on; after the import constructor it stays
            // false.
            IsEnabled = true;

            this.CreateCommand = new RelayCommand((args) =>
            {
                // Null and empty names are refused with a warning and the window stays open; a
                // name made only of spaces passes this check.
                if (this.name == null || name.Length == 0)
                {
                    MessageBox.Show(window, "版式名称不能为空", window.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                try
                {
                    // The paper kind is fixed to A4 and the details and outline sections start
                    // enabled; only the type, the layout and the two page flags come from the
                    // user.
                    TypographicElement element = new TypographicElement() 
                    {
                        Layout = this.layout,
                        Type = this.type,
                        PaperKind = "A4",
                        IsLeftOpen = isLeftOpen,
                        IsDoublePage = isDoublePage,
                        Details = 
                        {
                            IsEnabled = true
                        },
                        Outline = 
                        {
                            IsEnabled = true
                        }
                    };
                    // The element is stored as its serialized bytes, so anything reading the
                    // record must deserialize Model to get the layout back.
                    byte[] model = element.ToBytes();
                    var item = new Typographic();
                    item.Name = this.name;
                    item.Category = this.category;
                    item.Description = this.description;
                    item.Created = DateTime.Now;
                    item.Model = model;
                    // The record is added inside a settings scope that is disposed immediately,
                    // before Result is exposed and the window closes.
                    using (var settings = Platform.OpenSettings()) 
                    {
                        settings.Typographics.Add(item);
                    }
                    // Result is set before the window closes so the caller can read it as soon as
                    // ShowDialog returns true.
                    this.Result = item;
                    this.window.DialogResult = true;
                    this.window.Close();
                }
                catch (Exception ex)
                {
                    // Any failure while serializing or saving is shown as an error and the window
                    // stays open for another try; Result keeps its previous value.
                    MessageBox.Show(window, "创建版式失败:" + ex.Message, window.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, null);

            // Closing without a DialogResult makes the caller's ShowDialog return false.
            this.CancelCommand = new RelayCommand((args) =>
            {
                this.window.Close();
            }, null);
        }

        public virtual bool IsEnabled { get; private set; }

        /// <summary>
        /// Import path: the given element is saved exactly as passed. Only its type, layout and
        /// page flags are copied into the bound properties for display, so changing those
        /// properties later does not alter the saved bytes.
        /// </summary>
        public CreateViewModel(IShellController controller, Window window, TypographicElement model)
        {
            // A null model is rejected at once because CreateCommand serializes it.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            this.controller = controller;
            this.window = window;

            this.type = model.Type;
            this.layout = model.Layout;
            this.isLeftOpen = model.IsLeftOpen;
            this.isDoublePage = model.IsDoublePage;

            this.CreateCommand = new RelayCommand((args) =>
            {
                if (this.name == null || name.Length == 0)
                {
                    MessageBox.Show(window, "版式名称不能为空", window.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                try
                {
                    byte[] form = model.ToBytes();
                    var item = new Typographic();
                    item.Name = this.name;
                    item.Category = this.category;
                    item.Description = this.description;
                    item.Created = DateTime.Now;
                    item.Model = form;
                    using (var settings = Platform.OpenSettings()) 
                    {
                        settings.Typographics.Add(item);
                    }
                    this.window.DialogResult = true;
                    this.Result = item;
                    this.window.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(window, "导入版式失败:" + ex.Message, window.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, null);

            this.CancelCommand = new RelayCommand((args) =>
            {
                this.window.Close();
            }, null);
        }

        /// <summary>
        /// Each setter below returns early when the value is equal, so PropertyChanged fires only
        /// on a real change.
        /// </summary>
        public virtual string Name {
            get { return this.name; }
            set {
                if (this.name == value)
                {
                    return;
                }
                this.name = value;
                OnPropertyChanged("Name");
            }
        }

        public virtual string Category
        {
            get { return this.category; }
            set {
                if (this.category == value)
                {
                    return;
                }
                this.category = value;
                OnPropertyChanged("Category");
            }
        }

        public virtual string Description
        {
            get { return this.description; }
            set
            {
                if (this.description == value)
                {
                    return;
                }
                this.description = value;
                OnPropertyChanged("Description");
            }
        }

        public virtual TypographicType Type
        {
            get { return this.type; }
            set
            {
                if (this.type == value)
                {
                    return;
                }
                this.type = value;
                OnPropertyChanged("Type");
            }
        }

        public virtual TypographicLayout Layout
        {
            get { return this.layout; }
            set
            {
                if (this.layout == value)
                {
                    return;
                }
                this.layout = value;
                OnPropertyChanged("Layout");
            }
        }

        public virtual bool IsLeftOpen
        {
            get { return isLeftOpen; }
            set
            {
                if (this.isLeftOpen == value)
                {
                    return;
                }
                this.isLeftOpen = value;
                OnPropertyChanged("IsLeftOpen");
            }
        }

        public virtual bool IsDoublePage
        {
            get { return isDoublePage; }
            set
            {
                if (this.isDoublePage == value)
                {
                    return;
                }
                isDoublePage = value;
                OnPropertyChanged("IsDoublePage");
            }
        }

        public virtual System.Windows.Input.ICommand CreateCommand { get; private set; }

        public virtual System.Windows.Input.ICommand CancelCommand { get; private set; }
    }
}
