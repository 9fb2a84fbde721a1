/*
 * Acts on one node through Execute after chained setters configure the line element, context,
 * landscape and right-to-left orientation, and father size, each setter returning the strategy.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal {
    public interface INodeConnectionStrategy
    {
        INodeConnectionStrategy SetLineElement(LineElement lineElement);

        INodeConnectionStrategy SetContext(DocumentBuilderContext context);

        INodeConnectionStrategy SetLandscape(bool isLandscape);

        INodeConnectionStrategy SetRightToLeft(bool isRightToLeft);

        INodeConnectionStrategy SetFatherSize(double fatherSize);

        void Execute(Node node);
    }
}
