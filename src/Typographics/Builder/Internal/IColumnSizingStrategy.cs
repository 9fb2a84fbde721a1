/*
 * Declares a column sizing contract: chained setters, each returning the strategy, set
 * orientation, direction and page size; the strategy then exposes per-column sizes and page-based
 * positioning.
 */
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal {
    public interface IColumnSizingStrategy
    {
        IColumnSizingStrategy SetLandscape(bool isLandscape);

        IColumnSizingStrategy SetRightToLeft(bool isRightToLeft);

        IColumnSizingStrategy SetPageSize(double width, double height);

        double NameSize { get; }

        double LevelSize { get; }

        double TitleSize { get; }

        double CellSize { get; }

        double GetNext(Page page, double size);

        void Forword(Page page, double size);
    }
}
