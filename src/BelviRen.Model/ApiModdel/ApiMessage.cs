/*
 * Wraps an API reply in a status code, message and typed data payload, where a status of zero
 * counts as success and any other value as failure; the non-generic form leaves the payload typed
 * as object.
 */
using Newtonsoft.Json;

namespace BelviRen.Model.ApiModdel
{
    public class ApiMessage<T>
    {
        /// <summary>
        /// 消息
        /// </summary>

        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// 数据对象
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }

        /// <summary>
        /// 请求是否成功
        /// </summary>
        public bool Success => Status == 0;
    }
    public class ApiMessage : ApiMessage<object>
    {

    }

}
