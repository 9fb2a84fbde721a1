/*
 * Has no access modifier, so it is visible only inside its assembly.
 */
using System.Windows.Media;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Renderers {
    interface IWatermarkRenderer
    {
        void Render(DrawingContext dc, IPage page);
    }
}
