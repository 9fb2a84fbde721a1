using LorneTro.Typographics.Elements;
using System.Windows.Media;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Gets the content.
    /// </summary>
    public abstract class Content : IContent
    {
        /// <summary>
        /// Renders the content using the specified renderer.
        /// </summary>
        /// <param name="renderer"></param>
        public abstract void Render(IContentRenderer renderer);

        /// <summary>
        /// Offsets the content.
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        public abstract void Offset(double xOffset, double yOffset);

        /// <summary>
        /// Renders the content.
        /// </summary>
        /// <param name="graphics"></param>
        public abstract void Render(DrawingContext graphics);
    }
}
