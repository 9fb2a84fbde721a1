using System.Windows.Media;

namespace LorneTro.Typographics.Models {
    /// <summary>
    /// Defines methods for rendering content and graphics.
    /// </summary>
    public interface IContent
    {
        /// <summary>
        /// Renders contents.
        /// </summary>
        /// <param name="drawingContext">A drawing content to draw graphics.</param>
        void Render(DrawingContext drawingContext);

        /// <summary>
        /// Ofsets contens;
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        void Offset(double xOffset, double yOffset);

        /// <summary>
        /// A visitor-style overload: each content can hand itself to the matching IContentRenderer
        /// overload instead of drawing on a DrawingContext.
        /// </summary>
        void Render(IContentRenderer renderer);
    }
}
