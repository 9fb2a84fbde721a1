/*
 * Two payment source values: HighQuality and Copy.
 */
namespace LorneTro.ViewModels {
    public enum PaymentSource
    {
        HighQuality,
        Copy
    }
}
