/*
 * Holds an enable flag, a suffix and an owned font, and raises change notices only on real
 * changes. In XML, the flag, the suffix and the font's attributes sit together on one element, and
 * nothing is written as a child.
 */
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
	public class ReferenceLevelNameElement : BaseElement
	{
		protected bool isEnabled;
		protected string suffix;
		protected FontElement font;

		public ReferenceLevelNameElement() => this.font = new FontElement();

		public virtual bool IsEnabled
		{
			get => this.isEnabled;
			set
			{
				if (this.isEnabled == value)
				{
					return;
				}
				this.isEnabled = value;
				this.OnPropertyChanged("IsEnabled");
			}
		}

		public virtual FontElement Font => this.font;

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

		public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

		public override void ReadXml(XElement element)
		{
			// A missing IsEnabled reads as false. The font then reads its own attributes from the
			// same element.
			this.isEnabled = element.GetBoolean("IsEnabled", false);
			this.suffix = element.GetString("Suffix", null!);
			this.font.ReadXml(element);
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
			writer.WriteAttributeString("Suffix", suffix);
			this.font.WriteXml(writer);
		}
	}
}
