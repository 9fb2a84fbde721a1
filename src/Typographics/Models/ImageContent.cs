using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents an image content object.
    /// </summary>
    public class ImageContent : Content
    {
        /// <summary>
        /// Initializes an instance of the ImageContent class.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public ImageContent(byte[] buffer, double x, double y, double width, double height)
        {
            // The buffer is kept by reference, so later changes to the caller's array show up at
            // the next render.
            this.buffer = buffer;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Offsets the image location.
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        public override void Offset(double xOffset, double yOffset)
        {
            this.x += xOffset;
            this.y += yOffset;
        }

        /// <summary>
        /// Rendering through a content renderer is not supported for images.
        /// </summary>
        /// <param name="renderer"></param>
        public override void Render(IContentRenderer renderer)
        {
            // Images must be drawn through Render(DrawingContext); callers that dispatch through a
            // content renderer get NotSupportedException.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Renders the image.
        /// </summary>
        /// <param name="graphics"></param>
        public override void Render(DrawingContext graphics)
        {
            // A null buffer draws nothing rather than failing.
            if (this.buffer == null)
            {
                return;
            }

            var ms = new MemoryStream(this.buffer);
            ms.Position = 0;
            var image = new BitmapImage();
            // OnLoad decodes the whole image during EndInit, so the bitmap no longer needs the
            // stream and can be frozen. CacheOption must be set before EndInit to take effect.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();
            image.Freeze();

            // The image is stretched to the given width and height regardless of its own aspect
            // ratio.
            graphics.DrawImage(image, new Rect(this.x, this.y, this.width, this.height));
        }

        private double x;
        private double y;
        private double width;
        private double height;
        private byte[] buffer;
        private ImageSource imageSource;
    }
}
