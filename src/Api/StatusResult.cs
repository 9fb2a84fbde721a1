using System.ComponentModel.Design;
using Newtonsoft.Json;

namespace LorneTro.Api
{
    /// <summary>
    /// 带数据的结果类
    /// </summary>
    /// <typeparam name="TData">数据类型</typeparam>
    class DataResult<TData> : StatusResult
    {
        /// <summary>
        /// 数据
        /// </summary>
        public TData Data { get; set; }
    }

    /// <summary>
    /// 状态结果
    /// </summary>
    class StatusResult
    {
        /// <summary>
        /// 状态码
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty("msg")]
        public string Message { get; set; }

    }
}
