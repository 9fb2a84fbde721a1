/*
 * Describes one laid-out page by position, size, page number and contents, which it can render
 * straight onto a WPF drawing context or through a content renderer.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace LorneTro.Typographics.Models {
    /// <summary>
    /// Defines an page object.
    /// </summary>
    public interface IPage
    {
        double Left { get; }

        double Top { get; }

        double Width { get; }

        double Height { get; }

        IEnumerable<IContent> Contents { get; }

        int Number { get; }

        void Render(DrawingContext drawingContext);

        void Render(IContentRenderer renderer);
    }
}
