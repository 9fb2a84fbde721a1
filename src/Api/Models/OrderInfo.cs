namespace LorneTro.Api.Models
{
    /// <summary>
    /// 订单信息
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// Property names match the server's snake_case keys. The nullable ints accept a JSON null,
        /// and counts that arrive as text stay strings.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 族谱ID
        /// </summary>
        public int? zp_id { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 购买份数
        /// </summary>
        public int? buy_num { get; set; }
        /// <summary>
        /// 累积份数
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public string pay_type { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string commit { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string create_time { get; set; }
    }

    /// <summary>
    /// 微信请求充值返回的数据
    /// </summary>
    public class QrcodeResult
    {
        /// <summary>
        /// 二维码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// Kept as the raw string the server returns; nothing here decodes it.
        /// </summary>
        public string img { get; set; }
    }
}
