/*
 * Visitor over the token kinds, with one Visit overload per token class. Any implementing class
 * must handle all eleven, and a new token type needs an overload here and in every visitor.
 */
namespace LorneTro.Utils {
    public interface ITokenVisitor
    {
        void Visit(PuMingToken token);

        void Visit(NameToken token);

        void Visit(BirthDateToken token);

        void Visit(DeathDateToken token);

        void Visit(BoysToken token);

        void Visit(GirlsToken token);

        void Visit(SpouseToken token);

        void Visit(DescriptionToken token);

        void Visit(HistoryToken token);

        void Visit(AnnotationToken token);

        void Visit(AppendixToken token);
    }
}
