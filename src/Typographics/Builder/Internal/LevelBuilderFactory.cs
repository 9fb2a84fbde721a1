/*
 * Create returns a new LevelBuilder and CreateSecondary a new SecondaryLevelBuilder on each call,
 * so callers never share a builder.
 */
namespace LorneTro.Typographics.Builder.Internal
{
    internal class LevelBuilderFactory : ILevelBuilderFactory
    {
        public virtual ILevelBuilder Create()
        {
            return new LevelBuilder();
        }

        public virtual ILevelBuilder CreateSecondary()
        {
            return new SecondaryLevelBuilder();
        }
    }
}
