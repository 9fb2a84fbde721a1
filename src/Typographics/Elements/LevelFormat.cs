namespace LorneTro.Typographics.Elements {
    public enum LevelFormat
    {
        /// <summary>
        /// Long Han for levels (2 byte)
        /// </summary>
        LongHan,

        /// <summary>
        /// Short Han for levels (1 byte)
        /// </summary>
        ShortHan,

        /// <summary>
        /// Added after the two Han formats, so its value is 2.
        /// </summary>
        Digit
    }
}
