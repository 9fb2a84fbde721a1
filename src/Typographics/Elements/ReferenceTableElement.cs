/*
 * Describes a whole reference table artifact: column count, column spacing, padding, which indexes
 * to show and their spacing, and three owned parts for the title, the level headings and the
 * names. The parts are created in the constructor and exposed without setters, so callers change
 * the parts' own properties rather than swapping them. ReadXml takes this element's attributes,
 * then lets the base class read, then hands each recognised child element to its part. WriteXml
 * writes the base output and the attributes first, then the three parts as child elements.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class ReferenceTableElement : ArtifectElement
    {
        /// <summary>
        /// These defaults are shared by the constructor and the ReadXml fallbacks, so a new table
        /// and one loaded from an element without these attributes start out the same.
        /// </summary>
        public static readonly double DefaultColumnSpacing = 4;

        public static readonly int DefaultColumns = 3;

        public static readonly double DefaultPadding = 4;

        public static readonly double DefaultIndexSpacing = 1;

        protected ReferenceTitleElement title;
        protected ReferenceLevelElement level;
        protected ReferenceNameElement name;
        protected int columns;
        protected double padding;
        protected double columnSpacing;
        protected ReferenceIndexOptions indexOptions;
        protected double indexSpacing;

        /// <summary>
        /// The three parts are created here, and the class offers no setter for them.
        /// </summary>
        public ReferenceTableElement()
        {
            this.columns = DefaultColumns;
            this.padding = DefaultPadding;
            this.columnSpacing = DefaultColumnSpacing;
            this.indexOptions = ReferenceIndexOptions.Both;
            this.indexSpacing = DefaultIndexSpacing;

            this.title = new ReferenceTitleElement();
            this.level = new ReferenceLevelElement();
            this.name = new ReferenceNameElement();
        }

        /// <summary>
        /// Every instance returns this same fixed literal as its artifact name.
        /// </summary>
        public override string ArtifectName
        {
            get { return "索引表"; }
        }

        public virtual int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                if (columns == value) { return; }
                columns = value;
                OnPropertyChanged("Columns");
            }
        }

        public virtual double ColumnSpacing
        {
            get
            {
                return columnSpacing;
            }
            set
            {
                if (columnSpacing == value) { return; }
                columnSpacing = value;
                OnPropertyChanged("ColumnSpacing");
            }
        }

        public virtual double Padding
        {
            get
            {
                return this.padding;
            }
            set
            {
                if (this.padding == value) { return; }
                this.padding = value;
                this.OnPropertyChanged("Padding");
            }
        }

        public virtual ReferenceTitleElement Title
        {
            get { return this.title; }
        }

        public virtual ReferenceLevelElement Level
        {
            get { return this.level; }
        }

        public virtual ReferenceNameElement Name
        {
            get { return this.name; }
        }

        public virtual ReferenceIndexOptions IndexOptions
        {
            get { return this.indexOptions; }
            set
            {
                if (this.indexOptions == value) { return; }
                this.indexOptions = value;
                this.OnPropertyChanged("IndexOptions");
            }
        }

        public virtual double IndexSpacing
        {
            get { return this.indexSpacing; }
            set
            {
                if (this.indexSpacing == value) { return; }
                this.indexSpacing = value;
                this.OnPropertyChanged("IndexSpacing");
            }
        }

        public virtual IEnumerable<double> IndexSpacingSource
        {
            get { return FontUtility.IndexSpacingSource; }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Fields are set directly, so loading raises no PropertyChanged. As an example, an element
        /// with Columns="2" and no ColumnSpacing gives 2 columns and a spacing of 4.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.columns = element.GetInt32("Columns", DefaultColumns);
            this.columnSpacing = element.GetDouble("ColumnSpacing", DefaultColumnSpacing);
            this.padding = element.GetDouble("Padding", DefaultPadding);
            this.indexOptions = element.GetEnum("IndexOptions", ReferenceIndexOptions.Both);
            this.indexSpacing = element.GetDouble("IndexSpacing", DefaultIndexSpacing);

            // The base class reads from the same element after this class's own attributes are in
            // place.
            base.ReadXml(element);

            var subElements = element.Elements();
            string elementName = null;
            // Children are dispatched by local name and unknown ones are skipped. A missing Title,
            // Level or Name child leaves that part with its current settings.
            foreach (var subElement in subElements)
            {
                elementName = subElement.Name.LocalName;
                switch (elementName)
                {
                    case "Title":
                        this.title.ReadXml(subElement);
                        break;
                    case "Level":
                        this.level.ReadXml(subElement);
                        break;
                    case "Name":
                        this.name.ReadXml(subElement);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // XmlWriter accepts attributes only before child content, so these attribute writes
            // must stay ahead of the Title, Level and Name child elements below.
            base.WriteXml(writer);
            writer.WriteAttributeString("Columns", this.columns.ToString());
            writer.WriteAttributeString("ColumnSpacing", this.columnSpacing.ToString());
            writer.WriteAttributeString("Padding", this.padding.ToString());
            writer.WriteAttributeString("IndexOptions", this.indexOptions.ToString());
            writer.WriteAttributeString("IndexSpacing", this.indexSpacing.ToString());
            if (this.title != null)
            {
                writer.WriteStartElement("Title");
                this.title.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.level != null)
            {
                writer.WriteStartElement("Level");
                this.level.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.name != null)
            {
                writer.WriteStartElement("Name");
                this.name.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
