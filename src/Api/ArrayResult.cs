/*
 * JSON envelope shapes for array responses: a bare "data" array, plus subclasses that add status
 * fields or paging totals alongside it.
 */
using Newtonsoft.Json;

namespace LorneTro.Api
{
    /// <summary>
    /// Internal shape whose only member maps the JSON "data" array.
    /// </summary>
    class ArrayResult<TElement>
    {
        [JsonProperty("data")]
        public TElement[] Data { get; set; }
    }
    /// <summary>
    /// Binds lowercase "code", "msg" and "count" by property name, with no JsonProperty mapping.
    /// </summary>
    class PagedArrayStatusResult<TElement> : ArrayResult<TElement>
    {
        public int code { get; set; }

        public string msg { get; set; }

        public int count { get; set; }
    }

    /// <summary>
    /// 分页数组结果类
    /// </summary>
    /// <typeparam name="TElement">数组元素类型</typeparam>
    class PagedArrayResult<TElement> : ArrayResult<TElement>
    {
        /// <summary>
        /// 总数
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// 每页记录数
        /// </summary>
        [JsonProperty("per_page")]
        public int PerPage { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        [JsonProperty("current_page")]
        public int CurrentPage { get; set; }

        /// <summary>
        /// 最后一页
        /// </summary>
        [JsonProperty("last_page")]
        public int LastPage { get; set; }
    }
}
