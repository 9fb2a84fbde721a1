/*
 * Turns one member into a list of text rows, after chained setters supply the member and builder
 * context.
 */
using System.Collections.Generic;
using LorneTro.Models;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal {
    public interface ITextRowBuilder
    {
        ITextRowBuilder SetMember(Member member);

        ITextRowBuilder SetContext(DocumentBuilderContext context);

        IList<TextRow> Build();
    }
}
