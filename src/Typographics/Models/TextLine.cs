/*
 * One run of laid-out text with its position and size. ReadXml and WriteXml store X and Y as
 * attributes and the text as element content, while width and height are kept only in memory.
 * Fluent Set methods return the instance for chaining, and Offset moves it by a delta.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Models
{
    public class TextLine
    {
        protected double x = 0;
        protected double y = 0;
        protected string text;
        protected double width;
        protected double height;

        public virtual void ReadXml(XElement element)
        {
            this.x = element.GetDouble("X");
            this.y = element.GetDouble("Y");
            // The text is the element's full string value, which includes the text of any child
            // elements.
            this.text = element.Value;
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            if ( writer == null )
                throw new ArgumentNullException("writer");

            // Attributes must be written before WriteValue, since an XmlWriter cannot add
            // attributes once element content has started.
            writer.WriteAttributeString("X", x.ToString());
            writer.WriteAttributeString("Y", y.ToString());
            writer.WriteValue(this.Text);
        }

        public TextLine()
        {
        }

        /// <summary>
        /// The row classes create lines with null text and fill it later through SetText when a
        /// block ends.
        /// </summary>
        public TextLine(string text, double x, double y, double width, double height)
        {
            this.text = text;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Adds the delta to the current position; for example, (10, 20) offset by (5, -3) becomes
        /// (15, 17).
        /// </summary>
        public virtual void Offset(double xOffset, double yOffset)
        {
            this.x += xOffset;
            this.y += yOffset;
        }

        public virtual string Text
        {
            get { return this.text; }
        }

        public virtual double X
        {
            get { return x; }
            set { x = value; }
        }

        public virtual double Y
        {
            get { return y; }
            set { y = value; }
        }

        public virtual TextLine SetHeight(double height)
        {
            this.height = height;
            return this;
        }

        public virtual TextLine SetWidth(double width)
        {
            this.width = width;
            return this;
        }

        public virtual TextLine SetX(double x)
        {
            this.x = x;
            return this;
        }

        public virtual TextLine SetText(string text)
        {
            this.text = text;
            return this;
        }

        public virtual double Width
        {
            get { return width; }
            set { width = value; }
        }

        public virtual double Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}
