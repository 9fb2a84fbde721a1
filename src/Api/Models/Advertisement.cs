using Newtonsoft.Json;
using System.Security.Policy;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 广告图片
    /// </summary>
    public class Advertisement
    {
        /// <summary>
        /// 广告编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty("list_order")]
        public int Ordinal { get; set; }

        /// <summary>
        /// 唯一ID
        /// </summary>
        [JsonProperty("uid")]
        public string UUID { get; set; }

        /// <summary>
        /// 分类编号
        /// </summary>
        [JsonProperty("cate_id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty("type_id")]
        public string TypeId { get; set; }

        /// <summary>
        /// 广告标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 广告图片URL，也可以是多图片广告对象数组（图片及链接地址）
        /// </summary>
        [JsonProperty("ads_img")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// 尺寸大小 200|200*300|2张(图片数量)
        /// 图片宽|宽*高|张数
        /// 高度等于0标示只有一张图片，大于0则为高，其后为图片数
        /// </summary>
        [JsonProperty("ads_size")]
        public string Size { get; set; }

        /// <summary>
        /// 点击跳转URL
        /// </summary>
        [JsonProperty("ads_link")]
        public string Url { get; set; }

        /// <summary>
        /// 显示2.0.0: 前端:all兼容全部
        /// </summary>
        public string Show { get; set; }

        /// <summary>
        /// 加密 0未加密，授权登录后显示，非授权登录提示需授权登录
        /// </summary>
        public string Lock { get; set; }

        /// <summary>
        /// 简介，纯文本
        /// </summary>
        [JsonProperty("intro")]
        public string Description { get; set; }
    }
}
