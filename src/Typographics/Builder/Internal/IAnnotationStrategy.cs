/*
 * Annotates a typographic node; orientation and direction are set through chainable setters before
 * Execute is called for each node.
 */
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// 标注策略
    /// </summary>
    public interface IAnnotationStrategy
    {
        IAnnotationStrategy SetLandscape(bool isLandscape);
        IAnnotationStrategy SetRightToLeft(bool isRightToLeft);
        void Execute(Node node);
    }
}
