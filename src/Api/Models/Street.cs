using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 街道
    /// </summary>
    public class Street
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
