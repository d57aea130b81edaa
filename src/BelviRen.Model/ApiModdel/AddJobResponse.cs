/*
 * Holds the job id that the API's "job_id" key returns as a string.
 */
using Newtonsoft.Json;

namespace BelviRen.Model.ApiModdel
{
    public class AddJobResponse
    {
        [JsonProperty("job_id")]
        public string JobId { get; set; }

    }
}
