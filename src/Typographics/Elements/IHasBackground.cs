using System.Windows.Media;

namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Provides peoperties for backgrounds.
    /// </summary>
    public interface IHasBackground
    {
        /// <summary>
        /// Gets or sets a value indicating whether this ine element's background effect is enabled.
        /// </summary>
        bool HasBackground { get; set; }

        /// <summary>
        /// Gets or sets background color.
        /// </summary>
        Color? Background { get; set; }
    }
}
