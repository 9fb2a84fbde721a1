namespace LorneTro.Utils
{
    /// <summary>
    /// Converts print lengths to device-independent pixels (1/96 inch), the unit the typographic
    /// builders and the fixed document work in.
    /// </summary>
    public static class UnitConverter
    {
        private const double PixelsPerInch = 96.0;

        private const double MillimetersPerInch = 25.4;

        private const double PointsPerInch = 72.0;

        /// <summary>
        /// 从毫米到像素。For example, 25.4 mm gives 96 pixels.
        /// </summary>
        public static double MillimeterToPixel(double value)
        {
            return value * PixelsPerInch / MillimetersPerInch;
        }

        /// <summary>
        /// 从点到像素。For example, 9 pt gives 12 pixels.
        /// </summary>
        public static double PointToPixel(double value)
        {
            return value * PixelsPerInch / PointsPerInch;
        }
    }
}
