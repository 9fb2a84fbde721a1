using System.Windows;
using System.Windows.Media;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents a page, which has two sub page.
    /// </summary>
    public class DualPage : Page
    {
        protected Page first;
        protected Page last;

        /// <summary>
        /// Initializes an instance of the DualPage class.
        /// </summary>
        public DualPage()
        {
        }

        /// <summary>
        /// Initializes an instance of the DualPage class.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="last"></param>
        /// <param name="number"></param>
        /// <param name="bounds"></param>
        public DualPage(Page first, Page last, int number, Rect bounds)
            : base(number, bounds)
        {
            this.first = first;
            this.last = last;

            if (this.first != null)
            {
                this.first.Parent = this;
            }

            if (this.last != null)
            {
                this.last.Parent = this;
            }
        }

        /// <summary>
        /// Gets the first page.
        /// </summary>
        public virtual Page First
        {
            get { return first; }
            // The setters link the child to this page as its Parent, and so does the
            // constructor.
            internal set
            {
                this.first = value;

                if (this.first != null)
                {
                    this.first.Parent = this;
                }
            }
        }

        /// <summary>
        /// Gets the last page.
        /// </summary>
        public virtual Page Last
        {
            get { return last; }
            internal set
            {
                this.last = value;

                if (this.last != null)
                {
                    this.last.Parent = this;
                }
            }
        }

        /// <summary>
        /// Renders the page.
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Render(DrawingContext drawingContext)
        {
            // The base page draws first, then the first half and then the last, so the halves
            // paint over the base.
            base.Render(drawingContext);

            if (this.first != null)
            {
                this.first.Render(drawingContext);
            }

            if (this.last != null)
            {
                this.last.Render(drawingContext);
            }
        }
    }
}
