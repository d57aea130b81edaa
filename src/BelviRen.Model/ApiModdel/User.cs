/*
 * Maps a user as the API returns it, along with the teams the user belongs to. A User is created
 * through its one constructor with a user id and team code, login state is judged from UnionID,
 * and the chosen team is kept in CurrentTeam outside the JSON. UserTeam lists teams under the
 * "teams" key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// Api返回的用户数据模型
    /// </summary>
    public class User
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// 微信唯一Id
        /// </summary>
        [JsonProperty("openid")]
        public string OpenID { get; set; }

        [JsonProperty("unionid")]
        public string UnionID { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        [JsonProperty("nickName")]
        public string NickName { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [JsonProperty("headimgurl")]
        public string HeadImgUrl { get; set; }

        /// <summary>
        /// 真实姓名
        /// </summary>
        [JsonProperty("RealName")]
        public string RealName { get; set; }


        /// <summary>
        /// 套料次数
        /// </summary>
        [JsonProperty("CADProcessCount")]
        public int CadProcessCount { get; set; }


        [JsonProperty("LastFilterTime")]
        public int LastFilterTime { get; set; }


        [JsonProperty("LastFilterStatus")]
        public int LastFilterStatus { get; set; }


        /// <summary>
        /// Excluded from JSON, so it holds only what the constructor or other code assigns.
        /// </summary>
        [JsonIgnore]
        public string UID { get; set; }


        /// <summary>
        /// 团队标识
        /// </summary>
        [JsonProperty("TeamCode")]
        public string TeamCode { get; set; }

        /// <summary>
        /// Lowercase "id" is a separate key from "ID" above and fills this property.
        /// </summary>
        [JsonProperty("id")]
        public int SaaSID { get; set; }


        [JsonProperty("drawing_location")]
        public string DrawingLocation { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="UID">用户标识</param>
        /// <param name="TeamCode">团队标识</param>
        public User(string UID, string TeamCode)
        {
            // Json.NET builds a User through this constructor, as it is the only one, matching its
            // parameters to JSON keys by name.
            this.UID = UID;
            this.TeamCode = TeamCode;
        }


        /// <summary>
        /// 当前用户是否已登录
        /// </summary>
        [JsonIgnore]
        public bool IsLogining => !string.IsNullOrEmpty(this.UnionID);

        /// <summary>
        /// Excluded from JSON; holds the locally chosen team and stays null until assigned.
        /// </summary>
        [JsonIgnore]
        public Team CurrentTeam { get; set; }
    }

    public class UserTeam
    {
        [JsonProperty("teams")]
        public List<Team> Teams;
    }

}
