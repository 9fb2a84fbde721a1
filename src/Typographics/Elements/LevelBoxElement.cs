/*
 * Holds a level's box settings: a style choice, margin, padding, corner radius, an optional
 * background color, and two owned line elements for the border and the outer line. HasBorder is
 * derived from Style, and the Style setter announces both. The scalars and the background are
 * stored as attributes. The two lines are written as Border and Outter child elements, and ReadXml
 * matches them back by those names.
 */
using System.Xml;
using System.Windows.Media;
using System.Xml.Linq;
using LorneTro.Utils;
using System.Collections.Generic;

namespace LorneTro.Typographics.Elements;

public class LevelBoxElement : BaseElement
{
	private static readonly DictionaryItem<LevelBoxStyle>[] styleSource =
	{
		new DictionaryItem<LevelBoxStyle>("无", LevelBoxStyle.None),
		new DictionaryItem<LevelBoxStyle>("圆角单线框", LevelBoxStyle.SingleRoundedRect),
		new DictionaryItem<LevelBoxStyle>("圆角双线框", LevelBoxStyle.DoubleRoundedRect),
	};

	private LineElement border;
	private LineElement outter;
	private Color? background;
	private bool hasBackground;
	private LevelBoxStyle style;
	private double margin;
	private double radius;
	private double padding;

	public virtual IEnumerable<DictionaryItem<LevelBoxStyle>> StyleSource => LevelBoxElement.styleSource;

	public LevelBoxElement()
	{
		// Both lines are created once here. Border and Outter expose these same instances, and
		// ReadXml fills them in place rather than replacing them.
		this.border = new LineElement(true);
		this.outter = new LineElement(true);
		this.style = LevelBoxStyle.None;
	}

	/// <summary>
	/// False only for LevelBoxStyle.None; each of the other two styles counts as having a border.
	/// </summary>
	public virtual bool HasBorder => this.style != LevelBoxStyle.None;

	public virtual LevelBoxStyle Style
	{
		get => this.style;
		set
		{
			if (this.style == value)
			{
				return;
			}
			this.style = value;
			this.OnPropertyChanged("Style");
			// HasBorder has no setter of its own, so its notice must be raised here or listeners
			// would not see it change along with Style.
			this.OnPropertyChanged("HasBorder");
		}
	}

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

	public virtual double Padding
	{
		get => this.padding;
		set
		{
			if (this.padding == value)
			{
				return;
			}
			this.padding = value;
			this.OnPropertyChanged("Padding");
		}
	}

	public virtual double Radius
	{
		get => this.radius;
		set
		{
			if (this.radius == value)
			{
				return;
			}
			this.radius = value;
			this.OnPropertyChanged("Radius");
		}
	}

	public virtual LineElement Border => this.border;

	public virtual LineElement Outter => this.outter;

	public virtual bool HasBackground
	{
		get => this.hasBackground;
		set
		{
			if (this.hasBackground == value)
			{
				return;
			}
			this.hasBackground = value;
			this.OnPropertyChanged("HasBackground");
		}
	}

	public virtual Color? Background
	{
		get => this.background;
		set
		{
			if (this.background == value)
			{
				return;
			}
			this.background = value;
			this.OnPropertyChanged("Background");
		}
	}

	public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

	public override void ReadXml(XElement element)
	{
		this.margin = element.GetDouble("Margin", 0d);
		this.radius = element.GetDouble("Radius", 0d);
		this.padding = element.GetDouble("Padding", 0d);
		this.hasBackground = element.GetBoolean("HasBackground", false);
		this.style = element.GetEnum("Style", LevelBoxStyle.None);
		string value = element.GetString("Background", null!);
		// Nullable Color's ToString returns an empty string when there is no value, so a null
		// Background written by WriteXml is skipped here. A missing or empty attribute leaves the
		// current background unchanged. A set color is written in a form ColorConverter parses
		// back, e.g. #FF0000FF.
		if (!string.IsNullOrEmpty(value))
		{
			this.background = (Color?)ColorConverter.ConvertFromString(value);
		}
		var elements = element.Elements();
		string? localName = null;
		// Children with other names are ignored, and a missing Border or Outter child leaves that
		// line as it was.
		foreach (XElement element2 in elements)
		{
			localName = element2.Name.LocalName;
			switch (localName)
			{
				case "Border":
				this.border.ReadXml(element2);
				break;
				case "Outter":
				this.outter.ReadXml(element2);
				break;
			}
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("HasBackground", this.hasBackground.ToString());
		writer.WriteAttributeString("Background", this.background.ToString());
		writer.WriteAttributeString("Style", this.style.ToString());
		writer.WriteAttributeString("Margin", this.margin.ToString());
		writer.WriteAttributeString("Radius", this.radius.ToString());
		writer.WriteAttributeString("Padding", this.padding.ToString());
		// Each line goes into its own child element only after all attributes are written, because
		// an XmlWriter cannot add attributes to an element once a child has started.
		if (this.border != null)
		{
			writer.WriteStartElement("Border");
			this.border.WriteXml(writer);
			writer.WriteEndElement();
		}
		if (this.outter != null)
		{
			writer.WriteStartElement("Outter");
			this.outter.WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
