/*
 * Elements holding a name report through HasPendant whether a pendant exists.
 */
namespace LorneTro.Typographics.Elements {
    public interface IHasNameElement
    {
        bool HasPendant { get; }
    }
}
