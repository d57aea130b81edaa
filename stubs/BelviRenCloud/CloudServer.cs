// 云端接口的替身：job/list 读启动时给出的作业 JSON 文件，drawing/upload 把文件存到存储目录并在内存中记下图纸。
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace BelviRenCloud
{
    /// <summary>
    /// 内存中的图纸记录
    /// </summary>
    public class DrawingStore
    {
        private readonly List<JsonObject> drawings = [];

        public void Add(JsonObject drawing)
        {
            lock (drawings)
            {
                drawings.Add(drawing);
            }
        }

        public List<JsonObject> ToList()
        {
            lock (drawings)
            {
                return drawings.ToList();
            }
        }
    }

    /// <summary>
    /// 参数：--jobs 作业 JSON 文件，--storage 上传文件的存储目录，--urls 监听地址
    /// </summary>
    public static class CloudServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton<DrawingStore>();
            var app = builder.Build();
            var jobsFile = app.Configuration["jobs"];
            var storage = app.Configuration["storage"];

            app.MapGet("/job/list", () =>
            {
                var jobs = ReadJobs(jobsFile);
                return jobs == null ? Reply(1, "作业列表不可用", null) : Reply(0, "", jobs);
            });

            app.MapPost("/drawing/upload", async (HttpRequest request, DrawingStore store) =>
            {
                var form = await request.ReadFormAsync();
                var data = JsonNode.Parse(form["data"].ToString());
                var jobId = (int)data["job_id"];
                var job = ReadJobs(jobsFile)?.FirstOrDefault(e => (int)e["id"] == jobId);
                if (job == null || (int)job["type"] != 1)
                {
                    return Reply(1, $"{jobId}不是作业", null);
                }

                var guid = (string)data["guid"];
                var folder = Path.Combine(storage, guid);
                Directory.CreateDirectory(folder);
                foreach (var file in form.Files)
                {
                    using var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
                    await file.CopyToAsync(stream);
                }
                var name = form.Files["file"].FileName;
                var drawing = new JsonObject
                {
                    ["guid"] = guid,
                    ["job_id"] = jobId,
                    ["drawing_name"] = Path.GetFileNameWithoutExtension(name),
                    ["extension"] = Path.GetExtension(name),
                    ["hash"] = (string)data["hash"],
                    ["handle_status"] = 0
                };
                store.Add(drawing);
                return Reply(0, "", drawing);
            });
            return app;
        }

        private static JsonArray ReadJobs(string jobsFile) => File.Exists(jobsFile) ? JsonNode.Parse(File.ReadAllText(jobsFile)).AsArray() : null;

        private static IResult Reply(int status, string msg, JsonNode data) => Results.Json(new JsonObject { ["status"] = status, ["msg"] = msg, ["data"] = data?.DeepClone() });
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await CloudServer.Build(args).RunAsync();
        }
    }
}
