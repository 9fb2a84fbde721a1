/*
 * Supplies two kinds of level builder: a primary one and a secondary one.
 */
namespace LorneTro.Typographics.Builder.Internal {
    /// <summary>
    /// 提供层级创建器。
    /// </summary>
    public interface ILevelBuilderFactory
    {
        ILevelBuilder Create();

        ILevelBuilder CreateSecondary();
    }
}
