/*
 * Second half of a double dispatch: each content type has its own Render overload, so a content's
 * Render(IContentRenderer) can pass itself and reach the matching method. A new content type needs
 * an overload here.
 */
namespace LorneTro.Typographics.Models {
    public interface IContentRenderer
    {
        void Render(LineContent content);

        void Render(RectContent content);

        void Render(RoundedRectContent content);

        void Render(TextContent content);

        void Render(StretchedTextContent content);

        void Render(AnchorableIndexContent content);

        void Render(IndexContent content);

        void Render(GlyphContent content);

        void Render(ReferenceNameContent content);

        void Render(MultilineTextContent content);

        void Render(PendantContent content);
    }
}
