/*
 * A horizontal text row. Text is buffered into blocks that start at the current Position along the
 * row, and the row overflows once Position plus the next step passes its Width. Callers append
 * text, then call EndBlock to commit it to the block.
 */
using System.Windows;
using System.Collections.Generic;
using System;

namespace LorneTro.Typographics.Models
{
    public class HTextRow : TextRow
    {
        private TextLine current;

        public HTextRow(double x, double y, double width, double height)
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
                // The block's x is Position itself, not X plus Position, while y, width and height
                // come from the row.
                this.current = new TextLine(null, Position, Y, Width, Height);
                (Blocks as ICollection<TextLine>).Add(this.current);
            }
        }

        public override void EndBlock()
        {
            if ( this.current == null )
                return;

            // An empty buffer leaves current open, so the next Append continues the same block
            // instead of starting another.
            if ( this.Buffer.Length == 0 )
                return;

            this.current.SetText(this.Buffer.ToString());
            this.Buffer.Clear();
            this.current = null;
        }

        public override bool IsOverflow(double step)
        {
            // Example: Position 90, step 12 and Width 100 give 102 > 100, so true, while a sum of
            // exactly 100 is not an overflow.
            return this.Position + step > this.Width;
        }
    }

}
