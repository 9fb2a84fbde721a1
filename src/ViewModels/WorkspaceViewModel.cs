/*
 * Hosts the editor for one family member and that member's spouses. It offers two modes:
 * per-person forms, and a single quick-input text line that is parsed back into records on save.
 * Load pulls a member with related objects from the genealogy database and builds a
 * MemberViewModel at index 0 of Items, followed by one SpouseViewModel per spouse in Ordinal
 * order. Edits to any item set IsDirty. SaveChangesInternal writes everything in one transaction
 * and then refreshes the selected tree node. The commands wire up inserting markers, adding,
 * removing and reordering spouses, switching modes, and saving, optionally followed by moving the
 * tree selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;
using LorneTro.ViewModels.Internal;
using LorneTro.Views;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace LorneTro.ViewModels
{
    public class WorkspaceViewModel : BaseViewModel
    {
        /// <summary>
        /// Spouseship value-to-name map, replaced wholesale by SetSpouseships. It is null until
        /// that first call, which GetSpouseshipName tolerates.
        /// </summary>
        private IDictionary<int, string> spouseshipNames;
        private IDictionary<int, string> relationshipNames;
        /// <summary>
        /// Bound list of spouseship choices, shared by reference with every SpouseViewModel created
        /// here, so SetSpouseships updates all of them in place.
        /// </summary>
        private readonly ObservableCollection<DictionaryItem<int>> spouseships = new ObservableCollection<DictionaryItem<int>>();
        private readonly ObservableCollection<DictionaryItem<int>> relationships = new ObservableCollection<DictionaryItem<int>>();
        private PersonViewModel activeItem;
        /// <summary>
        /// Created once in the constructor and kept at index 0 of Items for the life of this
        /// object. Spouse reordering and removal rely on that slot.
        /// </summary>
        private readonly MemberViewModel memberViewModel;
        private readonly IShellController controller;
        private readonly WorkspacePane pane;
        private bool isQuickInput;
        /// <summary>
        /// Comma-separated quick-input text; segments built here are joined with a full-width
        /// comma. It is rebuilt from the loaded member and parsed back on save while quick input is
        /// on.
        /// </summary>
        private string quickInputSource;
        private string fatherName;
        private string motherName;
        /// <summary>
        /// Preview tree shown beside the quick-input text, holding a single root node rebuilt by
        /// InvalidateQuickInputItems.
        /// </summary>
        private ObservableCollection<TreeViewItem> quickInputItems;
        private readonly TextBox editControl;
        /// <summary>
        /// Member last loaded from the database; null means nothing is loaded, which disables most
        /// commands and forces IsDirty to read false.
        /// </summary>
        private Member member;

        /// <summary>
        /// Refills the relationship list and rebuilds its value-to-name map, then tells the member
        /// view model to refresh. A duplicate Value makes Dictionary.Add throw after the earlier
        /// items were already added to the collection, and in that case the old map stays in place.
        /// </summary>
        internal void SetRelationships(IEnumerable<DictionaryItem<int>> items)
        {
            this.relationships.Clear();
            var dict = new Dictionary<int, string>();
            foreach (var item in items)
            {
                this.relationships.Add(item);
                dict.Add(item.Value, item.Name);
            }
            this.relationshipNames = dict;
            this.memberViewModel?.RaiseRelationshipsChanges();
        }

        internal IEnumerable<DictionaryItem<int>> Spouseships
        {
            get { return this.spouseships; }
        }

        internal IShellController Controller
        {
            get {  return this.controller; }
        }

        public virtual TextBox EditControl
        {
            get { return this.editControl; }
        }

        /// <summary>
        /// Same refill as SetRelationships, for spouseships. Each spouse view model is told to
        /// refresh. When quick input is showing a loaded member, the text and preview are
        /// regenerated too, because spouse labels there come from GetSpouseshipName.
        /// </summary>
        internal void SetSpouseships(IEnumerable<DictionaryItem<int>> items)
        {
            this.spouseships.Clear();
            var dict = new Dictionary<int, string>();
            foreach (var item in items)
            {
                this.spouseships.Add(item);
                dict.Add(item.Value, item.Name);
            }
            this.spouseshipNames = dict;
            if (this.Items != null)
            {
                this.Items.OfType<SpouseViewModel>().ToList().ForEach(x =>
                {
                    x.RaiseSpouseshipsChanges();
                });
            }
            if (this.isQuickInput && this.member != null)
            {
                this.InvalidateQuickInputSource(this.member);
            }
        }

        public virtual PhotosViewModel Photos
        {
            get { return this.controller.Photos; }
        }

        public virtual string FatherName
        {
            get { return this.fatherName; }
            set
            {
                if (this.fatherName == value)
                    return;
                this.fatherName = value;
                this.OnPropertyChanged("FatherName");
            }
        }

        public virtual string MotherName
        {
            get { return this.motherName; }
            set
            {
                if (this.motherName == value)
                    return;
                this.motherName = value;
                this.OnPropertyChanged("MotherName");
            }
        }

        public virtual bool IsQuickInput
        {
            get { return this.isQuickInput; }
            set
            {
                if (this.isQuickInput == value)
                    return;

                this.isQuickInput = value;
                this.OnPropertyChanged("IsQuickInput");
            }
        }

        private bool formatDescriptionDate;
        /// <summary>
        /// Every change is written at once to the database as the property "formatDescriptionDate",
        /// using bool.ToString. This needs GenealogyDb to be non-null. The flag is passed to each
        /// Save call and gates the rebuild after SaveCommand.
        /// </summary>
        public virtual bool FormatDescriptionDate
        {
            get { return this.formatDescriptionDate; }
            set
            {
                if (this.formatDescriptionDate == value)
                    return;
                this.formatDescriptionDate = value;
                using (ISession session = this.controller.GenealogyDb.OpenSession())
                {
                    session.SetProperty("formatDescriptionDate", this.formatDescriptionDate.ToString());
                }
                this.OnPropertyChanged("FormatDescriptionDate");
            }
        }

        public virtual ObservableCollection<TreeViewItem> QuickInputItems
        {
            get { return this.quickInputItems; }
        }

        /// <summary>
        /// Builds the quick-input text from the member view model's segment, then appends each
        /// SpouseViewModel's segment (after a full-width comma) in Items order. Example: a member
        /// with two spouses gives "M，S1，S2". Setting QuickInputSource marks the workspace dirty.
        /// The preview tree is rebuilt afterwards from the same member.
        /// </summary>
        private void InvalidateQuickInputSource(Member member)
        {
            var sb = new StringBuilder();
            sb.Append(this.memberViewModel.ToQuickInputSource(member));
            this.Items.OfType<SpouseViewModel>().ToList().ForEach(svm =>
            {
                sb.Append('，');
                sb.Append(svm.ToQuickInputSource(this.memberViewModel.RelationshipResolver));
            });
            this.QuickInputSource = sb.ToString();
            this.InvalidateQuickInputItems(member);
        }

        /// <summary>
        /// Rebuilds the preview from the Member object passed in, not from the edited text. The
        /// root holds PuMing. Under it come spouses sorted by Ordinal, labelled "spouseship
        /// name:PuMing", where an unknown relationship yields ":PuMing". Each spouse holds its
        /// children sorted by Ordinal. Children get one prefix when female and another for any
        /// other gender, including unset.
        /// </summary>
        internal void InvalidateQuickInputItems(Member member)
        {
            this.quickInputItems.Clear();
            var root = new TreeViewItem() { Header = member.PuMing };
            if (member.Spouses != null)
            {
                foreach (var spouse in member.Spouses.OrderBy(x => x.Ordinal).ToList())
                {
                    var name = GetSpouseshipName(spouse.Relationship) + ":" + spouse.PuMing;
                    var node = new TreeViewItem { Header = name };
                    root.Items.Add(node);
                    if (spouse.Children != null)
                    {
                        foreach (var child in spouse.Children.OrderBy(x => x.Ordinal).ToList())
                        {
                            var cName = child.PuMing;
                            if (child.Gender != Gender.Female)
                            {
                                cName = "儿:" + cName;
                            }
                            else
                            {
                                cName = "女:" + cName;
                            }
                            var n = new TreeViewItem { Header = cName };
                            node.Items.Add(n);
                        }
                    }
                }
            }
            this.quickInputItems.Add(root);
            // The single root is expanded fully so every spouse and child label is visible without
            // clicking.
            root.ExpandSubtree();
        }

        private FormOptions formOptions;

        public ICommand ShowFieldsDialog
        {
            get;
            private set;
        }

        /// <summary>
        /// Subscribed only while the fields dialog is open. On each option change it re-initialises
        /// the member view model's options and stores the whole FormOptions as JSON under
        /// "formOptions". With no database open, the change is neither applied nor stored.
        /// </summary>
        private void HandleFormOptionsChanged(object s, PropertyChangedEventArgs pa)
        {
            var gdb = this.controller.GenealogyDb;
            if (gdb != null)
            {
                var mvm = this.MemberViewModel;
                mvm?.InitOptions();
                var jsonvals = Newtonsoft.Json.JsonConvert.SerializeObject(this.FormOptions);
                using (var session = gdb.OpenSession())
                {
                    session.SetProperty("formOptions", jsonvals);
                }
            }
        }

        /// <summary>
        /// Wires the quick-input edit box from the pane and creates the member view model with the
        /// relationship list and the name lookup. The member view model is added to Items before
        /// the CollectionChanged handler is attached, so that add never marks the workspace dirty.
        /// The command lambdas read controller only when run, so the assignment at the end of the
        /// constructor still happens before any of them can run.
        /// </summary>
        public WorkspaceViewModel(IShellController controller, WorkspacePane pane)
        {
            this.pane = pane;
            this.editControl = pane.quickInputControl.editControl;
            this.quickInputItems = new ObservableCollection<TreeViewItem>();
            this.memberViewModel = new MemberViewModel(this.relationships, this.GetRelationshipName);
            this.memberViewModel.FormOptions = this.FormOptions;
            this.memberViewModel.PropertyChanged += this.HandleMemberPropertyChanged;
            this.Items = new ObservableCollection<PersonViewModel>();
            this.Items.Add(this.memberViewModel);
            this.Items.CollectionChanged += this.HandleSpouseCollectionChanged;
            // Opens the fields window modally over the pane's window. The options-changed handler
            // is attached on Loaded and detached on Closed, so option edits are persisted only
            // while the dialog is up.
            this.ShowFieldsDialog = new RelayCommand((args) =>
            {
                var win = new FieldsWindow();
                win.DataContext = this.FormOptions;
                win.Owner = Window.GetWindow(pane);
                win.Loaded +=  (sender, e) =>
                {
                    if (this.formOptions != null)
                    {
                        this.formOptions.PropertyChanged += this.HandleFormOptionsChanged;
                    }
                };
                win.Closed += (sender, e) =>
                {
                    if(this.formOptions != null)
                    {
                        this.formOptions.PropertyChanged -= this.HandleFormOptionsChanged;
                    }
                };
                win.ShowDialog();
            }, null);
            // Inserts the description marker at the caret when the caret is before the last
            // character. The caret is then placed four characters in, after the colon and before
            // the closing bracket. At or past the last character, the marker is appended after a
            // comma instead. Example: in a 10-character text, a caret at 9 appends.
            this.InsertDescCommand = new Command(() =>
            {
                int pos = this.editControl.SelectionStart;
                if (pos < this.quickInputSource.Length - 1)
                {
                    this.QuickInputSource = this.quickInputSource.Insert(pos, "【简介:】");
                    this.editControl.SelectionStart = pos + 4;
                }
                else
                {
                    this.QuickInputSource = this.quickInputSource + ",【简介:】";
                    // After appending, Length - 1 puts the caret just before the final closing
                    // bracket, so typing goes inside the marker.
                    this.editControl.SelectionStart = this.quickInputSource.Length - 1;
                }
            }, () =>
            {
                return this.isQuickInput;
            });
            // Same insert-or-append rule as the description marker, for a four-character marker.
            // pos + 3 lands after its colon.
            this.InsertHistoryCommand = new Command(() =>
            {
                int pos = this.editControl.SelectionStart;
                if (pos < this.quickInputSource.Length - 1)
                {
                    this.QuickInputSource = this.quickInputSource.Insert(pos, "【赞:】");
                    this.editControl.SelectionStart = pos + 3;
                }
                else
                {
                    this.QuickInputSource = this.quickInputSource + ",【赞:】";
                    this.editControl.SelectionStart = this.quickInputSource.Length - 1;
                }
            }, () =>
            {
                return this.isQuickInput;
            });
            // Same insert-or-append rule, for a five-character marker. Here the caret offset is
            // pos + 5.
            this.InsertAnnotationCommand = new Command(() =>
            {
                int pos = this.editControl.SelectionStart;
                if (pos < this.quickInputSource.Length - 1)
                {
                    this.QuickInputSource = this.quickInputSource.Insert(pos, "【旁注:】");
                    this.editControl.SelectionStart = pos + 5;
                }
                else
                {
                    this.QuickInputSource = this.quickInputSource + ",【旁注:】";
                    this.editControl.SelectionStart = this.quickInputSource.Length - 1;
                }
            }, () =>
            {
                return this.isQuickInput;
            });
            this.InsertAppendixCommand = new Command(() =>
            {
                int pos = this.editControl.SelectionStart;
                if (pos < this.quickInputSource.Length - 1)
                {
                    this.QuickInputSource = this.quickInputSource.Insert(pos, "【后注:】");
                    this.editControl.SelectionStart = pos + 5;
                }
                else
                {
                    this.QuickInputSource = this.quickInputSource + ",【后注:】";
                    this.editControl.SelectionStart = this.quickInputSource.Length - 1;
                }
            }, () =>
            {
                return this.isQuickInput;
            });
            // Unlike the marker commands, this inserts when the caret is on the last character too
            // (<=). It appends only when the caret is at the very end, which leaves the caret
            // after the inserted character.
            this.InsertReturnCharCommand = new Command(() =>
            {
                int pos = this.editControl.SelectionStart;
                if (pos <= this.quickInputSource.Length - 1)
                {
                    this.QuickInputSource = this.quickInputSource.Insert(pos, "※");
                    this.editControl.SelectionStart = pos + 1;
                }
                else
                {
                    this.QuickInputSource = this.quickInputSource + "※";
                    this.editControl.SelectionStart = this.quickInputSource.Length;
                }
            }, () =>
            {
                return this.isQuickInput;
            });
            // Only enabled once a member is loaded.
            this.ToggleQuickInputCommand = new Command(() =>
            {
                // Entering quick input first offers to save pending form edits, then reloads the
                // member from its tree node. Because the mode flag is still false here, Load
                // refreshes the form flags rather than the quick-input text. Declining the save
                // therefore discards the form edits.
                if (!this.isQuickInput)
                {
                    using (ISession session = this.controller.GenealogyDb.OpenSession())
                    {
                        if (this.isDirty && this.controller.AskQuestion("正在切换到快捷录入, 是否保存更改?"))
                        {
                            this.SaveChangesInternal(session);
                        }
                        this.Load(this.memberNode);
                    }
                }
                // The flag flips after the reload. Entering quick input then builds the text from
                // the freshly loaded member. Leaving it pushes the old-version option to every
                // item.
                this.IsQuickInput = !this.isQuickInput;
                if (this.isQuickInput)
                {
                    this.InvalidateQuickInputSource(this.member);
                }else if(this.formOptions != null)
                {
                    foreach (var p in this.Items)
                    {
                        p.RaiseOldVersionChanged(this.FormOptions.IsOldVersion);
                    }
                }
            }, () =>
            {
                return this.member != null;
            });
            // New spouse Ordinal is one past the largest existing one, or 1 if there are none.
            // Example: ordinals 1 and 3 give 4. The spouse is the opposite gender of the member,
            // with a member of unset gender treated as male. It gets the first spouseship whose
            // name contains the matching character; if none matches, Relationship keeps its
            // default. The new view model is appended to Items and made active, but nothing is
            // stored until a save.
            this.AddSpouseCommand = new RelayCommand((args) =>
            {
                int? maxOrdinal = this.Items.OfType<SpouseViewModel>().Max(x => (int?)x.Ordinal);
                var newval = new Spouse
                {
                    OwnerId = this.member.Id,
                    Ordinal = maxOrdinal.HasValue ? maxOrdinal.Value + 1 : 1
                };
                Gender? gender = Gender.Female;
                int? relationship = null;
                if (this.MemberViewModel.Gender == Gender.Female)
                {
                    gender = Gender.Male;
                    relationship = this.spouseships.Where(x => x.Name.Contains("夫")).FirstOrDefault()?.Value;
                }
                else
                {
                    relationship = this.spouseships.Where(x=>x.Name.Contains("妻")).FirstOrDefault()?.Value;
                }
                newval.Gender = gender;
                if(relationship != null) newval.Relationship = (int)relationship;
                var viewModel = new SpouseViewModel(newval, this.spouseships, this.GetSpouseshipName);
                viewModel.FormOptions = this.formOptions;
                this.Items.Add(viewModel);
                viewModel.RaiseOldVersionChanged(formOptions.IsOldVersion);
                this.ActiveItem = viewModel;
            }, _ =>
            {
                return this.member != null;
            });
            // After a successful save with date formatting on, the quick-input text is regenerated
            // from the member on the edit box's dispatcher. That way it matches the loaded data
            // rather than what was typed.
            this.SaveCommand = new RelayCommand((args) =>
            {
                this.SaveChanges(() =>
                {
                    if (this.formatDescriptionDate)
                    {
                        this.editControl.Dispatcher.Invoke(new Action(()=>
                        {
                            if (this.IsQuickInput)
                            {
                                this.InvalidateQuickInputSource(this.member);
                            }
                        }));
                    }
                });
            }, _ =>
            {
                return this.member != null;
            });
            // A spouse with Id > 0 is already stored. After confirmation it is deleted and flushed
            // in its own session, outside any save transaction. A spouse that was never saved is
            // only dropped from Items. Either way Remove then picks a new active item.
            this.RemoveSpouseCommand = new RelayCommand((args) =>
            {
                var item = this.activeItem as SpouseViewModel;
                if (item != null)
                {
                    if (item.Id > 0)
                    {
                        if (!this.controller.AskQuestion("确定要删除该配偶?"))
                            return;
                        using (ISession session = this.controller.GenealogyDb.OpenSession())
                        {
                            Spouse newval = session.FindSpouse(item.Id);
                            if (newval != null)
                            {
                                session.Remove(newval);
                                session.Flush();
                            }
                        }
                    }
                    this.Remove(item);
                }
            }, (args) =>
            {
                return this.activeItem != null && this.activeItem is SpouseViewModel;
            });
            // Enabled only for a spouse at index 2 or beyond, because index 0 is the member and
            // index 1 is the first spouse.
            this.SweepLeftCommand = new RelayCommand((x) =>
            {
                if(this.activeItem != null && this.activeItem is SpouseViewModel)
                {
                    var item = this.activeItem as SpouseViewModel;
                    this.SweepLeft(item);
                }
            }, (x) =>
            {
                if (this.activeItem != null && this.activeItem is SpouseViewModel)
                {
                    var item = this.activeItem as SpouseViewModel;
                    return this.Items.IndexOf(item) > 1;
                }
                return false;
            });
            // Enabled for any spouse that is not the last item in Items.
            this.SweepRightCommand = new RelayCommand((x) =>
            {
                if(this.activeItem != null && this.activeItem is SpouseViewModel)
                {
                    var item = this.activeItem as SpouseViewModel;
                    this.SweepRight(item);
                }
            }, (x) =>
            {
                if (this.activeItem != null && this.activeItem is SpouseViewModel)
                {
                    var item = this.activeItem as SpouseViewModel;
                    return this.Items.IndexOf(item) < this.Items.Count-1;
                }
                return false;
            });
            // Saves, then selects the next sibling of the selected tree node. Top-level nodes have
            // no parent item, so their list is the tree view's own Items. On the last sibling the
            // index reaches Count and nothing changes. SetFocusView(true) is called before
            // selecting, so the next Load focuses the editor.
            this.SaveAndNextCommand = new RelayCommand(_ =>
            {
                this.SaveChanges(()=>
                {
                    var item = this.controller.Tree.SelectedNode;
                    if (item == null)
                        return;
                    var view = this.controller.Tree.View;
                    var parent = item.Parent as TreeViewItem;
                    var list = item.Parent != null ? parent.Items : view.Items;
                    var index = list.IndexOf(item);
                    index++;
                    if(index < list.Count)
                    {
                        var siblingNode = list[index];
                        if(siblingNode is TreeViewItem)
                        {
                            view.Dispatcher.Invoke(new Action(() =>
                            {
                                this.SetFocusView(true);
                                (siblingNode as TreeViewItem).IsSelected = true;
                            }));
                        }
                    }
                });
            }, (x) =>
            {
                return this.isQuickInput;
            });
            // Saves, expands the selected node inside a NodeExpandingContext, and then selects its
            // first child if that entry is a TreeViewItem. When the node has no items, or the
            // first entry is of another type, the selection stays put.
            this.SaveAndChildCommand = new RelayCommand(_ =>
            {
                this.SaveChanges(() =>
                {
                    var dispatcher = this.controller.Tree.View.Dispatcher;
                    var item = this.controller.Tree.SelectedNode;
                    if (item == null)
                        return;
                    using (new NodeExpandingContext())
                    {
                        dispatcher.Invoke(new Action(() =>
                        {
                            item.IsExpanded = true;
                        }));
                    }
                    if (item == null || item.Items.Count ==0)
                        return;
                    var firstChild = item.Items[0] as TreeViewItem;
                    if (firstChild == null)
                        return;
                    dispatcher.Invoke(new Action(() =>
                    {
                        this.SetFocusView(true);
                        firstChild.IsSelected = true;
                    }));
                });
            }, (x) =>
            {
                return this.isQuickInput;
            });
            // Saves, then moves to the next sibling of the selected node's parent. A node with no
            // parent leaves the selection unchanged.
            this.SaveAndUncleCommand = new RelayCommand(_ =>
            {
                this.SaveChanges(() =>
                {
                    var item = this.controller.Tree.SelectedNode;
                    if (item == null || item.Parent == null)
                        return;
                    item = item.Parent as MemberNode;
                    var view = this.controller.Tree.View;
                    var parent = item.Parent as TreeViewItem;
                    var list = item.Parent != null ? parent.Items : view.Items;
                    var index = list.IndexOf(item);
                    index++;
                    if (index < list.Count)
                    {
                        var siblingNode = list[index];
                        if (siblingNode is TreeViewItem)
                        {
                            view.Dispatcher.Invoke(new Action(() =>
                            {
                                this.SetFocusView(true);
                                (siblingNode as TreeViewItem).IsSelected = true;
                            }));
                        }
                    }
                });
            }, (x) =>
            {
                return this.isQuickInput;
            });
            this.controller = controller;
            this.pane = pane;
        }

        bool focusViewAfterLoaded = false;
        /// <summary>
        /// Sets a one-shot request that the next Load consumes by calling FocusView and then
        /// clearing the flag.
        /// </summary>
        public void SetFocusView(bool focusViewAfterLoaded)
        {
            this.focusViewAfterLoaded = focusViewAfterLoaded;
        }

        /// <summary>
        /// In quick-input mode, focuses the text box and puts the caret on the first ASCII or
        /// full-width comma, which is the end of the member's own segment. If there is no comma,
        /// the caret is not moved. In form mode, focuses the active item's control, if there is
        /// one.
        /// </summary>
        internal void FocusView()
        {
            if (this.isQuickInput)
            {
                this.editControl.Focus();
                var source = this.editControl.Text;
                if (source != null)
                {
                    for (int i = 0; i < source.Length; i++)
                    {
                        var c = source[i];
                        if (c == ',' || c == '，')
                        {
                            this.editControl.CaretIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (this.activeItem != null)
                {
                    this.activeItem.Control.Focus();
                }
            }
        }

        /// <summary>
        /// Any collection change marks the workspace dirty, including removes and moves. Only
        /// spouse view models arriving through an Add action get their PropertyChanged handler
        /// attached.
        /// </summary>
        private void HandleSpouseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                e.NewItems.OfType<SpouseViewModel>().ToList().ForEach(x =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                        x.PropertyChanged += this.HandleSpousePropertyChanged;
                });
            }
            this.IsDirty = true;
        }

        private void HandleMemberPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsDirty = true;
        }

        public virtual MemberViewModel MemberViewModel
        {
            get { return this.memberViewModel; }
        }

        public virtual bool IsReadOnly { get; set; }

        public virtual PersonViewModel ActiveItem
        {
            get { return this.activeItem; }
            set
            {
                if (this.activeItem == value)
                    return;
                this.activeItem = value;
                this.OnPropertyChanged("ActiveItem");
            }
        }

        /// <summary>
        /// True until Load stores a member, and again after Reset. Load and Reset raise its change
        /// notice by name.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return this.member == null; }
        }

        public virtual ObservableCollection<PersonViewModel> Items { get; private set; }

        /// <summary>
        /// Returns null when no map has been set yet or the key is absent. Callers get a null label
        /// rather than an exception.
        /// </summary>
        internal string GetRelationshipName(int key)
        {
            string val = null;
            if(this.relationshipNames != null && this.relationshipNames.TryGetValue(key, out val))
            {
                return val;
            }
            return null;
        }

        internal string GetSpouseshipName(int key)
        {
            string val = null;
            if (this.spouseshipNames != null && this.spouseshipNames.TryGetValue(key, out val))
            {
                return val;
            }
            return null;
        }

        private bool isDirty;

        public bool IsDirty
        {
            // Reads false whenever there is no open database or no loaded member, whatever the
            // stored flag says. The setter still stores and notifies.
            get { return this.controller.GenealogyDb != null && this.member != null ? this.isDirty : false; }
            set
            {
                if (this.isDirty == value)
                    return;
                this.isDirty = value;
                this.OnPropertyChanged("IsDirty");
            }
        }

        private MemberNode memberNode;

        /// <summary>
        /// Throws on a null node. Within one session it loads the member with related objects,
        /// re-applies form options to the member view model, and replaces every spouse view model
        /// with fresh ones in Ordinal order. The list changes mark the workspace dirty, so IsDirty
        /// is cleared last.
        /// </summary>
        public virtual void Load(MemberNode memberNode)
        {
            if (memberNode == null)
                throw new ArgumentNullException("memberNode");
            Member member = null;
            var id = memberNode.MemberIndex.Id;
            using (ISession session = this.controller.GenealogyDb.OpenSession())
            {
                member = session.GetMemberWithRelatedObjects(id);
                this.memberViewModel.FormOptions = this.FormOptions;
                this.memberViewModel.InitOptions();
                this.memberViewModel.Load(member);
                // Spouses are removed by snapshot so Items is not modified while it is being
                // enumerated. The member view model at index 0 is kept.
                var existed = this.Items.Where(x => x is SpouseViewModel).ToArray();
                foreach(var e in existed)
                {
                    this.Items.Remove(e);
                }
                foreach(var spouse in member.Spouses.OrderBy(x=>x.Ordinal))
                {
                    var viewModel = new SpouseViewModel(spouse, this.spouseships, this.GetSpouseshipName);
                    viewModel.FormOptions = this.FormOptions;
                    this.Items.Add(viewModel);
                }
                this.FatherName = this.memberViewModel.FatherName;
                // A MotherIndex of 0 or below counts as "no mother" and clears the name. Otherwise
                // it indexes the member view model's Mothers list.
                if(this.memberViewModel.MotherIndex > 0)
                {
                    this.MotherName = this.memberViewModel.Mothers[this.memberViewModel.MotherIndex].Name;
                }
                else
                {
                    this.MotherName = null;
                }
                if (this.isQuickInput)
                {
                    this.InvalidateQuickInputSource(member);
                }else if(this.formOptions != null)
                {
                    foreach(var p in this.Items)
                    {
                        p.RaiseOldVersionChanged(this.FormOptions.IsOldVersion);
                    }
                }
                this.controller.Photos.Load(member);
                this.ActiveItem = this.memberViewModel;
                // The member and node are stored only after the view models, preview and photos
                // have been built. Until then, commands still see the previous member.
                this.member = member;
                this.memberNode = memberNode;
                this.OnPropertyChanged("IsEmpty");
                this.IsDirty = false;
            }
            if (this.focusViewAfterLoaded)
            {
                this.FocusView();
                this.focusViewAfterLoaded = false;
            }
        }

        public MemberNode MemberNode
        {
            get { return this.memberNode; }
        }

        private void HandleSpousePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsDirty = true;
        }

        public virtual string QuickInputSource
        {
            get { return this.quickInputSource; }
            set
            {
                if (this.quickInputSource == value)
                    return;
                this.quickInputSource = value;
                this.IsDirty = true;
                this.OnPropertyChanged("QuickInputSource");
            }
        }

        /// <summary>
        /// Runs one transaction. In quick-input mode the text is first parsed into tokens using
        /// both name maps and applied by QuickInputUpdater. Then the member and each spouse view
        /// model are saved with the date-formatting flag. Any Save that returns false throws its
        /// message, which rolls back and rethrows. The transaction is disposed in every case.
        /// </summary>
        internal void SaveChangesInternal(ISession session)
        {
            MemberIndex indexNode;
            Transactional tx = null;
            try
            {
                tx = session.BeginTransaction();
                QuickInputUpdater qiu = null;
                if (this.isQuickInput)
                {
                    qiu = new QuickInputUpdater(this);
                    var tokens = MemberParser.Create().SetSpouseshipNames(this.spouseshipNames).SetRelationshipNames(this.relationshipNames).Parse(quickInputSource);
                    qiu.Execute(session, tokens);
                }
                string message = null;
                if (!this.memberViewModel.Save(session, this.formatDescriptionDate,out message))
                {
                    throw new Exception(message);
                }
                var spouseViewModels = this.Items.OfType<SpouseViewModel>().ToList();
                foreach (var vm in spouseViewModels)
                {
                    if (!vm.Save(session, this.formatDescriptionDate, out message))
                    {
                        throw new Exception(message);
                    }
                }
                var memberId = this.memberViewModel.Id;
                // The index record is read inside the transaction, before the updater's post
                // action and the commit. It is used afterwards to refresh the tree node.
                indexNode = session.GetMemberIndex(memberId);
                if (qiu != null)
                {
                    qiu.ExecutePostAction();
                }
                tx.Commit();
                this.IsDirty = false;
                if (this.memberNode != null)
                {
                    // In form mode the node refreshes from the new index. In quick-input mode the
                    // node is collapsed and rebound to the new index, keeping the old
                    // NamingStrategy, and its children are cleared. A LoadingNode placeholder is
                    // added when the index reports children, so that child rows are built again
                    // later.
                    this.controller.Invoke(() =>
                    {
                        if (!this.isQuickInput)
                        {
                            this.memberNode.Invalidate(indexNode);
                        }
                        else
                        {
                            indexNode.NamingStrategy = this.memberNode.MemberIndex.NamingStrategy;
                            this.memberNode.IsExpanded = false;
                            this.memberNode.DataContext = indexNode;
                            this.memberNode.Items.Clear();
                            indexNode.Invalidate();
                            if (indexNode.HasChildren)
                            {
                                this.memberNode.Items.Add(new LoadingNode());
                            }
                        }
                    });
                }
            }
            catch (Exception e)
            {
                if (tx != null)
                    tx.Rollback();
                throw e;
            }
            finally
            {
                if (tx != null)
                    tx.Dispose();
            }
        }

        /// <summary>
        /// Saves without the progress wrapper or a success message. An empty or whitespace-only
        /// PuMing makes it return quietly instead of reporting, and exceptions from the save reach
        /// the caller.
        /// </summary>
        internal virtual void SaveChangesSilent()
        {
            var puming = this.memberViewModel.PuMing;
            if (puming == null || puming.Trim().Length == 0)
                return;
            using (ISession session = this.controller.GenealogyDb.OpenSession())
            {
                this.SaveChangesInternal(session);
            }
        }

        /// <summary>
        /// Rejects a blank PuMing with an error message, then runs the save inside
        /// controller.BeginAction. The postAction runs only after SaveChangesInternal returns
        /// without throwing, followed by the success message. The post actions above send their UI
        /// work through Dispatcher.Invoke.
        /// </summary>
        public virtual void SaveChanges(Action postAction =null)
        {
            var puming = this.memberViewModel.PuMing;
            if (puming == null || puming.Trim().Length == 0)
            {
                this.controller.Error("谱名不能为空", null);
                return;
            }
            this.controller.BeginAction((monitor) =>
            {
                using (ISession session = this.controller.GenealogyDb.OpenSession())
                {
                    this.SaveChangesInternal(session);
                }
                if (postAction != null)
                    postAction.Invoke();
                this.controller.Information("人员信息成功保存");
            }, "保存人员信息");
        }

        public virtual ICommand InsertDescCommand { get; private set; }
        public virtual ICommand InsertHistoryCommand { get; private set; }
        public virtual ICommand InsertAnnotationCommand { get; private set; }
        public virtual ICommand InsertAppendixCommand { get; private set; }
        public virtual ICommand InsertReturnCharCommand { get; private set; }
        public virtual ICommand SaveCommand { get; private set; }
        public virtual ICommand AddSpouseCommand { get; private set; }
        public virtual ICommand RemoveSpouseCommand { get; private set; }
        public virtual ICommand SweepLeftCommand { get; private set; }
        public virtual ICommand SweepRightCommand { get; private set; }
        public virtual ICommand ToggleQuickInputCommand { get; private set; }
        public virtual ICommand SaveAndNextCommand { get; private set; }
        public virtual ICommand SaveAndChildCommand { get; private set; }
        public virtual ICommand SaveAndUncleCommand { get; private set; }

        /// <summary>
        /// Swaps a spouse with its left neighbour, both in Items and in Ordinal. Index 1 is the
        /// leftmost spouse slot, so the member at 0 is never displaced. ActiveItem is set to the
        /// neighbour first so the ordinal swap can go through activeItem. Example: [M, A(1), B(2)]
        /// with B gives [M, B(1), A(2)], with B active.
        /// </summary>
        internal virtual void SweepLeft(SpouseViewModel item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            var index = this.Items.IndexOf(item);
            if (index > 1)
            {
                this.ActiveItem = this.Items[index - 1];

                var temp = item.Ordinal;
                this.Items.Remove(item);
                this.Items.Insert(index - 1, item);
                item.Ordinal = this.activeItem.Ordinal;
                this.activeItem.Ordinal = temp;
                this.ActiveItem = item;
            }
        }

        /// <summary>
        /// Mirror of SweepLeft. Example: [M, A(1), B(2)] with A gives [M, B(1), A(2)], with A
        /// active.
        /// </summary>
        internal virtual void SweepRight(SpouseViewModel item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            var index = this.Items.IndexOf(item);
            if (index < this.Items.Count - 1)
            {
                this.ActiveItem = this.Items[index + 1];

                var temp = item.Ordinal;
                this.Items.Remove(item);
                this.Items.Insert(index + 1, item);
                item.Ordinal = this.activeItem.Ordinal;
                this.activeItem.Ordinal = temp;
                this.ActiveItem = item;
            }
        }

        /// <summary>
        /// Ignores an item not in Items. If the removed spouse is active, the next item becomes
        /// active, or the previous one when it is last. With a single spouse at index 1, that
        /// previous item is the member view model.
        /// </summary>
        internal virtual void Remove(SpouseViewModel item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            var index = this.Items.IndexOf(item);
            if (index < 0)
                return;
            if (item == this.activeItem)
            {
                if (index < this.Items.Count - 1)
                {
                    this.ActiveItem = this.Items[index + 1];
                }
                else
                {
                    this.ActiveItem = this.Items[index - 1];
                }
            }
            this.Items.Remove(item);
        }

        /// <summary>
        /// Forgets the loaded member and node and resets photos. Items, the quick-input text and
        /// the preview are left as they are. IsEmpty then reads true and IsDirty false.
        /// </summary>
        public virtual void Reset()
        {
            this.member = null;
            this.memberNode = null;
            this.Photos.Reset();
            this.OnPropertyChanged("IsEmpty");
            this.IsDirty = false;
        }

        /// <summary>
        /// Assigning a non-null value calls its Init with this workspace. Load copies the current
        /// value into the member view model and each new spouse view model.
        /// </summary>
        public FormOptions FormOptions
        {
            get { return this.formOptions; }
            set
            {
                if (this.formOptions != value)
                {
                    this.formOptions = value;
                    if(this.formOptions != null)
                    {
                        this.formOptions.Init(this);
                    }
                    this.OnPropertyChanged("FormOptions");
                }
            }
        }
    }
}
