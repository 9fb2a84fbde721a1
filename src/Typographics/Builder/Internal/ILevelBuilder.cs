/*
 * Builds one level's renderable contents: chained setters supply context, level number, bounding
 * rectangle, level element and direction, and Build then returns the contents.
 */
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal {
    public interface ILevelBuilder
    {
        ILevelBuilder SetContext(DocumentBuilderContext context);

        ILevelBuilder SetLevel(int level);

        ILevelBuilder SetBounds(Rect bounds);

        ILevelBuilder SetElement(LevelElement element);

        ILevelBuilder SetDirectionVertical(bool isDirectionVertical);

        IEnumerable<IContent> Build();
    }
}
