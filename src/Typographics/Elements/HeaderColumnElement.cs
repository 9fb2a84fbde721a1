/*
 * Describes one header column: a size, a margin, a main content, an alternative content and a flag
 * for the alternative. HeaderElement creates the columns, numbers them through Id and hands each
 * content the header's PropertySource. ReadXml and WriteXml carry size, margin and the flag as
 * attributes, and the two contents as child elements named Content and AlternativeContent. Id is
 * not serialized, so column numbers come from position whenever a header is loaded.
 */
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Commands;

namespace LorneTro.Typographics.Elements
{
    public class HeaderColumnElement : BaseElement
    {
        #region 属性

        protected int id;
        protected double size;
        protected double margin;
        protected bool isAlternativeEnabled;
        protected HeaderContentElement content;
        protected HeaderContentElement alternativeContent;

        /// <summary>
        /// Both contents are always created, so Content and AlternativeContent are never null; size
        /// and margin start at 0, the same defaults ReadXml uses.
        /// </summary>
        public HeaderColumnElement()
        {
            size = 0;
            margin = 0;
            isAlternativeEnabled = false;
            content = new HeaderContentElement();
            alternativeContent = new HeaderContentElement();
        }

        /// <summary>
        /// Title is derived from id, so this setter raises notifications for both properties.
        /// </summary>
        public virtual int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged("Id");
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Formatted from Id; for example, Id 3 gives "栏目-3". It has no backing field or setter.
        /// </summary>
        public virtual string Title
        {
            get { return string.Format("栏目-{0}", id); }
        }

        public virtual double Size
        {
            get { return size; }
            set
            {
                if (size == value) return;
                size = value;
                OnPropertyChanged("Size");
            }
        }

        public virtual double Margin
        {
            get { return margin; }
            set
            {
                if (margin == value) return;
                margin = value;
                OnPropertyChanged("Margin");
            }
        }

        /// <summary>
        /// Only stored and serialized here; both contents are written whether or not this flag is
        /// set.
        /// </summary>
        public virtual bool IsAlternativeEnabled
        {
            get { return isAlternativeEnabled; }
            set
            {
                if (isAlternativeEnabled == value) return;
                isAlternativeEnabled = value;
                OnPropertyChanged("IsAlternativeEnabled");
            }
        }

        public virtual HeaderContentElement Content
        {
            get { return content; }
        }

        public virtual HeaderContentElement AlternativeContent
        {
            get { return alternativeContent; }
        }

        #endregion

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Id is not read here; HeaderElement assigns it before calling this method.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            size = element.GetDouble("Size", 0);
            margin = element.GetDouble("Margin", 0);
            isAlternativeEnabled = element.GetBoolean("IsAlternativeEnabled", false);
            var elements = element.Elements();
            string localName = null;

            // Children other than Content and AlternativeContent are ignored, and a missing one
            // leaves that content in its current state.
            foreach (var x in elements)
            {
                localName = x.Name.LocalName;

                switch (localName)
                {
                    case "Content":
                        content.ReadXml(x);
                        break;
                    case "AlternativeContent":
                        alternativeContent.ReadXml(x);
                        break;
                }
            }
        }

        /// <summary>
        /// Attributes come first because XmlWriter cannot add attributes once a child element has
        /// started.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Size", size.ToString());
            writer.WriteAttributeString("Margin", margin.ToString());
            writer.WriteAttributeString("IsAlternativeEnabled", isAlternativeEnabled.ToString());

            if (content != null)
            {
                writer.WriteStartElement("Content");
                content.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (alternativeContent != null)
            {
                writer.WriteStartElement("AlternativeContent");
                alternativeContent.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
