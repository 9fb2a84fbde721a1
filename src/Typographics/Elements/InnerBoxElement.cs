using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements;

public class InnerBoxElement : BoxElement
{
	private const double DefaultMargin = 1d;

	protected double margin = DefaultMargin;

	public virtual double Margin
	{
		get => this.margin;
		set
		{
			if (this.margin == value)
			{
				return;
			}
			this.margin = value;
			this.OnPropertyChanged("Margin");
		}
	}

	public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

	public override void ReadXml(XElement element)
	{
		// The fallback is DefaultMargin, so a file without Margin reads back the same value as a
		// new instance.
		this.margin = element.GetDouble("Margin", DefaultMargin);
		base.ReadXml(element);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("Margin", this.margin.ToString());
		base.WriteXml(writer);
	}
}
