/*
 * Edits three settings lists for the genealogy database: general properties, parent–child
 * relationships and spouse relationships, each held in a SectionViewModel. LoadAsync reads all
 * three in one session on a worker task, then adds them on the UI thread and enables ApplyCommand.
 * Apply validates the names, serialises each list to JSON, stores them as database properties, and
 * then pushes the enabled relationship and spouse entries into the workspace.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class PropertiesViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        private readonly Window dialog;

        private bool isLoaded;
        private readonly SectionViewModel<string> items = new SectionViewModel<string>();
        private readonly SectionViewModel<int> relationships = new SectionViewModel<int>();
        private readonly SectionViewModel<int> spouseships = new SectionViewModel<int>();

        public PropertiesViewModel(IShellController controller, Window dialog)
        {
            this.controller = controller;
            this.dialog = dialog;
            items = new SectionViewModel<string>();
            // New property rows are marked custom, so SectionViewModel's RemoveCommand can delete
            // them.
            items.ItemFactory = section => new SettingsItem<string>() { IsCustom = true };
            // New relationship rows get a value one above the current maximum; for values 1, 2 and
            // 5 the new row gets 6. The cast to int? makes Max return null on an empty list, and
            // the new row then starts at 1.
            Func<SectionViewModel<int>, SettingsItem<int>> factory = section => {
                var item = new SettingsItem<int>() { IsCustom = true };
                var value = section.Items.Max(x => (int?)x.Value);
                if (value is int) {
                    item.Value = (int)value + 1;
                }
                else {
                    item.Value = 1;
                }
                return item;
            };
            spouseships.ItemFactory = factory;
            relationships.ItemFactory = factory;
            CloseCommand = new Command(() => dialog.Close(), null);
            ApplyCommand = new Command(() => {
                var message = default(string);
                // Validation runs on the UI thread before anything is saved, and a failure only
                // shows its message.
                if(!Validate(out message)) {
                    this.controller.Error(message, null);
                    return;
                }
                SaveAsync().ContinueWith(task => {
                    // The outcome is handled through controller.Invoke because it reads the bound
                    // collections and updates the workspace.
                    this.controller.Invoke(() => {
                        if(task.IsFaulted) {
                            this.controller.Error("保存更改出现异常", task.Exception);
                            return;
                        }
                        // Disabled entries are still saved, but they are left out of the
                        // workspace. An entry's Alias is used in place of its Name when set.
                        var items = this.relationships.Items.Where(o => !o.IsDisabled).Select(o => {
                            var value = o.Value;
                            var name = !string.IsNullOrEmpty(o.Alias) ? o.Alias : o.Name;
                            return new DictionaryItem<int>(name, value);
                        }).ToList();
                        controller.Workspace.SetRelationships(items);
                        items = this.spouseships.Items.Where(o => !o.IsDisabled).Select(o => {
                            var value = o.Value;
                            var name = !string.IsNullOrEmpty(o.Alias) ? o.Alias : o.Name;
                            return new DictionaryItem<int>(name, value);
                        }).ToList();
                        controller.Workspace.SetSpouseships(items);
                        controller.Information("保存成功");
                    });
                });
            }, () => isLoaded);
        }

        /// <summary>
        /// Spouse entries are checked before relationship entries, and only the first failing
        /// message is returned. Property rows are not checked.
        /// </summary>
        private bool Validate(out string message)
        {
            message = null;
            if (spouseships.Items.Where(x => string.IsNullOrEmpty(x.Name)).Any()) {
                message = "无效的配偶关系信息, 不允许存在空名称";
                return false;
            }
            if (relationships.Items.Where(x => string.IsNullOrEmpty(x.Name)).Any()) {
                message = "无效的父/母子关系信息, 不允许存在空名称";
                return false;
            }
            return true;
        }
 
        /// <summary>
        /// Serialises all three lists in full and writes them under fixed keys in one session on a
        /// worker thread. Exceptions surface through the returned task.
        /// </summary>
        private Task SaveAsync()
        {
            return Task.Factory.StartNew(() => {
                var propertiesv = JsonConvert.SerializeObject(items.Items);
                var relationshipsv = JsonConvert.SerializeObject(relationships.Items);
                var spouseshipsv = JsonConvert.SerializeObject(spouseships.Items);
                using (var db = controller.GenealogyDb.OpenSession()) {
                    db.SetProperty("properties", propertiesv);
                    db.SetProperty("relationships", relationshipsv);
                    db.SetProperty("spouseships", spouseshipsv);
                }
            });
        }

        public virtual string Error { get; set; }

        public virtual void LoadAsync()
        {
            // Apply stays disabled until the lists have been read, and stays disabled for good if
            // the read fails.
            this.isLoaded = false;
            IEnumerable<SettingsItem<string>> properties = null;
            IEnumerable<SettingsItem<int>> relationships = null;
            IEnumerable<SettingsItem<int>> spouseships = null;
            // All three lists are read in one session on a worker thread, and the UI collections
            // are filled only after the read succeeds.
            Task.Factory.StartNew(() => {
                using (var db = controller.GenealogyDb.OpenSession()) {
                    relationships = db.GetRelationships();
                    spouseships = db.GetSpouseships();
                    properties = db.GetProperties();
                }
            }).ContinueWith(task => {
                if (!task.IsFaulted) {
                    controller.Invoke(() => {
                        foreach (var item in relationships) {
                            this.relationships.Items.Add(item);
                        }
                        foreach (var item in spouseships) {
                            this.spouseships.Items.Add(item);
                        }
                        foreach (var item in properties) {
                            items.Items.Add(item);
                        }
                    });
                    this.isLoaded = true;
                }
            });
        }

        public virtual SectionViewModel<string> Items
        {
            get { return items; }
        }

        public virtual SectionViewModel<int> Relationships
        {
            get { return relationships; }
        }

        public virtual SectionViewModel<int> Spouseships
        {
            get { return spouseships; }
        }

        public virtual ICommand ApplyCommand { get; }
        public virtual ICommand CloseCommand { get; }
    }
}
