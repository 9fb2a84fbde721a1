/*
 * Names a node's father: callers chain setters for the father element and builder context, then
 * call GetName per node.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal {
    public interface IFatherNamingStrategy
    {
        IFatherNamingStrategy SetFatherElement(FatherElement fatherElement);

        IFatherNamingStrategy SetContext(DocumentBuilderContext context);

        string GetName(Node node);
    }
}
