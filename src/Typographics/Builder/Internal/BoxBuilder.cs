/*
 * Builds a border with all four sides enabled. It sets the flags on the shared BorderElement
 * before the base Init reads the thicknesses.
 */
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// 盒子构造器。
    /// </summary>
    internal class BoxBuilder : BorderBuilder
    {
        protected override void Init()
        {
            element.Left.IsEnabled = true;
            element.Top.IsEnabled = true;
            element.Right.IsEnabled = true;
            element.Bottom.IsEnabled = true;
            base.Init();
        }
    }
}
