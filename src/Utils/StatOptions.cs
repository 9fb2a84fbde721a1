/*
 * Each constant is a distinct power of two, so options combine with bitwise OR; for example,
 * HongDing | HasAvatar gives 17.
 */
namespace LorneTro.Utils {
    /// <summary>
    /// Member statistical object options.
    /// </summary>
    public static class StatOptions
    {
        public const int HongDing = 1;

        public const int HasHistory = 2;

        public const int WangDing = 4;

        public const int HasPedant = 8;

        public const int HasAvatar = 16;
    }
}
