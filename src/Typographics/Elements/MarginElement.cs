/*
 * Holds four independent margin values (left, top, right and bottom), and each setter raises a
 * change notification only when its value changes. ReadXml and WriteXml keep the four values as
 * attributes on the element the caller supplies. ReadXml assigns the fields directly, so loading
 * raises no notifications.
 */
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class MarginElement : BaseElement
    {
        private double left, top, right, bottom;

        /// <summary>
        /// Sets all four sides to one value; with no argument every side is 0.
        /// </summary>
        public MarginElement(double uniqueValue = 0d)
        {
            left = uniqueValue;
            top = uniqueValue;
            right = uniqueValue;
            bottom = uniqueValue;
        }

        #region Properties

        public virtual double Left
        {
            get { return left; }
            set
            {
                if (left == value)
                {
                    return;
                }

                left = value;
                OnPropertyChanged("Left");
            }
        }

        public virtual double Top
        {
            get { return top; }
            set
            {
                if (top == value)
                {
                    return;
                }

                top = value;
                OnPropertyChanged("Top");
            }
        }

        public virtual double Right
        {
            get { return right; }
            set
            {
                if (right == value)
                {
                    return;
                }

                right = value;
                OnPropertyChanged("Right");
            }
        }

        public virtual double Bottom
        {
            get { return bottom; }
            set
            {
                if (bottom == value)
                {
                    return;
                }

                bottom = value;
                OnPropertyChanged("Bottom");
            }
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
        /// An absent attribute gives 0, not the value passed to the constructor. For example, an
        /// element built as MarginElement(10) that reads XML lacking Top ends with top at 0.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            left = element.GetDouble("Left", 0d);
            top = element.GetDouble("Top", 0d);
            right = element.GetDouble("Right", 0d);
            bottom = element.GetDouble("Bottom", 0d);
        }

        /// <summary>
        /// Each side is written as its own attribute, under the same names ReadXml looks up.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Left", left.ToString());
            writer.WriteAttributeString("Top", top.ToString());
            writer.WriteAttributeString("Right", right.ToString());
            writer.WriteAttributeString("Bottom", bottom.ToString());
        }

        #endregion IXmlPersistable Members
    }
}
