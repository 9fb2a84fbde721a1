/*
 * A vertical text row. Each block starts at the row's X and at the current Position down the
 * column, and the row overflows once Position plus the next step passes its Height. Append and
 * EndBlock work as in the horizontal row.
 */
using System.Windows;
using System.Collections.Generic;

namespace LorneTro.Typographics.Models
{
    public class VerticalTextRow : TextRow
    {
        private TextLine current;

        public VerticalTextRow(double x, double y, double width, double height)
            : base(x, y, width, height)
        {
        }

        public override TextLine Current
        {
            get { return current; }
        }

        protected override void EnsureBlockInitialized()
        {
            if ( this.current == null )
            {
                // x comes from the row's X, while y is Position alone, not Y plus Position.
                this.current = new TextLine(null, X, Position, Width, Height);
                (Blocks as ICollection<TextLine>).Add(this.current);
            }
        }

        public override void EndBlock()
        {
            if ( this.current == null )
                return;

            // An empty buffer keeps current open for the next Append.
            if ( this.Buffer.Length == 0 )
                return;

            this.current.SetText(this.Buffer.ToString());
            this.Buffer.Clear();
            this.current = null;
        }

        public override bool IsOverflow(double step)
        {
            // Example: Position 280, step 24 and Height 300 give 304 > 300, so true.
            return this.Position + step > this.Height;
        }
    }
}
