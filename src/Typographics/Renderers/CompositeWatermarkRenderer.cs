/*
 * Draws one fixed red text watermark, size 16 and with angle and opacity turned on, at five
 * positions on a page, then lets an optional wrapped renderer draw after it. The constructor
 * builds a single element and an internal renderer for it. Render moves that one shared element
 * through the positions before each internal draw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Renderers
{
	internal class CompositeWatermarkRenderer
: IWatermarkRenderer
	{
		private readonly WatermarkRenderer watermarkRenderer;
		/// <summary>
		/// The same instance is passed to internalRenderer, so setting Position in Render changes
		/// what that renderer draws.
		/// </summary>
		private readonly WatermarkElement element;
		private readonly WatermarkRenderer internalRenderer;

		private readonly WatermarkPosition[] positions = new[] {
			WatermarkPosition.A,
			WatermarkPosition.B,
			WatermarkPosition.C,
			WatermarkPosition.D,
			WatermarkPosition.E
		};

		public CompositeWatermarkRenderer(WatermarkRenderer watermarkRenderer, string watermarkText)
		{
			this.watermarkRenderer = watermarkRenderer;
			WatermarkElement element = new WatermarkElement()
			{
				Position = WatermarkPosition.A,
				Type = WatermarkType.Text,
				HasAngle = true,
				HasOpacity = true
			};
			element.Content.Text = watermarkText;
			var font = element.Content.Font;
			font.FontSize = 16;
			font.FontFamily = "仿宋";
			font.Foreground = Colors.Red;
			this.internalRenderer = new WatermarkRenderer(element);
			this.element = element;
		}

		public virtual void Render(DrawingContext dc, IPage page)
		{
			foreach (WatermarkPosition pos in positions)
			{
				element.Position = pos;
				internalRenderer.Render(dc, page);
			}
			// The wrapped renderer may be null; then only the composite watermark is drawn.
			if (watermarkRenderer != null)
			{
				watermarkRenderer.Render(dc, page);
			}
		}
	}
}
