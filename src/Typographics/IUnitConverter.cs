/*
 * Converts millimeter and point measurements into the caller's drawing unit.
 */
namespace LorneTro.Typographics
{
    public interface IUnitConverter
    {
        double ConvertFromMillimeter(double value);
        double ConvertFromPoint(double value);
    }
}
