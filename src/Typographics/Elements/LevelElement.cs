/*
 * Holds a level's layout settings: numbering format and count, prefix and suffix with a condition
 * that enables the prefix, line spacing, indent, alignment and size. It also owns sub-elements for
 * the font, name, line, box and secondary level. Settable properties raise a change notice only on
 * a real change, and IsPrefixEnabled is derived from PrefixCondition. In XML, the level's scalars
 * and its font's attributes share one element, and each other sub-element sits in a named child
 * that ReadXml routes back by name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
	public class LevelElement : BaseElement
	{
		/// <summary>
		/// These initializers and the ReadXml fallbacks share the values 1.5 and .5, so a file
		/// missing LineSpacing or Indent reads the same as a new instance.
		/// </summary>
		private double lineSpacing = 1.5;
		private double indent = .5;

		private double size;
		private FontElement font;
		private LevelFormat format;
		private int count;
		private string prefix;
		private string suffix;
		private LevelPrefixCondition prefixCondition;
		private bool isAlwaysVisible;
		private bool isFollowedByNext;
		private LevelNameElement name;
		private LineElement line;
		private LevelBoxElement box;
		private SecondaryLevelElement secondary;
		private ContentAlignment alignment;

		public virtual IEnumerable<DictionaryItem<LevelFormat>> FormatSource => EnumHelper.LevelFormats;

		public virtual IEnumerable<double> LineSpacingSource => FontUtility.LineSpacingSource;

		public LevelElement()
		{
			this.count = 5;
			// The level's font defaults to a white foreground; its other settings keep
			// FontElement's defaults.
			this.font = new FontElement
			{
				Foreground = Colors.White
			};
			this.format = LevelFormat.LongHan;
			this.prefixCondition = LevelPrefixCondition.None;
			this.isAlwaysVisible = false;
			this.isFollowedByNext = false;
			this.name = new LevelNameElement();
			this.line = new LineElement(false);
			this.box = new LevelBoxElement();
			this.secondary = new SecondaryLevelElement();
			this.alignment = ContentAlignment.Near;
		}

		public virtual ContentAlignment Alignment
		{
			get => this.alignment;
			set
			{
				if (this.alignment == value)
				{
					return;
				}
				this.alignment = value;
				this.OnPropertyChanged("Alignment");
			}
		}

		public virtual double Indent
		{
			get => this.indent;
			set
			{
				if (this.indent == value)
				{
					return;
				}
				this.indent = value;
				this.OnPropertyChanged("Indent");
			}
		}

		public virtual int Count
		{
			get => this.count;
			set
			{
				if (this.count == value)
				{
					return;
				}
				this.count = value;
				this.OnPropertyChanged("Count");
			}
		}

		public virtual FontElement Font => this.font;

		public virtual LevelBoxElement Box => this.box;

		public virtual SecondaryLevelElement Secondary => this.secondary;

		public virtual double Size
		{
			get => this.size;
			set
			{
				if (this.size == value)
				{
					return;
				}
				this.size = value;
				this.OnPropertyChanged("Size");
			}
		}

		public virtual LevelFormat Format
		{
			get => this.format;
			set
			{
				if (this.format == value)
				{
					return;
				}
				this.format = value;
				this.OnPropertyChanged("Format");
			}
		}

		/// <summary>
		/// True for every condition except None; the PrefixCondition setter raises this property's
		/// notice.
		/// </summary>
		public virtual bool IsPrefixEnabled => this.prefixCondition != LevelPrefixCondition.None;

		public virtual string Prefix
		{
			get => this.prefix;
			set
			{
				if (this.prefix == value)
				{
					return;
				}
				this.prefix = value;
				this.OnPropertyChanged("Prefix");
			}
		}

		public virtual string Suffix
		{
			get => this.suffix;
			set
			{
				if (this.suffix == value)
				{
					return;
				}
				this.suffix = value;
				this.OnPropertyChanged("Suffix");
			}
		}

		public virtual LevelPrefixCondition PrefixCondition
		{
			get => this.prefixCondition;
			set
			{
				if (this.prefixCondition == value)
				{
					return;
				}
				this.prefixCondition = value;
				// Raised for the derived IsPrefixEnabled because it has no setter of its own to
				// announce the change.
				this.OnPropertyChanged("IsPrefixEnabled");
				this.OnPropertyChanged("PrefixCondition");
			}
		}

		public virtual bool IsAlwaysVisible
		{
			get => this.isAlwaysVisible;
			set
			{
				if (this.isAlwaysVisible == value)
				{
					return;
				}
				this.isAlwaysVisible = value;
				this.OnPropertyChanged("IsAlwaysVisible");
			}
		}

		public virtual bool IsFollowedByNext
		{
			get => this.isFollowedByNext;
			set
			{
				if (this.isFollowedByNext == value)
				{
					return;
				}
				this.isFollowedByNext = value;
				this.OnPropertyChanged("IsFollowedByNext");
			}
		}

		public virtual double LineSpacing
		{
			get => this.lineSpacing;
			set
			{
				if (this.lineSpacing == value)
				{
					return;
				}
				this.lineSpacing = value;
				this.OnPropertyChanged("LineSpacing");
			}
		}

		/// <summary>
		/// Name, Line, Box, Secondary and Font are created once in the constructor and have no
		/// setters; ReadXml fills these same instances in place.
		/// </summary>
		public virtual LevelNameElement Name => this.name;

		public virtual LineElement Line => this.line;

		public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

		public override void ReadXml(XElement element)
		{
			// Count falls back to 1 here, not the constructor's 5. The other fallbacks match the
			// constructor's values.
			this.count = element.GetInt32("Count", 1);
			this.isAlwaysVisible = element.GetBoolean("IsAlwaysVisible", false);
			this.isFollowedByNext = element.GetBoolean("IsFollowedByNext", false);
			this.prefix = element.GetString("Prefix", null!);
			this.suffix = element.GetString("Suffix", null!);
			this.format = element.GetEnum("Format", LevelFormat.LongHan);
			this.prefixCondition = element.GetEnum("PrefixCondition", LevelPrefixCondition.None);
			this.lineSpacing = element.GetDouble("LineSpacing", 1.5);
			this.size = element.GetDouble("Size", 0);
			this.alignment = element.GetEnum("Alignment", ContentAlignment.Near);
			this.indent = element.GetDouble("Indent", .5);
			// The font reads its attributes from this same element, so its attribute names share
			// one namespace with the level's own. A name used by both would be read by both.
			this.font.ReadXml(element);
			var elements = element.Elements();
			string? localName = null;
			// Children named Name, Line, Box and Secondary are read in place, in any order. Other
			// names are ignored, and a missing child leaves that part unchanged.
			foreach (XElement element2 in elements)
			{
				localName = element2.Name.LocalName;
				switch (localName)
				{
					case "Name":
					this.name.ReadXml(element2);
					break;
					case "Line":
					this.line.ReadXml(element2);
					break;
					case "Box":
					this.box.ReadXml(element2);
					break;
					case "Secondary":
					this.secondary.ReadXml(element2);
					break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Count", this.count.ToString());
			writer.WriteAttributeString("IsAlwaysVisible", this.isAlwaysVisible.ToString());
			writer.WriteAttributeString("IsFollowedByNext", this.isFollowedByNext.ToString());
			writer.WriteAttributeString("Prefix", prefix);
			writer.WriteAttributeString("Suffix", suffix);
			writer.WriteAttributeString("PrefixCondition", this.prefixCondition.ToString());
			writer.WriteAttributeString("Format", this.format.ToString());
			writer.WriteAttributeString("LineSpacing", this.lineSpacing.ToString());
			writer.WriteAttributeString("Size", this.size.ToString());
			writer.WriteAttributeString("Alignment", this.alignment.ToString());
			writer.WriteAttributeString("Indent", indent.ToString());
			// Font attributes go out after the level's own and before any child element, because
			// an XmlWriter accepts attributes only until the element's first child starts.
			this.font.WriteXml(writer);
			// These child names must match the cases in ReadXml for the parts to load back.
			if (this.name != null)
			{
				writer.WriteStartElement("Name");
				this.name.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (this.line != null)
			{
				writer.WriteStartElement("Line");
				this.line.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (this.box != null)
			{
				writer.WriteStartElement("Box");
				this.box.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (this.secondary != null)
			{
				writer.WriteStartElement("Secondary");
				this.secondary.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
