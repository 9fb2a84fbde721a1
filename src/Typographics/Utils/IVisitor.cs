/*
 * Two node visitor contracts: one for plain nodes, one for nodes typed by a Page subtype.
 */
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Utils {
    public interface IVisitor
    {
        void Visit(Node node);
    }

    public interface IVisitor<TPage> where TPage : Page
    {
        void Visit(Node<TPage> node);
    }
}
