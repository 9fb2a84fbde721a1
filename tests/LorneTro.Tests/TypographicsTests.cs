using LorneTro.Utils;
using Xunit;

namespace LorneTro.Tests
{
    public class TypographicsTests
    {
        [Theory]
        [InlineData(25.4, 96)]
        [InlineData(10, 37.795)]   // the gap LevelBuilder.2 puts before a secondary number
        [InlineData(210, 793.701)] // A4 width
        [InlineData(0, 0)]
        public void MillimeterToPixelUsesNinetySixPerInch(double millimeters, double pixels)
        {
            Assert.Equal(pixels, UnitConverter.MillimeterToPixel(millimeters), 3);
        }

        [Theory]
        [InlineData(72, 96)]
        [InlineData(9, 12)]    // BaseElement.DefaultFontSize
        [InlineData(6.5, 8.667)]
        public void PointToPixelUsesNinetySixPerInch(double points, double pixels)
        {
            Assert.Equal(pixels, UnitConverter.PointToPixel(points), 3);
        }
    }
}
