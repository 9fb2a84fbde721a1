/*
 * Adds an IsEnabled flag to a border element; the setter raises a change notice only when the
 * value differs, and the flag round-trips as an IsEnabled attribute handled before the base border
 * data.
 */
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements;

public class BoxElement : BorderElement
{
	protected bool isEnabled;

	public BoxElement() : base(false)
	{
	}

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

	public override void ReadXml(XElement element)
	{
		this.isEnabled = element.GetBoolean("IsEnabled", false);
		base.ReadXml(element);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
		base.WriteXml(writer);
	}
}
