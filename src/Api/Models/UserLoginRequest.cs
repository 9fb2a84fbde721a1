namespace LorneTro.Api.Models
{
    /// <summary>
    /// 用户登录请求
    /// </summary>
    public class UserLoginRequest
    {
        /// <summary>
        /// 姓名
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Newtonsoft.Json.JsonProperty("password")]
        public string Password { get; set; }
    }
}
