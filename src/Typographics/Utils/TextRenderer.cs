/*
 * Measures, places and draws single-line text in WPF, either horizontally or as a top-to-bottom
 * vertical column. Vertical stacking follows one rule in every method that uses it. Whitespace
 * advances by half the font family's line spacing times the size. Characters for which
 * IsRotateRequired holds are turned 90 degrees and advance by their width, and all others advance
 * by their height. Because Measure, the vertical renderers and CreateCharacterRanges share this
 * rule, a measured column length matches the drawn one. GetBounds turns such a measured size into
 * a rectangle aligned inside, or anchored next to, a given rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics.Utils
{
	public static class TextRenderer
	{
		/// <summary>
		/// In vertical text these brackets are drawn rotated, along with every character code up to
		/// 0xFF.
		/// </summary>
		private static readonly char[] rotatedChars = { '【', '】', '《', '》', '（', '）' };

		/// <summary>
		/// 计算文本占用面积。
		/// </summary>
		/// <param name="text">文本。</param>
		/// <param name="font">字体。</param>
		/// <param name="isDirectionVertical">是否为纵排。</param>
		/// <param name="width">适配的排列宽度。</param>
		/// <param name="filter">在遍历字符时的过滤器</param>
		/// <param name="fittedCharacters">适配的排列宽度下能够渲染的文字数量。</param>
		/// <returns>文字占用面积。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="text"/>为null。</exception>
		/// <exception cref="ArgumentNullException"><paramref name="font"/>为<c>null</c>。</exception>
		public static Size Measure(string text, FontElement font, double width, out int fittedCharacters, bool isDirectionVertical = false, Action<char, Size, double> filter = null)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (font == null) throw new ArgumentNullException("font");

			// Fits characters greedily and stops at the first one that would overflow width, so
			// fittedCharacters counts a prefix of text. For example, with width 40 and three
			// characters of length 16, the totals run 16 and 32; 48 is more than 40, so it stops
			// with 2 characters and a length of 32.
			fittedCharacters = 0;
			double length;
			double fittedLength = 0d;

            Typeface typeface = font.GetTypeface();
            double size = font.FontSize;
			FormattedText fmt = null;
			foreach (char ch in text)
			{
				// Each character is measured alone. No brush is given because nothing is drawn.
				fmt = new FormattedText(ch.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size, null);
				if (isDirectionVertical)
				{
					if(!char.IsWhiteSpace(ch))
					{
						if(!IsRotateRequired(ch))
						{
							length = fmt.Height;
						}
						else
						{
							length = fmt.WidthIncludingTrailingWhitespace;
						}
					}
					else
					{
						// A vertical space advances by half a line: size times LineSpacing divided
						// by 2.
						length = size * typeface.FontFamily.LineSpacing / 2;
					}
				}
				else
				{
					length = fmt.WidthIncludingTrailingWhitespace;
				}

				// A character whose length exactly fills the remaining width still fits. Empty
				// text yields 0 characters and a length of 0.
				if(fittedLength + length > width)
				{
					break;
				}
				if(filter != null)
				{
					// The filter sees only characters that fit. It gets the character's size (font
					// size by length) and its offset before this character is added.
					filter(ch, new Size(size, length), fittedLength);
				}

				fittedLength += length;
				++fittedCharacters;
			}

			// Vertical text returns font size by fitted length. Horizontal text uses size times
			// LineSpacing as its height rather than the height of a FormattedText.
			return isDirectionVertical ? new Size(font.FontSize, fittedLength) : new Size(fittedLength, font.FontSize * typeface.FontFamily.LineSpacing);
		}

		/// <summary>
		/// 在指定位置输出文本。
		/// </summary>
		/// <remarks>
		/// 纵排文本时，如果基线不为0则纵排方向会出现错误。
		/// </remarks>
		private static void RenderTextVertical(DrawingContext dc, string text, GlyphTypeface glyphTypeface, double fontSize, Brush forground, Point location, double baseline)
		{
			// Draws glyph by glyph from the font's own glyph maps. Upright glyphs advance by
			// advance height and rotated glyphs by advance width, both scaled by fontSize.
			IDictionary<int, ushort> unicodesAndGlyphs = glyphTypeface.CharacterToGlyphMap;
			IDictionary<ushort, double> advanceWidths = glyphTypeface.AdvanceWidths;
			IDictionary<ushort, double> advanceHeights = glyphTypeface.AdvanceHeights;

			double y = 0;
			ushort glyphIndex = 0;
			// The baseline is added to the pen position, and for rotated glyphs it is taken off
			// again in the translation.
			location.Offset(0, baseline);
			double locationY = location.Y;
			GlyphRun glyphRun = null;
			foreach (char ch in text)
			{
				glyphIndex = unicodesAndGlyphs[ch];
				if (!IsRotateRequired(ch))
				{
					glyphRun = new GlyphRun(glyphTypeface, 0,
						false, fontSize,
						new ushort[] { glyphIndex },
						new Point(location.X, locationY + y),
						new double[] { advanceWidths[glyphIndex] * fontSize },
						null, null, null, null, null, null);

					dc.DrawGlyphRun(forground, glyphRun);
					y += advanceHeights[glyphIndex] * fontSize;
				}
				else
				{
					double height = advanceHeights[glyphIndex] * fontSize;
					double width = advanceWidths[glyphIndex] * fontSize;
					glyphRun = new GlyphRun(glyphTypeface, 0,
						false, fontSize,
						new ushort[] { glyphIndex },
						new Point(0, baseline),
						new double[] { width },
						null, null, null, null, null, null);

					// Turning 90 degrees swings the glyph to the left of its origin, so shifting
					// right by its scaled advance height brings it back into the column. The
					// translate is pushed first, so the rotation applies inside the moved frame;
					// the two Pops must match the two pushes.
					dc.PushTransform(new TranslateTransform(location.X + height, locationY + y - baseline));
					dc.PushTransform(new RotateTransform(90));
					dc.DrawGlyphRun(forground, glyphRun);
					dc.Pop();
					dc.Pop();
					y += advanceWidths[glyphIndex] * fontSize;
				}
			}
		}

		/// <summary>
		/// 纵排方式在指定位置输出文本。
		/// </summary>
		private static void RenderTextVertical(DrawingContext dc, string text, Typeface typeface, double fontSize, Brush forground, Point location)
		{
			double y = location.Y;
			// This uses the same half-line space advance as Measure, so drawn and measured lengths
			// agree.
			double spaceWidth = typeface.FontFamily.LineSpacing * fontSize / 2;
			FormattedText fmt;

			foreach (char ch in text)
			{
				if (char.IsWhiteSpace(ch))
				{
					y += spaceWidth;
					continue;
				}

				fmt = new FormattedText(ch.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, forground);
				if (!IsRotateRequired(ch))
				{
					dc.DrawText(fmt, new Point(location.X, y));
					y += fmt.Height;
				}
				else
				{
					// This is the same shift as in the glyph version, using the FormattedText
					// height: it puts the rotated character back into the column.
					dc.PushTransform(new TranslateTransform(location.X + fmt.Height, y));
					dc.PushTransform(new RotateTransform(90));
					dc.DrawText(fmt, new Point(0, 0));
					dc.Pop();
					dc.Pop();
					// A rotated character takes up its width along the column, so y advances by
					// that width.
					y += fmt.WidthIncludingTrailingWhitespace;
				}
			}
		}

		/// <summary>
		/// 计算文本占用面积。
		/// </summary>
		/// <param name="isDirectionVertical">是否为纵排。</param>
		/// <returns>文字占用面积。</returns>
		public static Size Measure(string text, Typeface typeface, double fontSize, bool isDirectionVertical = false)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (typeface == null) throw new ArgumentNullException("typeface");

			FormattedText fmt = null;
			// Horizontal text is measured as one string, giving its full width including trailing
			// spaces and the FormattedText height.
			if (!isDirectionVertical)
			{
				fmt = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, null);
				return new Size(fmt.WidthIncludingTrailingWhitespace, fmt.Height);
			}

			double length = 0;
			double spaceLength = fontSize * typeface.FontFamily.LineSpacing / 2;
			// For example, for "ab 中" the length is the widths of a and b (both rotated), plus
			// half a line for the space, plus the height of 中.
			foreach (char ch in text)
			{
				if (char.IsWhiteSpace(ch))
				{
					length += spaceLength;
					continue;
				}
				fmt = new FormattedText(ch.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, null);
				if (!IsRotateRequired(ch))
				{
					length += fmt.Height;
				}
				else
				{
					length += fmt.WidthIncludingTrailingWhitespace;
				}
			}
			// The column width is reported as fontSize, not as the widest glyph.
			return new Size(fontSize, length);
		}

		/// <summary>
		/// 计算文本占用面积。
		/// </summary>
		/// <param name="text">文本。</param>
		/// <param name="isDirectionVertical">是否为纵排。</param>
		/// <returns>文字占用面积。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="text"/>为null。</exception>
		/// <exception cref="ArgumentNullException"><paramref name="font"/>为<c>null</c>。</exception>
		public static Size Measure(string text, FontElement font, bool isDirectionVertical = false)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (font == null) throw new ArgumentNullException("font");

			// Resolves the FontElement to a typeface and size and hands off to the typeface
			// overload.
			Typeface typeface = font.GetTypeface();
			double size = font.FontSize;

			return Measure(text, typeface, size, isDirectionVertical);
		}
		
		/// <summary>
		/// 获取文本所在的实际区域。
		/// </summary>
		/// <param name="text">文本</param>
		/// <param name="bounds">约束区域</param>
		/// <param name="font">字体</param>
		/// <param name="isDirectionVertical">是否为纵排</param>
		/// <param name="alignment">对齐方向，对于横篇表示水平方向，对于纵排表示垂直方向</param>
		/// <param name="lineAlignment">对齐方向，对于横篇表示垂直方向，对于纵排表示水平方向</param>
		/// <param name="isRightToLeft">是否从右到左</param>
		public static Rect GetBounds(string text, Rect bounds, FontElement font, bool isDirectionVertical = false, ContentAlignment alignment = ContentAlignment.Near, ContentAlignment lineAlignment = ContentAlignment.Near, bool isRightToLeft = false)
		{
			// For example, with bounds X 0 and Width 100, text 20 wide and Center gives x = 40.
			// Text larger than bounds gives offsets outside bounds; nothing is clipped.
			Size textBounds = Measure(text, font, isDirectionVertical);
			double x = bounds.X;
			double y = bounds.Y;
			if (isDirectionVertical)
			{
				switch (lineAlignment)
				{
					case ContentAlignment.Center:
						x += (bounds.Width - textBounds.Width) / 2;
						break;
					case ContentAlignment.Near:
						// In vertical mode, right-to-left flips Near and Far on the horizontal
						// axis. For example, Near puts the column against the right edge.
						x = isRightToLeft ? bounds.Right - textBounds.Width : bounds.X;
						break;
					case ContentAlignment.Far:
						x = !isRightToLeft ? bounds.Right - textBounds.Width : bounds.X;
						break;
					default:
						break;
				}

				// Vertical alignment Near leaves y at the top of bounds.
				switch (alignment)
				{
					case ContentAlignment.Center:
						y += (bounds.Height - textBounds.Height) / 2;
						break;
					case ContentAlignment.Far:
						y = bounds.Bottom - textBounds.Height;
						break;
					default:
						break;
				}
			}
			else
			{
				// Horizontal text ignores isRightToLeft. Near keeps bounds.X and bounds.Y.
				switch (alignment)
				{
					case ContentAlignment.Center:
						x += (bounds.Width - textBounds.Width) / 2;
						break;
					case ContentAlignment.Far:
						x = bounds.Right - textBounds.Width;
						break;
					default:
						break;
				}

				switch (lineAlignment)
				{
					case ContentAlignment.Center:
						y += (bounds.Height - textBounds.Height) / 2;
						break;
					case ContentAlignment.Far:
						y = bounds.Bottom - textBounds.Height;
						break;
					default:
						break;
				}
			}
			return new Rect(new Point(x, y), textBounds);
		}

		public static Rect GetBounds(string text, Rect relativeBounds, FontElement font, ContentAnchor anchor = ContentAnchor.Bottom, bool isDirectionVertical = false)
		{
			// Places the measured box just outside relativeBounds on the anchor side and centres
			// it on the other axis. For example, with Bottom, a rectangle (10,10,100,50) and a
			// size of 20 by 16, x = 10 + 40 = 50 and y = 60.
			Rect relativeRect = relativeBounds;
			double x = 0;
			double y = 0;
			Size size = Measure(text, font, isDirectionVertical);
			switch (anchor)
			{
				case ContentAnchor.Left:
					x = relativeRect.Left - size.Width;
					y = relativeRect.Top + (relativeRect.Height - size.Height) / 2;
					break;
				case ContentAnchor.Top:
					x = relativeRect.Left + (relativeRect.Width - size.Width) / 2;
					y = relativeRect.Top - size.Height;
					break;
				case ContentAnchor.Right:
					x = relativeRect.Right;
					y = relativeRect.Top + (relativeRect.Height - size.Height) / 2;
					break;
				case ContentAnchor.Bottom:
					x = relativeRect.Left + (relativeRect.Width - size.Width) / 2;
					y = relativeRect.Bottom;
					break;
			}
			return new Rect(x, y, size.Width, size.Height);
		}

		/// <summary>
		/// 检查字符是否需要旋转显示。
		/// </summary>
		private static bool CheckIfRotationRequired(char ch)
		{
			// Codes 0 to 0xFF (ASCII and Latin-1) are rotated. Other characters are rotated only
			// if they are in rotatedChars.
			if (ch <= 0xFF && ch >= 0)
			{
				return true;
			}
			return rotatedChars.Contains(ch);
		}

		/// <summary>
		/// This is the extension form of the check, used by the measuring and drawing code.
		/// </summary>
		public static bool IsRotateRequired(this char ch)
		{
			return CheckIfRotationRequired(ch);
		}

		public static void Render(DrawingContext context, string text, FontElement font, Point location, bool isDirectionVertical = false)
		{
			if (context == null) throw new ArgumentNullException("context");
			// Null context or font throws, but null text just draws nothing. The context check
			// comes first, so a null context throws even when text is null.
			if (text == null) return;
			if (font == null) throw new ArgumentNullException("font");

            Typeface typeface = font.GetTypeface();
			// A new brush is made on each call and frozen only after drawing.
			SolidColorBrush brush = new SolidColorBrush(font.Foreground);
			double size = font.FontSize;

			if (isDirectionVertical)
			{
				TextRenderer.RenderTextVertical(context, text, typeface, size, brush, location);
			}
			else
			{
				FormattedText ft = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, brush);
				// In horizontal mode, location is the top-left of the text's layout box.
				context.DrawText(ft, location);
			}

			brush.Freeze();
		}

		/// <summary>
		/// 渲染完文字后，记录每个文字的范围，用于定位评点的位置等
		/// </summary>
		/// <exception cref="ArgumentNullException">如果<paramref name="text"/>为null。</exception>
		/// <exception cref="ArgumentNullException">如果<paramref name="font"/>为null。</exception>
		public static List<CharacterRng> CreateCharacterRanges(string text, FontElement font, Point location, bool isDirectionVertical = false)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (font == null) throw new ArgumentNullException("font");

			List<CharacterRng> list = new List<CharacterRng>();
            Typeface typeface = font.GetTypeface();
			double size = font.FontSize;

			if (isDirectionVertical)
			{
				// Records the top-left point of each non-whitespace character, using the same
				// advance rule as vertical rendering. Whitespace only moves y and gets no entry.
				double spaceWidth = size * typeface.FontFamily.LineSpacing / 2;
				double y = location.Y;
				foreach (char ch in text)
				{
					if (char.IsWhiteSpace(ch))
					{
						y += spaceWidth;
						continue;
					}

                    FormattedText fmt = new FormattedText(ch.ToString(), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, null);
					list.Add(new CharacterRng(ch, new Point(location.X, y)));
					if (!CheckIfRotationRequired(ch))
					{
						y += fmt.Height;
					}
					else
					{
						y += fmt.Width;
					}
				}
			}
			else
			{
				FormattedText ft = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, null);
			}
			return list;
		}
	}
}
