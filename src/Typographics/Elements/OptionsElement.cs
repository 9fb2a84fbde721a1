/*
 * Keeps the document-wide layout options: default ancestor name, level limits and names, starting
 * page and level, index length, date and name substitution flags, and a user-editable list of
 * name/value properties. Each setter raises PropertyChanged only when the value changes, while
 * ReadXml assigns fields directly and raises none. WriteXml stores every scalar as an attribute of
 * the current element and the list as a nested Properties element, which ReadXml reads back.
 * AddCommand and each item's RemoveCommand edit the same ObservableCollection, so a bound list
 * follows every change.
 */
using LorneTro.Utils;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Models;

namespace LorneTro.Typographics.Elements
{
    public class OptionsElement : BaseElement
    {
        /// <summary>
        /// Field initializers and the constructor give a new instance its defaults, and ReadXml
        /// passes its own fallbacks, which are not all the same. startLevel and minLevel start at 0
        /// here but read as 1, and IndexLength is 3 from the constructor but 4 on read.
        /// </summary>
        private string defaultAncestorName = "始祖";
        private int maxLevels = 5;
        private string levelNames;
        private int startPageNumber = 1;
        private int startLevel;
        private int indexLength;
        private int minLevel;
        private bool dateToChinese;
        private bool startByLevel;
        private bool startFromChildren;
        private string secondaryLevelNames;
        private bool replaceMoWithZu;

        public virtual bool StartByLevel
        {
            get { return startByLevel; }
            set
            {
                if ( startByLevel == value ) return;

                startByLevel = value;
                this.OnPropertyChanged("StartByLevel");
            }
        }

        public virtual bool StartFromChildren
        {
            get { return startFromChildren; }
            set
            {
                if ( startFromChildren == value ) return;

                startFromChildren = value;
                this.OnPropertyChanged("StartFromChildren");
            }
        }

        /// <summary>
        /// Set to 2 in the constructor and settable only inside the assembly. It is neither read
        /// nor written by the XML methods.
        /// </summary>
        public virtual int MinLevelCount { get; internal set; }

        public virtual int MinLevel
        {
            get { return minLevel; }
            set
            {
                if ( minLevel == value ) return;

                minLevel = value;
                this.OnPropertyChanged("MinLevel");
            }
        }

        /// <summary>
        /// Properties must exist before ReadXml runs, because ReadXml adds to the collection rather
        /// than creating it.
        /// </summary>
        public OptionsElement()
        {
            this.MinLevelCount = 2;
            // Goes through the setter, so PropertyChanged for IndexLength fires here, as the value
            // changes from 0 to 3.
            this.IndexLength = 3;
            Properties = new ObservableCollection<PropertyValue>();
            // When executed, appends a new item with a placeholder name and an empty value. The
            // item gets this options object as its owner so that its own RemoveCommand can take it
            // out again.
            AddCommand = new LorneTro.Commands.Command(() => Properties.Add(new PropertyValue(this, "新建字段X", "")));
        }

        public virtual string DefaultAncestorName
        {
            get { return defaultAncestorName; }
            set
            {
                if ( defaultAncestorName == value ) return;

                defaultAncestorName = value;
                this.OnPropertyChanged("DefaultAncestorName");
            }
        }

        public virtual int StartLevel
        {
            get { return startLevel; }
            set
            {
                if ( startLevel == value ) return;

                startLevel = value;
                this.OnPropertyChanged("StartLevel");
            }
        }

        public virtual int IndexLength
        {
            get { return indexLength; }
            set
            {
                if ( indexLength == value ) return;

                indexLength = value;
                this.OnPropertyChanged("IndexLength");
            }
        }

        /// <summary>
        /// The private setter fixes the collection instance at construction, so only its contents
        /// change and bindings to it stay valid.
        /// </summary>
        public virtual ObservableCollection<PropertyValue> Properties { get; private set; }

        public virtual int StartPageNumber
        {
            get { return startPageNumber; }
            set
            {
                if ( startPageNumber == value ) return;

                startPageNumber = value;
                this.OnPropertyChanged("StartPageNumber");
            }
        }

        public virtual int MaxLevels
        {
            get { return maxLevels; }
            set
            {
                if ( maxLevels == value ) return;

                maxLevels = value;
                this.OnPropertyChanged("MaxLevels");
            }
        }

        public virtual string LevelNames
        {
            get { return levelNames; }
            set
            {
                if ( levelNames == value ) return;

                levelNames = value;
                this.OnPropertyChanged("LevelNames");
            }
        }

        public virtual string SecondaryLevelNames
        {
            get { return secondaryLevelNames; }
            set
            {
                if ( secondaryLevelNames == value ) return;
                secondaryLevelNames = value;
                this.OnPropertyChanged("SecondaryLevelNames");
            }
        }

        public virtual bool DateToChinese
        {
            get { return dateToChinese; }
            set
            {
                if ( dateToChinese == value ) return;

                dateToChinese = value;
                this.OnPropertyChanged("DateToChinese");
            }
        }

