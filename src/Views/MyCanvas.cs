/*
 * Everything is drawn in OnRender, so the typeface and formatted text are rebuilt from the fixed
 * character at size 50 on every render pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorneTro.Utils;

namespace LorneTro.Views
{
    /// <summary>
    /// Test canvas that draws one glyph in the LorneTro font, boxed by its layout size and its
    /// outline bounds, then rotated a quarter turn.
    /// </summary>
    public class MyCanvas : Canvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            var tf = new Typeface(FontUtility.LorneTroFont, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var test = new FormattedText("鲽", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, tf, 50, Brushes.Black);
            // Box at (100,100) sized by the text's layout width and height, which include line
            // spacing and not just the ink.
            dc.DrawRectangle(null, new Pen(Brushes.Red, 1), new Rect(100, 100, test.Width, test.Height));

            GlyphTypeface glypTF = null;
            // The outline box and the rotated text are drawn only when the typeface resolves to a
            // glyph typeface.
            if (tf.TryGetGlyphTypeface(out glypTF))
            {
                var g = glypTF.CharacterToGlyphMap[0x9CBD];
                // Outline geometry is placed relative to the glyph's baseline origin, so
                // Bounds.Top is normally negative and shifting down by Baseline lines the box up
                // with the layout box.
                var outlineRect = glypTF.GetGlyphOutline(g, 50, 50).Bounds;
                // Distance from the top of the layout box to the top of the ink, taken before the
                // rectangle is moved.
                var offsetY = outlineRect.Top + test.Baseline;
                outlineRect.Offset(100, 100 + test.Baseline);
                dc.DrawRectangle(null, new Pen(Brushes.Red, 1), outlineRect);
                // The translate wraps the rotation, so the rotated text is then shifted; the y
                // term reduces to 100 + Width, and each Push is undone by one of the two Pops
                // below.
                dc.PushTransform(new TranslateTransform(100 - offsetY, 100+test.Height-(test.Height-test.Width)));
                dc.PushTransform(new RotateTransform(-90));
                dc.DrawText(test, new Point(0, 0));
                dc.Pop();
                dc.Pop();
            }
        }
    }
}
