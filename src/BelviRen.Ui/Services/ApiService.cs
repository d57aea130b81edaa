/*
 * Wraps the cloud HTTP calls. Each call builds its URL from SystemConfig.ApiUrl and sends it on
 * one shared HttpClient. ReadAsync then unwraps the JSON envelope, turning an unsuccessful
 * envelope into an exception carrying the server's message.
 */
using BelviRen.Config;
using BelviRen.Model.ApiModdel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BelviRen.Ui.Services
{
    /// <summary>
    /// 云端接口，地址取自 SystemConfig.ApiUrl
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// Reused for every request; the service is registered as a singleton, so there is one
        /// client per container.
        /// </summary>
        private readonly HttpClient client = new();

        /// <summary>
        /// 获取作业列表
        /// </summary>
        public async Task<List<JobModel>> GetJobListAsync()
        {
            var response = await client.GetAsync(Url("job/list"));
            return await ReadAsync<List<JobModel>>(response);
        }

        /// <summary>
        /// 上传图纸：data 为上传模型的 JSON，file 为图纸文件，thumbnail 为存在时的预览图
        /// </summary>
        public async Task UploadDrawingAsync(DrawingUploadModel model)
        {
            using var content = new MultipartFormDataContent();
            content.Add(new StringContent(JsonConvert.SerializeObject(model)), "data");
            // The drawing file must exist, since File.ReadAllBytes throws otherwise, before
            // anything is sent.
            content.Add(FileContent(model.DrawFilePath), "file", Path.GetFileName(model.DrawFilePath));
            // The thumbnail part is optional; File.Exists also gives false for a null or empty
            // path.
            if (File.Exists(model.PictureFilePath))
            {
                content.Add(FileContent(model.PictureFilePath), "thumbnail", Path.GetFileName(model.PictureFilePath));
            }
            var response = await client.PostAsync(Url("drawing/upload"), content);
            await ReadAsync<object>(response);
        }

        private static ByteArrayContent FileContent(string path)
        {
            var file = new ByteArrayContent(File.ReadAllBytes(path));
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return file;
        }

        /// <summary>
        /// Example: ApiUrl "base/" or "base" with "job/list" both give "base/job/list"; an unset
        /// ApiUrl makes TrimEnd throw NullReferenceException.
        /// </summary>
        private static string Url(string path) => SystemConfig.ApiUrl.TrimEnd('/') + "/" + path;

        /// <summary>
        /// 读取回复，不成功时以其消息抛出异常
        /// </summary>
        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            // The HTTP status code is not read; success is decided only by the envelope's Success
            // flag.
            var message = JsonConvert.DeserializeObject<ApiMessage<T>>(await response.Content.ReadAsStringAsync());
            if (!message.Success)
            {
                throw new Exception(message.Message);
            }
            return message.Data;
        }
    }
}
