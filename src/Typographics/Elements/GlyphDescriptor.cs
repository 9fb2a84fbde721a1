namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// A pair of ornamental glyphs that bracket a header column: Upper opens it (top in vertical
    /// text, left in horizontal text) and Lower closes it.
    /// </summary>
    public class GlyphDescriptor
    {
        public GlyphDescriptor(char upper, char lower)
        {
            this.Upper = upper;
            this.Lower = lower;
        }

        public virtual char Upper { get; protected set; }

        public virtual char Lower { get; protected set; }
    }
}
