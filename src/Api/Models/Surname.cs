using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 姓氏
    /// </summary>
    public class Surname
    {
        /// <summary>
        /// 字号Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        [JsonProperty("name_number")]
        public string NameNumber { get; set; }
    }
}
