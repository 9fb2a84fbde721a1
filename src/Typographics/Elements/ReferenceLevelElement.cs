/*
 * Holds the styling of one level heading in a reference table: number format, prefix and suffix,
 * alignment, indent, line spacing, an optional background colour, a border line and a nested name
 * element. Each settable property raises a change notification only when it gets a different
 * value. ReadXml and WriteXml move the same settings to and from one XML element. Most settings
 * and the font share that element's attributes, while the border and the name sit in child
 * elements. ClearBackgroundCommand clears the colour through the Background property, so bindings
 * are notified.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Commands;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class ReferenceLevelElement : BaseElement, IHasBackground
    {
        /// <summary>
        /// Serves both as the constructor default and as the fallback in ReadXml, so a new element
        /// and one loaded without a LineSpacing attribute get the same spacing.
        /// </summary>
        public static readonly double DefaultLineSpacing = 1.5;

        protected ContentAlignment alignment;
        protected FontElement font;
        protected LevelFormat format;
        protected Color? background;
        protected bool hasBackground;
        protected LineElement border;
        protected double lineSpacing;
        protected double indent;
        protected string prefix;
        protected string suffix;
        protected ReferenceLevelNameElement name;

        /// <summary>
        /// Option list for Format, read from EnumHelper.LevelFormats on every get.
        /// </summary>
        public virtual IEnumerable<DictionaryItem<LevelFormat>> FormatSource
        {
            get { return EnumHelper.LevelFormats; }
        }

        public virtual IEnumerable<double> LineSpacingSource
        {
            get { return FontUtility.LineSpacingSource; }
        }

        /// <summary>
        /// A new level starts with white text on a black background, background switched on,
        /// centred, LongHan format and a border built with LineElement(false).
        /// </summary>
        public ReferenceLevelElement()
        {
            name = new ReferenceLevelNameElement();
            alignment = ContentAlignment.Center;
            format = LevelFormat.LongHan;
            font = new FontElement { Foreground = Colors.White };
            border = new LineElement(false);
            background = Colors.Black;
            hasBackground = true;
            lineSpacing = DefaultLineSpacing;
            // Executing the command assigns null through the Background setter, so PropertyChanged
            // fires. It can execute only while a colour is set. HasBackground keeps its value.
            this.ClearBackgroundCommand = new Command(() => this.Background = null
                , () => this.background.HasValue);
        }

        public virtual FontElement Font
        {
            get { return this.font; }
        }

        public virtual LevelFormat Format
        {
            get { return this.format; }
            set
            {
                if (this.format == value) { return; }
                this.format = value;
                this.OnPropertyChanged("Format");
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

        public virtual ContentAlignment Alignment
        {
            get { return this.alignment; }
            set
            {
                if (this.alignment == value) { return; }
                this.alignment = value;
                this.OnPropertyChanged("Alignment");
            }
        }

        public virtual double Indent
        {
            get { return this.indent; }
            set
            {
                if (this.indent == value) { return; }
                this.indent = value;
                this.OnPropertyChanged("Indent");
            }
        }

        public virtual Color? Background
        {
            get { return this.background; }
            set
            {
                // Nullable comparison treats null as equal to null, so clearing an already cleared
                // background raises nothing.
                if (this.background == value) { return; }
                this.background = value;
                this.OnPropertyChanged("Background");
            }
        }

        public virtual bool HasBackground
        {
            get { return this.hasBackground; }
            set
            {
                if (this.hasBackground == value) { return; }
                this.hasBackground = value;
                this.OnPropertyChanged("HasBackground");
            }
        }

        public virtual ReferenceLevelNameElement Name
        {
            get { return this.name; }
        }

        public virtual LineElement Border
        {
            get { return this.border; }
            set
            {
                if (this.border == value) { return; }
                this.border = value;
                this.OnPropertyChanged("Border");
            }
        }

        public virtual double LineSpacing
        {
            get { return this.lineSpacing; }
            set
            {
                if (this.lineSpacing == value) { return; }
                this.lineSpacing = value;
                this.OnPropertyChanged("LineSpacing");
            }
        }

        public virtual ICommand ClearBackgroundCommand { get; }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Fields are assigned directly, so loading raises no PropertyChanged. Every attribute read
        /// here has a fallback, so these fields are fully reset by a load. Border and name keep
        /// their current state when their child element is absent.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.format = element.GetEnum("Format", LevelFormat.LongHan);
            this.lineSpacing = element.GetDouble("LineSpacing", DefaultLineSpacing);
            this.indent = element.GetDouble("Indent", 0);
            this.prefix = element.GetString("Prefix", null);
            this.suffix = element.GetString("Suffix", null);
            // A missing or empty Background attribute clears the colour and turns HasBackground
            // off, so a level saved without a background does not get the constructor's black
            // back. A value such as "#FF000000" is parsed by WPF's ColorConverter into black and
            // turns the flag on.
            string backgroundString = element.GetString("Background", null);
            if (!string.IsNullOrEmpty(backgroundString))
            {
                this.background = (Color)ColorConverter.ConvertFromString(backgroundString);
                this.hasBackground = true;
            }
            else
            {
                this.background = null;
                this.hasBackground = false;
            }
            // The font reads its settings from this same element's attributes, so its attribute
            // names must not clash with the ones read above.
            this.font.ReadXml(element);
            this.alignment = element.GetEnum("Alignment", ContentAlignment.Center);
            XElement borderElement = element.Element("Border");
            if (borderElement != null)
            {
                this.border.ReadXml(borderElement);
            }

            XElement nameElement = element.Element("Name");
            if (nameElement != null)
            {
                this.name.ReadXml(nameElement);
            }
        }

        /// <summary>
        /// All attributes, including the font's, are written before the Border and Name child
        /// elements, because XmlWriter accepts attributes only before any child content of the
        /// current element.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Format", this.format.ToString());
            writer.WriteAttributeString("LineSpacing", this.lineSpacing.ToString());
            writer.WriteAttributeString("Indent", this.indent.ToString());
            // A null prefix or suffix is left out, and ReadXml's null fallback turns the missing
            // attribute back into null.
            if (this.prefix != null)
            {
                writer.WriteAttributeString("Prefix", this.prefix);
            }
            if (this.suffix != null)
            {
                writer.WriteAttributeString("Suffix", this.suffix);
            }
            // Written only when the flag is on and a colour is set. After a round trip,
            // HasBackground is therefore true exactly when a colour was stored.
            if (this.HasBackground && this.background.HasValue)
            {
                writer.WriteAttributeString("Background", this.background.ToString());
            }
            this.font.WriteXml(writer);
            writer.WriteAttributeString("Alignment", this.alignment.ToString());
            if (this.border != null)
            {
                writer.WriteStartElement("Border");
                this.border.WriteXml(writer);
                writer.WriteEndElement();
            }

            // A disabled name is not written. On reading, a missing Name child leaves the existing
            // name element untouched.
            if (this.name.IsEnabled)
            {
                writer.WriteStartElement("Name");
                this.name.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
