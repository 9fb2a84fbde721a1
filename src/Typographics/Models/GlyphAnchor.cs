/*
 * Names the side a glyph anchors to: left, top, right or bottom.
 */
namespace LorneTro.Typographics.Models {
    public enum GlyphAnchor
    {
        Left,

        Top,

        Right,

        Bottom
    }
}
