using Newtonsoft.Json;
using System;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// Api返回的作业信息数据模型
    /// </summary>
    public class JobModel
    {
        /// <summary>
        /// 作业编号
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }

        /// <summary>
        /// 作业名称
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 父作业编号
        /// </summary>
        [JsonProperty("parent_id")]
        public int ParentID { get; set; }

        /// <summary>
        /// 作业类型
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }


        /// <summary>
        /// 作业状态
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        /// <summary>
        /// Sort position reported by the API for the job.
        /// </summary>
        [JsonProperty("position")]
        public int Position { get; set; }
    }
}
