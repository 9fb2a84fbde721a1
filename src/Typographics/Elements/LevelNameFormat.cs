/*
 * Explicit numbers keep each value stable if members are reordered.
 */
namespace LorneTro.Typographics.Elements {
    public enum LevelNameFormat
    {
        Default = 0,

        Union = 1,

        Name = 2
    }
}
