/*
 * Rewrites a typographic model in place, turning its length fields into pixels through
 * UnitConverter. Most lengths are read as millimetres; pendant sizes, line thickness and font
 * sizes are read as points. Each override converts its own element's fields, and most then pass
 * the element on to base.Visit. The MarginElement, FontElement and LevelBoxElement overrides do
 * not call base.Visit. Values are overwritten, so a second pass over the same model would convert
 * them again.
 */
using System;
using LorneTro.Typographics.Elements;
using LorneTro.Utils;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 将模型中的浮点单位转换为像素单位。
	/// 假定：
	/// 模型中所有长度相关的属性值都以毫米为单位，并且，
	/// 渲染器中所使用的是依赖属性。
	/// </summary>
	public class PixelTargetUnitConverter : TypographicVisitor
	{
		#region Methods
		/// <summary>
		/// 从毫米到像素。
		/// </summary>
		private double ConvertFromMillimeter(double value)
		{
			return UnitConverter.MillimeterToPixel(value);
		}

		/// <summary>
		/// 从点到像素。
		/// </summary>
		private double ConvertFromPoint(double value)
		{
			return UnitConverter.PointToPixel(value);
		}

		public override void Visit(TypographicElement model)
		{
			double tmp = ConvertFromMillimeter(model.Width);
			double tmp2 = ConvertFromMillimeter(model.Height);
			// Only width and height are floored to whole pixels. For example, a converted 37.8
			// becomes 37, while every other field keeps its fraction.
			model.Width = Math.Floor(tmp);
			model.Height = Math.Floor(tmp2);
			base.Visit(model);
		}

		public override void Visit(HeaderElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			element.Margin = ConvertFromMillimeter(element.Margin);
			base.Visit(element);
		}

		public override void Visit(HeaderColumnElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			element.Margin = ConvertFromMillimeter(element.Margin);
			base.Visit(element);
		}

		public override void Visit(AnnotationElement element)
		{
			// AnnotationElement has no field of its own to convert and only forwards to
			// base.Visit.
			base.Visit(element);
		}

		public override void Visit(MarginElement element)
		{
			// Converts the four sides and returns without calling base.Visit.
			element.Left = ConvertFromMillimeter(element.Left);
			element.Top = ConvertFromMillimeter(element.Top);
			element.Right = ConvertFromMillimeter(element.Right);
			element.Bottom = ConvertFromMillimeter(element.Bottom);
		}

		public override void Visit(LevelElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			base.Visit(element);
		}

		public override void Visit(LevelNameElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			base.Visit(element);
		}

		public override void Visit(PendantElement element)
		{
			// This Size is treated as points, unlike the other Size fields here, which are treated
			// as millimetres.
			element.Size = ConvertFromPoint(element.Size);
			base.Visit(element);
		}

		public override void Visit(LineElement element)
		{
			element.Thickness = ConvertFromPoint(element.Thickness);
			base.Visit(element);
		}

		public override void Visit(ReferenceTableElement element)
		{
			element.Padding = ConvertFromMillimeter(element.Padding);
			element.ColumnSpacing = ConvertFromMillimeter(element.ColumnSpacing);
			base.Visit(element);
		}

		public override void Visit(FontElement element)
		{
			// The font size is treated as points, and the method returns without calling
			// base.Visit.
			element.FontSize = ConvertFromPoint(element.FontSize);
		}

		public override void Visit(FatherElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			base.Visit(element);
		}

		public override void Visit(NameElement element)
		{
			element.Size = ConvertFromMillimeter(element.Size);
			base.Visit(element);
		}

		public override void Visit(LevelBoxElement element)
		{
			// Converts margin, radius and padding, and does not call base.Visit.
			element.Margin = ConvertFromMillimeter(element.Margin);
			element.Radius = ConvertFromMillimeter(element.Radius);
			element.Padding = ConvertFromMillimeter(element.Padding);
		}

		public override void Visit(InnerBoxElement element)
		{
			element.Margin = ConvertFromMillimeter(element.Margin);
			base.Visit(element);
		}
		#endregion
	}
}
