/*
 * Reads a pushed socket message whose payload arrives as a string, usually Base64, and turns it
 * into a notice naming the kind of object changed, the operation and the affected ids.
 * SocketMessage keeps the raw payload private and decodes and parses it on each read of PayLoad.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// Socket推送消息的对象
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SocketMessage
    {
        /// <summary>
        /// 消息Id
        /// </summary>
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// 消息载体
        /// </summary>
        [JsonProperty("payload")]
        private string _payload { get; set; }

        [JsonProperty("publishTime")]
        public DateTime PublishTime { get; set; }

        [JsonProperty("eventTime")]
        public DateTime EventTime { get; set; }


        /// <summary>
        /// Decodes and parses again on every access; nothing is cached.
        /// </summary>
        public NoticeModel PayLoad => JsonConvert.DeserializeObject<NoticeModel>(Base64Decode(Encoding.UTF8, _payload));


        private string Base64Decode(Encoding encodeType, string result)
        {
            string decode = string.Empty;
            try
            {
                byte[] bytes = Convert.FromBase64String(result);
                decode = encodeType.GetString(bytes);
            }
            catch
            {
                // Input that is not valid Base64, or is null, falls through unchanged, so a
                // payload already in plain JSON is parsed as is.
                decode = result;
            }
            return decode;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class NoticeModel
    {
        [JsonProperty("object_type")]
        private string type { get; set; }

        /// <summary>
        /// Case-sensitive: "job" gives Job, "job-drawing" gives Drawing, and any other value, null
        /// included, gives None.
        /// </summary>
        public ObjectType Type => type == "job" ? ObjectType.Job : type == "job-drawing" ? ObjectType.Drawing : ObjectType.None;

        [JsonProperty("operation")]
        public OperationType Operation { get; set; }

        [JsonProperty("operate_time")]
        public double OperateTime { get; set; }

        /// <summary>
        /// Starts as an empty list, so a notice without an object_id key has no ids rather than
        /// null.
        /// </summary>
        [JsonProperty("object_id")]
        public List<int> ChangedNodes { get; set; } = new List<int>();
    }

    public enum OperationType
    {
        Create = 0,
        Delete = 1,
        Update = 2,
    }

    public enum ObjectType
    {
        None = 0,
        Job = 1, //作业
        Drawing = 2
    }
}
