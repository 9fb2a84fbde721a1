/*
 * Represents the 目 part of the layout. It combines an enable flag from ArtifectElement,
 * orientation, a row count and a row-by-row mode with owned sub-elements for the line, title,
 * level, father, name, body, table cell and the two pendants. It keeps the TypographicElement
 * passed to its constructor and forwards IsLeftOpen from it. ReadXml runs the base first, then
 * reads its own attributes, then dispatches child nodes by name. WriteXml follows the same order
 * and wraps each sub-element in a child element named as ReadXml expects.
 */
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 目。
    /// </summary>
    public class DetailsElement : ArtifectElement
    {
        /// <summary>
        /// Set once in the constructor and used only to forward IsLeftOpen, whose value is read
        /// from the model on each call rather than copied.
        /// </summary>
        private readonly TypographicElement model;
        protected bool isLandscape;
        protected int rows;
        protected TitleElement title;
        protected LevelElement level;
        protected FatherElement father;
        protected NameElement name;
        protected BodyElement body;
        protected LineElement line;
        protected TabularCellElement cell;
        protected PendantElement pendant;
        protected PendantElement femalePendant;
        protected bool isRowByRow;
        /// <summary>
        /// DefaultColumns, 11, is both the starting value of Rows and the fallback ReadXml passes
        /// for Rows.
        /// </summary>
        public static readonly int DefaultLevels = 5;
        public static readonly int DefaultColumns = 11;

        /// <summary>
        /// Saved as IsRowByRow. Unlike IsLandscape and Rows, ReadXml sets this field directly, so
        /// loading raises no change for it.
        /// </summary>
        public virtual bool IsRowByRow
        {
            get { return isRowByRow; }
            set
            {
                if (isRowByRow == value) return;
                isRowByRow = value;
                OnPropertyChanged("IsRowByRow");
            }
        }

        /// <summary>
        /// 返回目的名称。
        /// </summary>
        public override string ArtifectName { get { return "目"; } }

        public DetailsElement(TypographicElement model)
        {
            line = new LineElement(false);
            isLandscape = false;
            rows = DefaultColumns;
            title = new TitleElement();
            level = new LevelElement();
            father = new FatherElement();
            name = new NameElement(0.0);
            body = new BodyElement();
            cell = new TabularCellElement();
            pendant = new PendantElement();
            femalePendant = new PendantElement();
            this.model = model;
        }

        /// <summary>
        /// Reads through to the model on each call, so it reflects the model's current state; it
        /// has no setter and raises no change event here.
        /// </summary>
        public virtual bool IsLeftOpen { get { return model.IsLeftOpen; } }

        public virtual PendantElement Pendant { get { return pendant; } }

        public virtual PendantElement FemalePendant { get { return femalePendant; } }

        /// <summary>
        /// 指定是否横向排版。
        /// </summary>
        public virtual bool IsLandscape
        {
            get { return isLandscape; }
            set
            {
                if (isLandscape == value) return;
                isLandscape = value;
                OnPropertyChanged("IsLandscape");
            }
        }

        /// <summary>
        /// 指定常规行数。
        /// </summary>
        public virtual int Rows
        {
            get { return rows; }
            set
            {
                if (rows == value) return;
                rows = value;
                OnPropertyChanged("Rows");
            }
        }

        /// <summary>
        /// 线条。
        /// </summary>
        public virtual LineElement Line { get { return line; } }

        /// <summary>
        /// 返回标题元素。
        /// </summary>
        public virtual TitleElement Title { get { return title; } }

        /// <summary>
        /// 返回层级元素。
        /// </summary>
        public virtual LevelElement Level { get { return level; } }

        /// <summary>
        /// 返回父名元素。
        /// </summary>
        public virtual FatherElement Father { get { return father; } }

        /// <summary>
        /// 返回名字元素。
        /// </summary>
        public virtual NameElement Name { get { return name; } }

        /// <summary>
        /// 返回正文元素。
        /// </summary>
        public virtual BodyElement Body { get { return body; } }

        /// <summary>
        /// 表格单元设置。
        /// </summary>
        public virtual TabularCellElement Cell { get { return cell; } }

        /// <summary>
        /// 接受访问者。
        /// </summary>
        /// <param name="visitor">代表排版访问者的接口实例。</param>
        public override void Accept(ITypographicVisitor visitor) { visitor.Visit(this); }

        /// <summary>
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public override void ReadXml(XElement element)
        {
            // Loads IsEnabled through ArtifectElement before this element's own attributes.
            base.ReadXml(element);

            // These two go through their setters, so a load that changes them raises
            // PropertyChanged; e.g. Rows moving from 11 to 8 announces Rows.
            IsLandscape = element.GetBoolean("IsLandscape");
            Rows = element.GetInt32("Rows", DetailsElement.DefaultColumns);
            isRowByRow = element.GetBoolean("IsRowByRow");

            // Each child is matched by local name and handed to the existing sub-element. Unknown
            // names are skipped, missing ones keep their current settings, and the order of
            // children in the file does not matter.
            foreach (var item in element.Elements())
            {
                string localName = item.Name.LocalName;
                switch (localName)
                {
                    case "Line":
                        line.ReadXml(item);
                        break;
                    case "Title":
                        title.ReadXml(item);
                        break;
                    case "Level":
                        level.ReadXml(item);
                        break;
                    case "Father":
                        father.ReadXml(item);
                        break;
                    case "Name":
                        name.ReadXml(item);
                        break;
                    case "Body":
                        // Body is reached through its virtual property rather than the field, both
                        // here and in WriteXml, so an override of Body decides which instance is
                        // loaded and saved.
                        Body.ReadXml(item);
                        break;
                    case "Cell":
                        cell.ReadXml(item);
                        break;
                    case "Pendant":
                        pendant.ReadXml(item);
                        break;
                    case "FemalePendant":
                        femalePendant.ReadXml(item);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            // Writes IsEnabled first; this and the attributes below must all come before the first
            // child element for XmlWriter to accept them.
            base.WriteXml(writer);

            writer.WriteAttributeString("IsLandscape", isLandscape.ToString());
            writer.WriteAttributeString("Rows", rows.ToString());
            writer.WriteAttributeString("IsRowByRow", isRowByRow.ToString());

            if (line != null) { writer.WriteStartElement("Line"); line.WriteXml(writer); writer.WriteEndElement(); }

            if (title != null) { writer.WriteStartElement("Title"); title.WriteXml(writer); writer.WriteEndElement(); }

            if (level != null) { writer.WriteStartElement("Level"); level.WriteXml(writer); writer.WriteEndElement(); }

            if (father != null) { writer.WriteStartElement("Father"); father.WriteXml(writer); writer.WriteEndElement(); }

            if (name != null) { writer.WriteStartElement("Name"); name.WriteXml(writer); writer.WriteEndElement(); }

            if (Body != null) { writer.WriteStartElement("Body"); Body.WriteXml(writer); writer.WriteEndElement(); }

            if (cell != null) { writer.WriteStartElement("Cell"); cell.WriteXml(writer); writer.WriteEndElement(); }

            // The pendants are written without a null check, unlike the children above; the
            // constructor always creates both.
            writer.WriteStartElement("Pendant"); pendant.WriteXml(writer); writer.WriteEndElement();
            writer.WriteStartElement("FemalePendant"); femalePendant.WriteXml(writer); writer.WriteEndElement();
        }
    }
}
