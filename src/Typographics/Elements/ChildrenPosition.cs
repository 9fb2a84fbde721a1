/*
 * Chooses where children go: inline, a new line, or NewLineMaleOnly.
 */
namespace LorneTro.Typographics.Elements {
    public enum ChildrenPosition
    {
        Inline,
        NewLine,
        NewLineMaleOnly
    }
}
