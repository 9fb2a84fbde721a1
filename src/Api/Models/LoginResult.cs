using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Maps the server's user_id key; Name binds by its own name.
        /// </summary>
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        /// <summary>
        /// 用户的名称
        /// </summary>
        public string Name { get; set; }
    }
}
