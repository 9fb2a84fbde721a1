/*
 * Base for a row of laid-out text that grows block by block. Append buffers characters into the
 * current block, which a subclass creates on demand, and EndBlock commits the buffer as that
 * block's text. The subclass decides where a block goes and when a further step would overflow the
 * row, using the Position the caller advances. The row also collects non-text contents and can
 * shift itself and everything in it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorneTro.Models;

namespace LorneTro.Typographics.Models
{
    public abstract class TextRow
    {
        /// <summary>
        /// The LinkedList keeps blocks in append order, and subclasses add to it by casting Blocks
        /// to ICollection&lt;TextLine&gt;, which LinkedList implements.
        /// </summary>
        private readonly LinkedList<TextLine> blocks = new LinkedList<TextLine>();
        private readonly List<IContent> contents = new List<IContent>();

        private double x;
        private double y;
        private double width;
        private double height;
        private readonly StringBuilder buffer = new StringBuilder();
        private double position;

        protected abstract void EnsureBlockInitialized();

        public TextRow(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            // Position starts at 0 and is never advanced by the row itself; callers set it as they
            // place text.
            this.position = 0;
        }

        public virtual double Position
        {
            get { return position; }
            set { position = value; }
        }

        public virtual double X
        {
            get { return this.x; }
        }

        public virtual double Y
        {
            get { return this.y; }
        }

        public virtual double Width
        {
            get { return width; }
        }

        public virtual double Height
        {
            get { return height; }
        }

        public virtual IEnumerable<TextLine> Blocks
        {
            get { return blocks; }
        }

        public abstract TextLine Current
        {
            get;
        }

        /// <summary>
        /// Moves the row's own origin and every block and content by the same delta.
        /// </summary>
        public virtual void Offset(double xOffset, double yOffset)
        {
            this.x += xOffset;
            this.y += yOffset;

            foreach ( TextLine block in this.blocks )
                block.Offset(xOffset, yOffset);

            foreach ( var content in this.contents )
                content.Offset(xOffset, yOffset);
        }

        /// <summary>
        /// Shifts the children exactly as Offset does but leaves the row's X and Y unchanged.
        /// </summary>
        public virtual void OffsetChildren(double xOffset, double yOffset)
        {
            foreach ( TextLine block in this.blocks )
                block.Offset(xOffset, yOffset);

            foreach ( var content in this.contents )
                content.Offset(xOffset, yOffset);
        }

        public virtual IEnumerable<IContent> Contents
        {
            get { return this.contents; }
        }

        public virtual void Append(char ch)
        {
            // Ensuring a block first means the buffered characters always belong to a block that
            // EndBlock can later fill.
            this.EnsureBlockInitialized();

            this.buffer.Append(ch);
        }

        public virtual void Append(string text)
        {
            this.EnsureBlockInitialized();

            this.buffer.Append(text);
        }

        public abstract bool IsOverflow(double step);

        protected virtual StringBuilder Buffer
        {
            get { return this.buffer; }
        }

        public abstract void EndBlock();

        /// <summary>
        /// Contents need no open block and touch neither the buffer nor Position.
        /// </summary>
        public virtual void Append(IContent content)
        {
            this.contents.Add(content);
        }

        /// <summary>
        /// A settable reference with no change notification, and the row itself never reads it.
        /// </summary>
        public virtual Spouse Spouse { get; set; }
    }

}
