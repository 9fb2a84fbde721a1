using System.Windows;

namespace LorneTro.Typographics.Builder
{
    public interface IReferenceTableCellProvider
    {
        /// <summary>
        /// Both setters return the provider, so width and bounds chain before Get.
        /// </summary>
        IReferenceTableCellProvider SetCellWidth(double cellWidth);
        IReferenceTableCellProvider SetBounds(Rect bounds);
        /// <summary>
        /// 取出一个矩形
        /// </summary>
        /// <returns>The rectangle.</returns>
        /// <param name="size">Size.</param>
        /// <param name="nextSize">Next size.</param>
        Rect Get(double size, double? nextSize = null);
    }
}
