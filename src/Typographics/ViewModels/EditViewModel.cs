/*
 * View model for editing one stored typographic layout and for building a printable document from
 * it. The constructor parses the stored layout bytes into Model and seeds its property
 * placeholders. The outline and details controls are chosen by layout type and bound to parts of
 * Model. GetUpdateSource writes Model back into the wrapped item, and the item-backed properties
 * edit that same instance. CreateDocument works on a unit-converted clone of Model, gathers start
 * members and options from a genealogy database session, and passes them to DocumentBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Typographics.Builder;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;
using LorneTro.ViewModels;

namespace LorneTro.Typographics.ViewModels
{
    public class EditViewModel : PrintableViewModel
    {
        /// <summary>
        /// Bundled database under the startup folder, opened when the controller has no genealogy
        /// database.
        /// </summary>
        static readonly string previewDbPath;

        static EditViewModel()
        {
            previewDbPath = Path.Combine(Platform.StartupPath, @"Data\preview.db");
        }

        /// <summary>
        /// The stored record. Its Name, Category, Description and Created are edited in place, and
        /// GetUpdateSource overwrites its Model bytes.
        /// </summary>
        readonly Typographic item;
        bool isReadOnly;

        public EditViewModel(IShellController controller, Typographic item, IEnumerable<SettingsItem<string>> props, bool isReadOnly = false)
            : base(controller)
        {
            // props must not be null. item is dereferenced just below, so a null item fails as
            // well.
            if (props == null)
                throw new ArgumentNullException("props");

            this.item = item;
            this.isReadOnly = isReadOnly;
            this.Model = TypographicElement.Parse(item.Model);

            // "派语" and "辅助派语" set the level-name options. Every other property name is added to
            // Model.PropertySource as a "{name}" placeholder.
            foreach (var prop in props)
            {
                var name = prop.Name;
                if (name == "派语")
                {
                    Options.LevelNames = prop.Value;
                }
                else if (name == "辅助派语")
                {
                    Options.SecondaryLevelNames = prop.Value;
                }
                else
                {
                    Model.PropertySource.Add("{" + name + "}");
                }
            }
            // Page-number placeholders in three forms: Arabic digits, digit-by-digit Chinese
            // numerals and full Chinese numerals.
            Model.PropertySource.Add("{页码:123}");
            Model.PropertySource.Add("{页码:一二三}");
            Model.PropertySource.Add("{页码:一百二十三}");
        }

        public virtual Control OutlineControl
        {
            // Builds a new control on every read, chosen by Model.Type, with a generic outline
            // control for any other type, and binds it to Model.Outline.
            get
            {
                Control control;
                switch(Model.Type)
                {
                    case TypographicType.OneFamily:
                        control = new LorneTro.Typographics.OneFamily.OutlineControl();
                        break;
                    case TypographicType.Hierarchy:
                        control = new LorneTro.Typographics.Hierarchy.OutlineControl();
                        break;
                    case TypographicType.OneFamilyMixed:
                        control = new LorneTro.Typographics.OneFamily.MixedOutlineControl();
                        break;
                    case TypographicType.Seniority:
                        control = new LorneTro.Typographics.Hang.OutlineControl();
                        break;
                    default:
                        control = new LorneTro.Typographics.Controls.OutlineControl();
                        break;
                }
                control.DataContext = Model.Outline;
                return control;
            }
        }

        public virtual TypographicType Type
        {
            get
            {
                return Model.Type;
            }
            set
            {
                
            }
        }

        public virtual TypographicLayout Layout
        {
            get
            {
                return Model.Layout;
            }
            set
            {
                
            }
        }

        public virtual bool IsLeftOpen
        {
            get
            {
                return Model.IsLeftOpen;
            }
            set
            {
                
            }
        }

        public virtual bool IsDoublePage
        {
            get
            {
                return Model.IsDoublePage;
            }
            set
            {
                
            }
        }

        public virtual Control DetailsControl
        {
            // Same pattern as OutlineControl: a fresh control on every read, bound to
            // Model.Details.
            get
            {
                Control control;
                if (Model.Type == TypographicType.OneFamilyMixed)
                {
                    control = new LorneTro.Typographics.OneFamily.MixedDetailsControl();
                }
                else if (Model.Type == TypographicType.OneFamily)
                {
                    control = new LorneTro.Typographics.OneFamily.DetailsControl();
                }
                else if (Model.Type == TypographicType.Seniority)
                {
                    control = new LorneTro.Typographics.Hang.DetailsControl();
                }
                else if (Model.Type == TypographicType.Hierarchy)
                {
                    control = new LorneTro.Typographics.Hierarchy.DetailsControl();
                }
                else
                {
                    control = new LorneTro.Typographics.Controls.DetailsControl();
                }
                control.DataContext = Model.Details;
                return control;
            }
        }

        /// <summary>
        /// Serializes the current Model into item.Model and returns that same item instance.
        /// </summary>
        public virtual Typographic GetUpdateSource()
        {
            item.Model = Model.ToBytes();
            return item;
        }
        
        /// <summary>
        /// Always returns a new empty list; nothing here reads item or Model.
        /// </summary>
        public virtual IEnumerable<SettingsItem<string>> GetProperties()
        {
            return new List<SettingsItem<string>>();
        }

        public virtual IEnumerable<string> CategorySource { get; set; }

        public virtual bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                // Notifies only on a real change. The item-backed setters below follow the same
                // rule.
                if (isReadOnly == value)
                    return;
                isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public override string Name 
        {
            get
            {
                return item.Name;
            }
            set
            {
                if (item.Name == value)
                    return;
                item.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public virtual string Category
        {
            get
            {
                return item.Category;
            }
            set
            {
                if (item.Category == value)
                    return;
                item.Category = value;
                OnPropertyChanged("Category");
            }
        }

        /// <summary>
        /// The new modifier hides the base Description, so access through this type reads and
        /// writes item.Description.
        /// </summary>
        public new virtual string Description
        {
            get
            {
                return item.Description;
            }
            set
            {
                if (item.Description == value)
                    return;
                item.Description = value;
                OnPropertyChanged("Description");
            }
        }

        public virtual DateTime Created
        {
            get
            {
                return item.Created;
            }
            set
            {
                if (item.Created == value)
                    return;
                item.Created = value;
                OnPropertyChanged("Created");
            }
        }

        protected virtual GenealogyDb GetPreviewDb()
        {
            return GenealogyDb.FromFile(previewDbPath);
        }

        protected override Models.Document CreateDocument(IProgressMonitor monitor)
        {
            // Cloning keeps the pixel conversion from changing the Model being edited.
            var model = this.Model.Clone() as TypographicElement;
            model.Accept(new PixelTargetUnitConverter());

            // With no genealogy database open, the bundled preview database is opened instead.
            // preview marks it as opened here, so finally disposes only that database and leaves
            // the controller's database open.
            var preview = false;
            var db = controller.GenealogyDb;
            if (db == null)
            {
                db = GetPreviewDb();
                preview = true;
            }

            try
            {
                using (var session = db.OpenSession())
                {
                    var options = new DocumentBuilderOptions();
                    ICollection<Member> ancestors;
                    int startLevel;
                    // Start members come either from Options.Ancestor or from
                    // MemberGroup.GetStartMembers over the session's ancestors at
                    // Options.StartLevel. In the first case the set is the ancestor itself, or
                    // with StartFromChildren its children sorted by Ordinal one level deeper. For
                    // example, an ancestor at level 4 gives children starting at level 5.
                    if (!Options.StartByLevel)
                    {
                        var ancestor = session.GetMember(Options.Ancestor.Id);
                        startLevel = ancestor.Level;
                        if (!Options.StartFromChildren)
                        {
                            ancestors = new List<Member> { ancestor };
                        }
                        else
                        {
                            ancestors = ancestor.Children.OrderBy(x => x.Ordinal).ToList();
                            startLevel++;
                        }
                    }
                    else
                    {
                        startLevel = Options.StartLevel;
                        ancestors = MemberGroup.GetStartMembers(session.GetAncestors(), Options.StartLevel);
                    }

                    // An empty start set stops the build with an exception before any options are
                    // filled in.
                    if (ancestors.Count == 0)
                    {
                        throw new Exception("没有找到任何首世成员, 起始世序可能超出范围");
                    }
                    options.Ancestors = ancestors;
                    options.StartLevel = startLevel;
                    options.StartPage = Options.StartPageNumber;
                    // EndLevel is inclusive: MaxLevels 5 with startLevel 3 gives 5 + 3 - 1 = 7,
                    // covering levels 3 to 7.
                    options.EndLevel = Options.MaxLevels + startLevel - 1;
                    options.LevelNames = Options.LevelNames;
                    options.DefaultAncestorName = Options.DefaultAncestorName;
                    options.IndexLength = Options.IndexLength;
                    options.SecondaryLevelNames = Options.SecondaryLevelNames;
                    options.ReplaceMoWithZu = Options.ReplaceMoWithZu;
                    options.DateToChinese = Options.DateToChinese;
                    var opts = Platform.LoadOptions();
                    // Watermark stays null when Platform.LoadOptions returns null.
                    options.Watermark = opts != null ? opts.Watermark : null;
                    var props = Options.Properties;
                    var pmap = new Dictionary<string, string>();
                    // Properties from Options take precedence, and a later duplicate name among
                    // them overwrites an earlier one. Session properties fill in only the names
                    // still missing.
                    foreach (var prop in props)
                    {
                        pmap[prop.Name] = prop.Value;
                    }
                    foreach (var item in session.GetProperties())
                    {
                        if (!pmap.ContainsKey(item.Name))
                        {
                            pmap.Add(item.Name, item.Value);
                        }
                    }
                    options.Properties = pmap;
                    var spouseships = session.GetSpouseships();
                    options.Spouseships = ToMap(spouseships);
                    options.Relationships = ToMap(session.GetRelationships());
                    // The builder runs inside the session's using block, and its result is
                    // returned before finally disposes any preview database.
                    var builder = new DocumentBuilder();
                    builder.SetModel(model);
                    builder.SetOptions(options);
                    builder.SetProgressMonitor(monitor);
                    builder.SetGenealogy(db);
                    return builder.Build();
                }
            }
            finally
            {
                if (preview)
                {
                    db.Dispose();
                }
            }
        }
    }
}
