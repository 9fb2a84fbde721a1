/*
 * Edge of a region to which content is attached.
 */
namespace LorneTro.Typographics
{
    public enum ContentAnchor
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
