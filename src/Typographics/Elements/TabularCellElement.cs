/*
 * Holds the settings for a tabular cell: a mode, whether to append an empty row, whether to limit
 * the cell to the body, and a line element. ReadXml and WriteXml keep the first three as
 * attributes of one XML element and the line as a Line child.
 */
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class TabularCellElement : BaseElement
    {
        protected TabularCellMode mode;
        protected bool appendEmptyRow;
        protected bool isBodyOnly;
        protected LineElement line;

        /// <summary>
        /// Defaults match the ReadXml fallbacks, so a new cell and one loaded from an empty element
        /// agree.
        /// </summary>
        public TabularCellElement()
        {
            this.mode = TabularCellMode.PerRow;
            this.appendEmptyRow = false;
            this.isBodyOnly = false;
            this.line = new LineElement(false);
        }

        public virtual TabularCellMode Mode
        {
            get { return this.mode; }
            set
            {
                if (this.mode == value) { return; }
                this.mode = value;
                this.OnPropertyChanged("Mode");
            }
        }

        public virtual bool AppendEmptyRow
        {
            get { return this.appendEmptyRow; }
            set
            {
                if (this.appendEmptyRow == value) { return; }
                this.appendEmptyRow = value;
                this.OnPropertyChanged("AppendEmptyRow");
            }
        }

        public virtual bool IsBodyOnly
        {
            get { return this.isBodyOnly; }
            set
            {
                if (this.isBodyOnly == value) { return; }
                this.isBodyOnly = value;
                this.OnPropertyChanged("IsBodyOnly");
            }
        }

        public virtual LineElement Line
        {
            get { return this.line; }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void ReadXml(XElement element)
        {
            // Assigned directly, so no PropertyChanged. A missing Mode attribute gives PerRow.
            this.mode = element.GetEnum("Mode", TabularCellMode.PerRow);
            this.isBodyOnly = element.GetBoolean("IsBodyOnly", false);
            this.appendEmptyRow = element.GetBoolean("AppendEmptyRow", false);
            // Each child named Line is read into the same line element in turn. With no Line child
            // the line keeps its current settings.
            foreach (XElement subElement in element.Elements())
            {
                if (subElement.Name.LocalName == "Line")
                {
                    this.line.ReadXml(subElement);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Mode", this.mode.ToString());
            writer.WriteAttributeString("IsBodyOnly", this.isBodyOnly.ToString());
            writer.WriteAttributeString("AppendEmptyRow", this.appendEmptyRow.ToString());
            // The Line child is always written, after the three attributes.
            writer.WriteStartElement("Line");
            this.line.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
