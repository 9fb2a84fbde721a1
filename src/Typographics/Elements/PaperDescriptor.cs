/*
 * Names a paper size with its width and height; the shared instances carry the ISO 216 A-series
 * sizes in millimetres, in portrait, so Height exceeds Width.
 */
namespace LorneTro.Typographics.Elements
{
    public class PaperDescriptor
    {
        public static readonly PaperDescriptor A3 = new PaperDescriptor("A3", 297, 420);

        public static readonly PaperDescriptor A4 = new PaperDescriptor("A4", 210, 297);

        public static readonly PaperDescriptor A2 = new PaperDescriptor("A2", 420, 594);

        public PaperDescriptor(string name, double width, double height)
        {
            this.Name = name;
            this.Width = width;
            this.Height = height;
        }

        public virtual string Name { get; protected set; }

        public virtual double Width { get; protected set; }

        public virtual double Height { get; protected set; }
    }
}
