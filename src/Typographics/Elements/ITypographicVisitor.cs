/*
 * Visitor over the typographic element tree, with one Visit overload per element type. C# picks an
 * overload by the argument's compile-time type, so a call made through a variable typed as a base
 * element reaches the most general matching overload, not the specific one. Every implementing
 * class must supply all overloads, so adding an element type means adding a Visit method here and
 * in each visitor.
 */
namespace LorneTro.Typographics.Elements {
    public interface ITypographicVisitor
    {
        /// <summary>
        /// Takes the whole typographic model, unlike the other overloads, which each take one
        /// element kind; a TypographicElement argument lands here.
        /// </summary>
        void Visit(TypographicElement model);

        void Visit(BorderElement element);

        void Visit(InnerBoxElement element);

        void Visit(TitleElement element);

        void Visit(HeaderElement element);

        void Visit(HeaderColumnElement element);

        void Visit(HeaderContentElement element);

        void Visit(OutlineElement element);

        void Visit(DetailsElement element);

        void Visit(WatermarkElement element);

        void Visit(AnnotationElement element);

        void Visit(BodyElement element);

        void Visit(SpouseElement element);

        void Visit(SpouseshipElement element);

        void Visit(ChildrenElement element);

        void Visit(NameElement element);

        void Visit(LevelElement element);

        void Visit(LevelNameElement element);

        void Visit(LevelBoxElement element);

        void Visit(PageNumberElement element);

        void Visit(MarginElement element);

        void Visit(PendantElement element);

        void Visit(LineElement element);

        void Visit(ReferenceTableElement element);

        void Visit(ContentElement element);

        void Visit(FontElement element);

        void Visit(FatherElement element);

        void Visit(ReferenceTitleElement element);

        void Visit(ReferenceLevelElement element);

        void Visit(ReferenceNameElement element);

        void Visit(IndexElement element);

        void Visit(SecondaryLevelElement element);

        void Visit(ReferenceLevelNameElement element);

        void Visit(TabularCellElement element);

        void Visit(BranchElement element);

        void Visit(GlyphElement element);

        void Visit(HangElement element);

        void Visit(VillageElement element);
    }
}
