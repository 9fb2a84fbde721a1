/*
 * Works out column sizes for the outline from the page size and moves a page's running Position
 * along the layout direction. Vertical right-to-left layout moves backwards and every other case
 * moves forwards. SetLandscape must be called before SetPageSize, because the orientation is read
 * when the sizes are computed.
 */
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class DefaultOutlineColumnSizingStategy : IColumnSizingStrategy
    {
        private readonly OutlineElement element;
        private double pageWidth, pageHeight;
        private Rect bounds;
        private bool isLandscape;
        private bool isRightToLeft;
        private double nameSize, levelSize, titleSize, cellSize;

        public DefaultOutlineColumnSizingStategy(TypographicElement model)
        {
            this.element = model.Outline;
        }

        public virtual double NameSize
        {
            get
            {
                return nameSize;
            }
        }

        public virtual double LevelSize
        {
            get
            {
                return levelSize;
            }
        }

        public virtual double TitleSize
        {
            get
            {
                return titleSize;
            }
        }

        public virtual double CellSize
        {
            get
            {
                return cellSize;
            }
        }

        /// <summary>
        /// Moves the page's Position by size. In vertical right-to-left layout the move is toward
        /// smaller coordinates, otherwise toward larger ones.
        /// </summary>
        public virtual void Forword(Page page, double size)
        {
            if (!isLandscape && isRightToLeft)
            {
                page.Position -= size;
            }
            else
            {
                page.Position += size;
            }
        }

        /// <summary>
        /// Gives the same position Forword would produce, but leaves page.Position unchanged, so
        /// callers can look ahead before committing.
        /// </summary>
        public virtual double GetNext(Page page, double size)
        {
            var position = page.Position;
            if (!isLandscape && isRightToLeft)
            {
                position -= size;
            }
            else
            {
                position += size;
            }
            return position;
        }

        /// <summary>
        /// The unit size is one share of the page dimension across element.Rows. Portrait divides
        /// the width and landscape the height.
        /// </summary>
        public virtual IColumnSizingStrategy SetPageSize(double width, double height)
        {
            var nameElement = element.Name;
            var rowCount = element.Rows;
            var levelCount = element.Level.Count;
            var fatherSize = element.Father.Size;

            this.pageWidth = width;
            this.pageHeight = height;
            double levelUnitSize, nameUnitSize;
            if (!isLandscape)
            {
                // For example, a portrait page 600 wide with 6 rows gives 100 per unit.
                levelUnitSize = width / rowCount;
                nameUnitSize = (height - fatherSize) / levelCount;
            }
            else
            {
                nameUnitSize = width / levelCount;
                levelUnitSize = height / rowCount;
            }
            // Name, title and level sizes all take the same row-based unit. CellSize is not
            // assigned in this method.
            nameSize = titleSize = levelSize = levelUnitSize;
            return this;
        }

        public virtual IColumnSizingStrategy SetLandscape(bool isLandscape)
        {
            this.isLandscape = isLandscape;
            return this;
        }

        public virtual IColumnSizingStrategy SetRightToLeft(bool isRightToLeft)
        {
            this.isRightToLeft = isRightToLeft;
            return this;
        }
    }
}
