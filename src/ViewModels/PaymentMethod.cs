/*
 * Payment channels: account balance, Alipay or WeChat.
 */
namespace LorneTro.ViewModels {
    public enum PaymentMethod
    {
        Balance,
        Alipay,
        WeChat
    }
}
