/*
 * Holds the settings for a secondary level: an on/off switch, a prefix and suffix, two integers
 * Start and First, and a standalone flag. Each raises a change notification only when it gets a
 * different value. ReadXml and WriteXml store all six as attributes of a single XML element with
 * no children.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class SecondaryLevelElement : BaseElement
    {
        private bool isEnabled;
        private string prefix;
        private string suffix;
        private int start;
        private int first;
        private bool isStandalone;

        public virtual bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled == value) { return; }
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public virtual string Prefix
        {
            get { return this.prefix; }
            set
            {
                if (this.prefix == value) { return; }
                this.prefix = value;
                this.OnPropertyChanged("Prefix");
            }
        }

        public virtual string Suffix
        {
            get { return this.suffix; }
            set
            {
                if (this.suffix == value) { return; }
                this.suffix = value;
                this.OnPropertyChanged("Suffix");
            }
        }

        public virtual int Start
        {
            get { return this.start; }
            set
            {
                if (this.start == value) { return; }
                this.start = value;
                this.OnPropertyChanged("Start");
            }
        }

        public virtual int First
        {
            get { return this.first; }
            set
            {
                if (this.first == value) { return; }
                this.first = value;
                this.OnPropertyChanged("First");
            }
        }

        public virtual bool IsStandalone
        {
            get { return this.isStandalone; }
            set
            {
                if (this.isStandalone == value) { return; }
                this.isStandalone = value;
                this.OnPropertyChanged("IsStandalone");
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void ReadXml(XElement element)
        {
            // Each missing attribute falls back to false, null or 0, so reading an empty element
            // resets all six fields. They are assigned directly, so no PropertyChanged is raised.
            this.isEnabled = element.GetBoolean("IsEnabled", false);
            this.prefix = element.GetString("Prefix", null);
            this.suffix = element.GetString("Suffix", null);
            this.start = element.GetInt32("Start", 0);
            this.first = element.GetInt32("First", 0);
            this.isStandalone = element.GetBoolean("IsStandalone", false);
        }

        /// <summary>
        /// All six attributes are written every time, in the same order ReadXml reads them.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
            writer.WriteAttributeString("Prefix", this.prefix);
            writer.WriteAttributeString("Suffix", this.suffix);
            writer.WriteAttributeString("Start", this.start.ToString());
            writer.WriteAttributeString("First", this.first.ToString());
            writer.WriteAttributeString("IsStandalone", this.isStandalone.ToString());
        }
    }
}
