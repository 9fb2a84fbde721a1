/*
 * Holds the settings for an outline artifact: orientation, row count, and owned sub-elements for
 * its line, title, level, father, name, annotation and pendant, all created in the constructor.
 * IsLeftOpen is not stored here; it is read from the TypographicElement given to the constructor
 * on each access. ReadXml reads this class's attributes, lets the base class read the same
 * element, then routes each child element by local name. WriteXml lets the base write first, then
 * adds its own attributes and one child element per sub-element.
 */
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class OutlineElement : ArtifectElement
    {
        public static readonly int DefaultRows = 12;

        public static readonly int DefaultLevels = 5;

        /// <summary>
        /// Kept from the constructor and used only by IsLeftOpen; neither XML method reads or
        /// writes it.
        /// </summary>
        private readonly TypographicElement model;

        /// <summary>
        /// The outline's line starts enabled, the name starts with indent 0, and rows starts at
        /// DefaultRows (12).
        /// </summary>
        public OutlineElement(TypographicElement model)
        {
            this.isLandscape = false;
            this.rows = DefaultRows;
            this.line = new LineElement(true);
            this.title = new TitleElement();
            this.level = new LevelElement();
            this.father = new FatherElement();
            this.name = new NameElement(0);
            this.annotation = new AnnotationElement();
            this.pendant = new PendantElement();

            this.model = model;
        }

        #region Properties

        /// <summary>
        /// Reads through to the model each time, so it follows the model's current value.
        /// </summary>
        public virtual bool IsLeftOpen
        {
            get { return model.IsLeftOpen; }
        }

        /// <summary>
        /// A fixed label for this kind of artifact, the same for every instance.
        /// </summary>
        public override string ArtifectName
        {
            get { return "纲"; }
        }

        protected bool isLandscape;

        public virtual bool IsLandscape
        {
            get { return this.isLandscape; }
            set
            {
                if (this.isLandscape == value)
                {
                    return;
                }

                this.isLandscape = value;
                this.OnPropertyChanged("IsLandscape");
            }
        }

        protected int rows;

        public virtual int Rows
        {
            get { return this.rows; }
            set
            {
                if (this.rows == value)
                {
                    return;
                }

                this.rows = value;
                this.OnPropertyChanged("Rows");
            }
        }

        protected TitleElement title;

        public virtual TitleElement Title
        {
            get { return this.title; }
        }

        protected LevelElement level;

        public virtual LevelElement Level
        {
            get { return this.level; }
        }

        protected LineElement line;

        public virtual LineElement Line
        {
            get { return this.line; }
        }

        protected FatherElement father;

        public virtual FatherElement Father
        {
            get { return this.father; }
        }

        protected NameElement name;

        public virtual NameElement Name
        {
            get { return this.name; }
        }

        protected PendantElement pendant;

        public virtual PendantElement Pendant
        {
            get { return this.pendant; }
        }

        protected AnnotationElement annotation;

        public virtual AnnotationElement Annotation
        {
            get { return this.annotation; }
        }

        #endregion Properties

        #region ITypographicVisitable Members

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion ITypographicVisitable Members

        #region IXmlPersistable Members

        /// <summary>
        /// Both this class's attributes and the base's are read from this one element. A missing
        /// Rows gives 12 and a missing IsLandscape gives false. Child elements with a local name
        /// not listed below are ignored.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.isLandscape = element.GetBoolean("IsLandscape", false);
            this.rows = element.GetInt32("Rows", DefaultRows);

            base.ReadXml(element);

            var xElements = element.Elements();
            var localName = null as string;
            foreach (var xElement in xElements)
            {
                localName = xElement.Name.LocalName;
                switch (localName)
                {
                    case "Line" :
                        this.line.ReadXml(xElement);
                        break;

                    case "Title" :
                        this.title.ReadXml(xElement);
                        break;

                    case "Level" :
                        this.level.ReadXml(xElement);
                        break;

                    case "Father" :
                        this.father.ReadXml(xElement);
                        break;

                    case "Name" :
                        this.name.ReadXml(xElement);
                        break;

                    case "Annotation" :
                        this.annotation.ReadXml(xElement);
                        break;

                    case "Pendant" :
                        this.pendant.ReadXml(xElement);
                        break;
                }
            }
        }

        /// <summary>
        /// The base writes first and these attributes follow. All attributes must be written before
        /// the first WriteStartElement below, because an XmlWriter cannot attach attributes once a
        /// child element has started. Each child uses the name that ReadXml switches on.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            writer.WriteAttributeString("IsLandscape", this.isLandscape.ToString());
            writer.WriteAttributeString("Rows", rows.ToString());

            if (line != null)
            {
                writer.WriteStartElement("Line");
                line.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (title != null)
            {
                writer.WriteStartElement("Title");
                title.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (level != null)
            {
                writer.WriteStartElement("Level");
                level.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (father != null)
            {
                writer.WriteStartElement("Father");
                father.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (name != null)
            {
                writer.WriteStartElement("Name");
                name.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (annotation != null)
            {
                writer.WriteStartElement("Annotation");
                annotation.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Pendant is always written; PendantElement leaves out its Glyph attribute when no
            // glyph is set.
            writer.WriteStartElement("Pendant");
            pendant.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlPersistable Members
    }
}
