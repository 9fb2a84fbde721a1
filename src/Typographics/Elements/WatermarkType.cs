namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines watermark types.
    /// </summary>
    public enum WatermarkType
    {
        /// <summary>
        /// The zero and default value, ahead of the three real watermark kinds.
        /// </summary>
        None,

        /// <summary>
        /// Watermark is a text.
        /// </summary>
        Text,

        /// <summary>
        /// Watermark is an image.
        /// </summary>
        Image,

        /// <summary>
        /// Watermark is the name of system.
        /// </summary>
        System
    }
}
