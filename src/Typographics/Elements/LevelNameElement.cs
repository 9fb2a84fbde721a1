/*
 * Holds how a level's name is shown: whether it is enabled, its size, suffix, position, which name
 * format to use, an owned font and an owned line. PositionSource and FormatSource expose fixed
 * display-name/value tables, and JsonIgnore keeps them out of JSON. In XML, the scalars and the
 * font's attributes share one element, and the line goes in a Line child that ReadXml finds by
 * name.
 */
using System.Xml;
using System.Collections.Generic;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements;

public class LevelNameElement : BaseElement
{
	/// <summary>
	/// Union is the first entry, and it is the default position in both the constructor and
	/// ReadXml.
	/// </summary>
	private static readonly DictionaryItem<LevelNamePosition>[] positionSource =
	{
		new DictionaryItem<LevelNamePosition>("同框", LevelNamePosition.Union),
		new DictionaryItem<LevelNamePosition>("左", LevelNamePosition.Left),
		new DictionaryItem<LevelNamePosition>("上", LevelNamePosition.Top),
		new DictionaryItem<LevelNamePosition>("右", LevelNamePosition.Right),
		new DictionaryItem<LevelNamePosition>("下", LevelNamePosition.Bottom),
	};

	/// <summary>
	/// Default is the format of a new instance, and it is what ReadXml uses when Format is missing.
	/// </summary>
	private static readonly DictionaryItem<LevelNameFormat>[] formatSource =
	{
		new DictionaryItem<LevelNameFormat>("字辈", LevelNameFormat.Default),
		new DictionaryItem<LevelNameFormat>("常用名(字辈)", LevelNameFormat.Union),
		new DictionaryItem<LevelNameFormat>("常用名", LevelNameFormat.Name),
	};

	protected bool isEnabled;
	protected string suffix;
	protected FontElement font;
	protected LevelNamePosition position;
	protected double size;
	protected LineElement line;
	protected LevelNameFormat format;

	[Newtonsoft.Json.JsonIgnore]
	public virtual IEnumerable<DictionaryItem<LevelNamePosition>> PositionSource => LevelNameElement.positionSource;
	[Newtonsoft.Json.JsonIgnore]
	public virtual IEnumerable<DictionaryItem<LevelNameFormat>> FormatSource => LevelNameElement.formatSource;

	/// <summary>
	/// isEnabled starts false and size starts at 0, matching the ReadXml fallbacks; suffix starts
	/// null.
	/// </summary>
	public LevelNameElement()
	{
		this.font = new FontElement();
		this.position = LevelNamePosition.Union;
		this.line = new LineElement(false);
		this.format = LevelNameFormat.Default;
	}

	public virtual LevelNameFormat Format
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

	public virtual LevelNamePosition Position
	{
		get => this.position;
		set
		{
			if (this.position == value)
			{
				return;
			}
			this.position = value;
			this.OnPropertyChanged("Position");
		}
	}

	public virtual LineElement Line => this.line;

	public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

	public override void ReadXml(XElement element)
	{
		this.isEnabled = element.GetBoolean("IsEnabled", false);
		this.size = element.GetDouble("Size", 0);
		this.suffix = element.GetString("Suffix", null!);
		this.position = element.GetEnum("Position", LevelNamePosition.Union);
		this.format = element.GetEnum("Format", LevelNameFormat.Default);
		// The font reads from this same element, so an attribute named like IsEnabled, Size,
		// Suffix, Position or Format would be read by both.
		this.font.ReadXml(element);

		// Only children named Line are used. If there are several, each is read into the same line
		// object in turn.
		foreach (XElement element2 in element.Elements())
		{
			if (element2.Name.LocalName == "Line")
			{
				this.line.ReadXml(element2);
			}
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
		writer.WriteAttributeString("Size", this.size.ToString());
		writer.WriteAttributeString("Suffix", this.suffix);
		writer.WriteAttributeString("Position", this.position.ToString());
		writer.WriteAttributeString("Format", this.format.ToString());
		this.font.WriteXml(writer);
		// The line is written unconditionally and last, because attributes can no longer be added
		// once a child element starts.
		writer.WriteStartElement("Line");
		this.line.WriteXml(writer);
		writer.WriteEndElement();
	}
}
