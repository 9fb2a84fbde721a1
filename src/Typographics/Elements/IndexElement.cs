/*
 * Describes an index mark set in a fixed font: its glyph, its anchor side, whether it is shown,
 * and a default size of 6.5. One static glyph table feeds both GlyphSource and the per-instance
 * items list. Settable properties raise a change notice only on a real change. The glyph is stored
 * in XML as its numeric character code, and the font family is restored to the fixed value after
 * each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
	public class IndexElement : FontElement
	{
		/// <summary>
		/// Entry 0 is null, and it is the default Glyph of a new instance.
		/// </summary>
		private static readonly char?[] glyphs =
		{
			null, '中', '国', '产', '不', '为', '这', '上', '是'
		};

		private static readonly DictionaryItem<ContentAnchor>[] anchorSource =
		{
			new DictionaryItem<ContentAnchor>("左方", ContentAnchor.Left),
			new DictionaryItem<ContentAnchor>("上方", ContentAnchor.Top),
			new DictionaryItem<ContentAnchor>("右方", ContentAnchor.Right),
			new DictionaryItem<ContentAnchor>("下方", ContentAnchor.Bottom),
		};

		protected readonly List<DictionaryItem<char?>> items = new List<DictionaryItem<char?>>();

		protected ContentAnchor anchor;
		protected char? glyph;
		protected bool isEnabled;

		public IndexElement()
		{
			this.anchor = ContentAnchor.Bottom;
			this.glyph = glyphs[0];
			this.FontSize = 6.5;
			this.FontFamily = "宗谱特符";
			// Items follow table order, so items[0] is the null entry, and only that entry gets a
			// Name.
			foreach (char? value in glyphs)
			{
				if (value.HasValue)
				{
					this.items.Add(new DictionaryItem<char?>
					{
						Name = null,
						Value = value
					});
				}
				else
				{
					this.items.Add(new DictionaryItem<char?>
					{
						Name = "选择指示符",
						Value = value
					});
				}
			}
		}

		public virtual ContentAnchor Anchor
		{
			get => this.anchor;
			set
			{
				if (this.anchor == value)
				{
					return;
				}
				this.anchor = value;
				this.OnPropertyChanged("Anchor");
			}
		}

		public virtual IEnumerable<DictionaryItem<ContentAnchor>> AnchorSource => IndexElement.anchorSource;

		[Newtonsoft.Json.JsonIgnore]
		public virtual IEnumerable<char?> GlyphSource => IndexElement.glyphs;

		public virtual IEnumerable<object> ItemsSource => this.items;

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

		public virtual char? Glyph
		{
			get => this.glyph;
			set
			{
				if (this.glyph == value)
				{
					return;
				}
				this.glyph = value;
				this.OnPropertyChanged("Glyph");
			}
		}

		public override void Accept(ITypographicVisitor visitor) => visitor.Visit(this);

		public override void ReadXml(XElement element)
		{
			this.isEnabled = element.GetBoolean("IsEnabled", false);
			string value = element.GetString("Glyph", null!);
			if (!string.IsNullOrWhiteSpace(value))
			{
				// WriteXml stores the character's numeric code, so "65" reads back as 'A'.
				// Non-numeric text makes Int32.Parse throw, and a missing or blank attribute
				// leaves glyph unchanged.
				this.glyph = (char)Int32.Parse(value);
			}
			this.anchor = element.GetEnum("Anchor", ContentAnchor.Bottom);
			base.ReadXml(element);
			// Runs after base.ReadXml so that the fixed family replaces any family the base read
			// assigned.
			this.FontFamily = "宗谱特符";
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
			// A null glyph writes no attribute, so a later read keeps whatever glyph the instance
			// already has.
			if (this.glyph.HasValue)
			{
				writer.WriteAttributeString("Glyph", ((int)this.glyph.Value).ToString());
			}
			writer.WriteAttributeString("Anchor", this.anchor.ToString());
			base.WriteXml(writer);
		}
	}
}
