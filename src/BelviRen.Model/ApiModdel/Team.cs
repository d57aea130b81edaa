using Newtonsoft.Json;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// Api返回的团队信息数据模型
    /// </summary>
    public class Team
    {
        /// <summary>
        /// 团队Id
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }

        /// <summary>
        /// 团队名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 团队Code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }


        /// <summary>
        /// 是否管理员  0-不是 其它是
        /// </summary>
        [JsonProperty("isAdmin")]
        public int IsAdmin { get; set; }


        /// <summary>
        /// 是否为最近登录
        /// </summary>
        [JsonProperty("isLastEnroll")]
        public int IsLastEnroll { get; set; }
    }
}
