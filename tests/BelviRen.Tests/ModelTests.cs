/*
 * Checks how Newtonsoft.Json maps the API models. A SocketMessage payload must be accepted either
 * as Base64 of JSON text or as plain JSON text. The object_type strings map onto ObjectType
 * values, with unknown ones becoming None. User must keep the "ID" and "id" keys in separate
 * properties.
 */
using BelviRen.Model.ApiModdel;
using Newtonsoft.Json;
using System;
using System.Text;
using Xunit;

namespace BelviRen.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Puts the payload inside an anonymous object, so it arrives as a JSON string field just
        /// as a socket message would carry it.
        /// </summary>
        private static SocketMessage Message(string payload) =>
            JsonConvert.DeserializeObject<SocketMessage>(JsonConvert.SerializeObject(new { messageId = "m1", payload }));

        [Fact]
        public void SocketMessage_ReadsBase64AndPlainPayloads()
        {
            // "job" maps to Job, operation 2 to Update, and object_id to ChangedNodes.
            var json = "{\"object_type\":\"job\",\"operation\":2,\"object_id\":[4,5]}";
            var fromBase64 = Message(Convert.ToBase64String(Encoding.UTF8.GetBytes(json))).PayLoad;
            Assert.Equal(ObjectType.Job, fromBase64.Type);
            Assert.Equal(OperationType.Update, fromBase64.Operation);
            Assert.Equal([4, 5], fromBase64.ChangedNodes);

            var plain = Message("{\"object_type\":\"job-drawing\",\"operation\":1}").PayLoad;
            Assert.Equal(ObjectType.Drawing, plain.Type);
            Assert.Equal(OperationType.Delete, plain.Operation);
            // When object_id is absent, ChangedNodes is empty rather than null.
            Assert.Empty(plain.ChangedNodes);

            Assert.Equal(ObjectType.None, Message("{\"object_type\":\"team\"}").PayLoad.Type);
        }

        [Fact]
        public void User_KeepsUpperAndLowerCaseIdsApart()
        {
            // Both keys differ only in case, yet are expected to land in ID and SaaSID. The empty
            // unionid makes IsLogining false.
            var user = JsonConvert.DeserializeObject<User>("{\"ID\":1,\"id\":2,\"TeamCode\":\"T9\",\"unionid\":\"\"}");
            Assert.Equal(1, user.ID);
            Assert.Equal(2, user.SaaSID);
            Assert.Equal("T9", user.TeamCode);
            Assert.False(user.IsLogining);
        }
    }
}
