using Newtonsoft.Json;
using System;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 链接
    /// </summary>
    public class LinkInfo
    {
        /// <summary>
        /// 链接编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 地点
        /// </summary>
        public string Place { get; set; }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 统一资源定位符
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 是否显示
        /// </summary>
        public int Show { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("create_time")]
        public DateTime Created { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        [JsonProperty("update_time")]
        public DateTime Modified { get; set; }
    }
}
