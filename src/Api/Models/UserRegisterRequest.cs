using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 用户注册请求
    /// </summary>
    public class UserRegisterRequest
    {
        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// 省份ID
        /// </summary>
        [JsonProperty("province_id")]
        public int ProvinceId { get; set; }

        /// <summary>
        /// 城市ID
        /// </summary>
        [JsonProperty("city_id")]

        public int CityId { get; set; }

        /// <summary>
        /// 地区ID
        /// </summary>
        [JsonProperty("area_id")]
        public int AreaId { get; set; }

        /// <summary>
        /// 街道ID
        /// </summary>
        [JsonProperty("street_id")]
        public int StreetId { get; set; }
    }
}