        public virtual bool ReplaceMoWithZu
        {
            get { return replaceMoWithZu; }
            set
            {
                if ( replaceMoWithZu == value ) return;

                replaceMoWithZu = value;
                this.OnPropertyChanged("ReplaceMoWithZu");
            }
        }

        /// <summary>
        /// Ancestor and Ancestors are plain auto-properties with no change notification, and
        /// neither is part of the XML.
        /// </summary>
        public LorneTro.Models.Member Ancestor { get; set; }

        public virtual System.Windows.Input.ICommand AddCommand { get; private set; }

        public virtual System.Collections.Generic.IEnumerable<LorneTro.Models.Member> Ancestors { get; set; }

        public override void Accept(ITypographicVisitor visitor)
        {
        }

        /// <summary>
        /// Reads each scalar option from an attribute of element, with the second argument, where
        /// one is given, as the value to use when the attribute is absent.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.defaultAncestorName = element.GetString("DefaultAncestorName", "始祖");
            this.maxLevels = element.GetInt32("MaxLevels", 5);
            this.levelNames = element.GetString("LevelNames");
            this.startPageNumber = element.GetInt32("StartPageNumber", 1);
            this.startLevel = element.GetInt32("StartLevel", 1);
            this.indexLength = element.GetInt32("IndexLength", 4);
            this.minLevel = element.GetInt32("MinLevel", 1);
            this.dateToChinese = element.GetBoolean("DateToChinese", false);
            this.startByLevel = element.GetBoolean("StartByLevel", false);
            this.startFromChildren = element.GetBoolean("StartFromChildren", false);
            this.replaceMoWithZu = element.GetBoolean("ReplaceMoWithZu", false);
            this.secondaryLevelNames = element.GetString("SecondaryLevelNames", null);

            // Only children named Properties are used, matched by local name, and every element
            // inside one is read as an item whatever its own name. Items are appended, so reading
            // into an instance that already has items keeps the old ones.
            foreach ( var el in element.Elements() )
            {
                if ( el.Name.LocalName == "Properties" )
                {
                    foreach ( var x in el.Elements() )
                    {
                        var item = new PropertyValue(this);
                        item.ReadXml(x);
                        this.Properties.Add(item);
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("DefaultAncestorName", this.defaultAncestorName);
            writer.WriteAttributeString("MaxLevels", this.maxLevels.ToString());
            writer.WriteAttributeString("LevelNames", this.levelNames);
            writer.WriteAttributeString("StartPageNumber", this.StartPageNumber.ToString());
            writer.WriteAttributeString("StartLevel", this.startLevel.ToString());
            writer.WriteAttributeString("IndexLength", this.indexLength.ToString());
            writer.WriteAttributeString("MinLevel", this.minLevel.ToString());
            writer.WriteAttributeString("DateToChinese", this.dateToChinese.ToString());
            writer.WriteAttributeString("StartByLevel", this.startByLevel.ToString());
            writer.WriteAttributeString("StartFromChildren", this.startFromChildren.ToString());
            writer.WriteAttributeString("ReplaceMoWithZu", this.replaceMoWithZu.ToString());
            writer.WriteAttributeString("SecondaryLevelNames", this.secondaryLevelNames);

            // With no items the Properties element is left out entirely, and ReadXml then finds no
            // such child and leaves the collection as it was.
            if ( this.Properties.Count > 0 )
            {
                writer.WriteStartElement("Properties");
                foreach ( var item in this.Properties )
                {
                    // Each item gets its own Property wrapper so its Name and Value attributes
                    // land on a separate element, which matches the per-child loop in ReadXml.
                    writer.WriteStartElement("Property");
                    item.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// One user-defined name/value pair owned by an OptionsElement, serialized as two
        /// attributes on its own element.
        /// </summary>
        public class PropertyValue : BaseElement
        {
            private readonly OptionsElement options;
            private string name;
            private string value;

            /// <summary>
            /// Used by ReadXml, which fills in the name and value afterwards.
            /// </summary>
            public PropertyValue(OptionsElement options) : this(options, null, null)
            {
            }

            public PropertyValue(OptionsElement options, string name, string value)
            {
                this.name = name;
                this.value = value;
                // The command removes this instance from the owner's collection. If it is no
                // longer in the list, ObservableCollection.Remove just returns false.
                this.RemoveCommand = new LorneTro.Commands.Command(() => options.Properties.Remove(this));
                this.options = options;
            }

            public virtual string Value
            {
                get { return this.value; }
                set
                {
                    if ( value == this.value ) return;

                    this.value = value;
                    this.OnPropertyChanged("Value");
                }
            }

            public virtual string Name
            {
                get { return this.name; }
                set
                {
                    if ( this.name == value ) return;

                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }

            public System.Windows.Input.ICommand RemoveCommand { get; private set; }

            public override void Accept(ITypographicVisitor visitor)
            {
            }

            /// <summary>
            /// Assigns the fields directly, so no PropertyChanged fires for Name or Value.
            /// </summary>
            public override void ReadXml(XElement element)
            {
                this.name = element.GetString("Name");
                this.value = element.GetString("Value");
            }

            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteAttributeString("Name", this.name);
                writer.WriteAttributeString("Value", this.value);
            }
        }

    }
}
