using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 资源信息
    /// </summary>
    public class SourceInfo
    {
        /// <summary>
        /// 资源编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 简码
        /// </summary>
        [JsonProperty("zy_code")]
        public string Code { get; set; }

        /// <summary>
        /// 资源名称
        /// </summary>
        [JsonProperty("zy_name")]
        public string Name { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        [JsonProperty("zy_address")]
        public string Address { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty("list_order")]
        public string Ordinal { get; set; }
    }
}
