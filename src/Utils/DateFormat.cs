/*
 * Solar, lunar or custom date display, explicitly numbered 0 to 2.
 */
namespace LorneTro.Utils {
    public enum DateFormat
    {
        Solar = 0,
        Lunar = 1,
        Custom = 2
    }
}
