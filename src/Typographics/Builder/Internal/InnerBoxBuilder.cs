/*
 * Builds the inner box. The background comes from the model's InnerBox, and after the thicknesses
 * are read the bounds are shrunk by its margin on every side. For example, 0,0,500,700 with margin
 * 10 becomes 10,10,480,680.
 */
using System.Windows;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class InnerBoxBuilder : BorderBuilder
    {
        protected override BorderElement GetElement()
        {
            return context.Model.InnerBox;
        }

        protected override void Init()
        {
            base.Init();
            SetMargins();
        }

        protected virtual void SetMargins()
        {
            var element = context.Model.InnerBox;
            var margin = element.Margin;
            bounds.Inflate(-margin, -margin);
        }
    }
}
