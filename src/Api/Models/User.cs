using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        /// <summary>
        /// 用户编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 姓氏
        /// </summary>
        public string xin_name { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string sex { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string nick_name { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string avater { get; set; }

        /// <summary>
        /// 身份证图片
        /// </summary>
        public string idcard_img { get; set; }

        /// <summary>
        /// 单位证明图片
        /// </summary>
        public string company_img { get; set; }

        /// <summary>
        /// 姓代码
        /// </summary>
        public string xin_code { get; set; }

        /// <summary>
        /// 姓氏字号编码
        /// </summary>
        public string xin_id { get; set; }

        /// <summary>
        /// 堂号ID
        /// </summary>
        public string tang_id { get; set; }

        /// <summary>
        /// 省份ID
        /// </summary>
        public string province_id { get; set; }

        /// <summary>
        /// 城市ID
        /// </summary>
        public string city_id { get; set; }

        /// <summary>
        /// 地区ID
        /// </summary>
        public string area_id { get; set; }

        /// <summary>
        /// 街道ID
        /// </summary>
        public string street_id { get; set; }

        /// <summary>
        /// 祖籍
        /// </summary>
        public string zp_address { get; set; }

        /// <summary>
        /// 族谱唯一码
        /// </summary>
        public string zp_code { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string intro { get; set; }

        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string email { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        public string id_card { get; set; }

        /// <summary>
        /// QQ
        /// </summary>
        public string qq { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string tel { get; set; }

        /// <summary>
        /// 登录次数
        /// </summary>
        public int? login_num { get; set; }

        /// <summary>
        /// 固定电话
        /// </summary>
        public string tel2 { get; set; }

        /// <summary>
        /// 工作单位
        /// </summary>
        public string company { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// 账户余额本金
        /// </summary>
        public string money { get; set; }

        /// <summary>
        /// Raw server string, not parsed.
        /// </summary>
        public string create_date { get; set; }
        /// <summary>
        /// 族谱数量
        /// </summary>
        public int? zp_num { get; set; }
        /// <summary>
        /// 资源编号
        /// </summary>
        public int? file_dir { get; set; }
        /// <summary>
        /// 会员到期时间
        /// </summary>
        public string ymzp_date { get; set; }

        /// <summary>
        /// Display form of ymzp_date. It is empty when the field is unset or holds the all-zero
        /// "0000-00-00", which is no real date; any other value passes through unchanged. Having no
        /// setter, it is never read from JSON.
        /// </summary>
        public string VipDate
        {
            get
            {
                // Null and empty both count as unset.
                if (!string.IsNullOrEmpty(ymzp_date) && ymzp_date != "0000-00-00")
                    return ymzp_date;
                // Never null, so a binding can show it directly.
                return string.Empty;
            }
        }
    }
}
