/*
 * Selects when a level prefix applies: None, Always or BeforeTen.
 */
namespace LorneTro.Typographics.Elements {
    public enum LevelPrefixCondition
    {
        None = 0,
        Always = 1,
        BeforeTen = 2
    }
}
