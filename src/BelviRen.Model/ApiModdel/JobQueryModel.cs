using Newtonsoft.Json;
using System.Collections.Generic;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// 作业查询模型
    /// </summary>
    public class JobQueryModel
    {
        /// <summary>
        /// 查询方式
        /// </summary>
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// 查询字符串
        /// </summary>
        [JsonProperty("searchString")]
        public string SearchText { get; set; }

        /// <summary>
        /// 过滤器
        /// </summary>
        [JsonProperty("filterInfo")]
        public List<FilterInfo> FilterInfo { get; set; }
    }
    /// <summary>
    /// One filter clause of a job query; Name is object so it can carry a string, number or list as
    /// the server expects.
    /// </summary>
    public class FilterInfo
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        [JsonProperty("region")]
        public string Region { get; set; }
        /// <summary>
        /// 字段名称
        /// </summary>
        [JsonProperty("name")]
        public object Name { get; set; }
    }
}
