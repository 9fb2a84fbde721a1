/*
 * Tests one member and returns a yes-or-no verdict from Execute.
 */
using LorneTro.Models;

namespace LorneTro.Typographics.Utils {
    public interface IMemberFilter
    {
        bool Execute(Member member);
    }
}
