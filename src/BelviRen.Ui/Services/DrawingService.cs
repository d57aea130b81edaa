/*
 * Produces drawing files in the local cache and pushes them to the cloud. Both upload paths build
 * a DrawingUploadModel in a fresh guid folder and hand its paths to CadOperation, which writes the
 * drawing and, through a callback, its preview. UploadAsync then hashes the file, posts it through
 * ApiService and only afterwards records it in the local database. CreateNew instead saves an
 * empty database, records it without uploading and opens it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using BelviRen.CadService;
using BelviRen.Config;
using BelviRen.DBService;
using BelviRen.Model.ApiModdel;
using BelviRen.Model.DbModel;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelviRen.Ui.Services
{
    /// <summary>
    /// 图纸的新建与上传
    /// </summary>
    public class DrawingService
    {
        private readonly CadOperation cadOperation;
        private readonly DbDrawingService dbDrawingService;
        private readonly ApiService apiService;

        public DrawingService(CadOperation cadOperation, DbDrawingService dbDrawingService, ApiService apiService)
        {
            this.cadOperation = cadOperation;
            this.dbDrawingService = dbDrawingService;
            this.apiService = apiService;
        }

        /// <summary>
        /// 上传选中的图形到作业
        /// </summary>
        public async Task CreateSelectionAsync(string jobId)
        {
            var model = NewUploadModel(jobId);
            // The preview path is the drawing path with .png, e.g. <cache>\<guid>\Plan.dwg gives
            // <cache>\<guid>\Plan.png.
            cadOperation.CreateBlockBySelection(model.DrawFilePath, id => cadOperation.CreatePicture(id, model.PictureFilePath));
            await UploadAsync(model);
        }

        /// <summary>
        /// 上传整个当前图纸：图纸已标记作业时上传到该作业，否则上传到 jobId 并把 jobId 标记到图纸
        /// </summary>
        public async Task UploadCurrentDrawingAsync(string oldJobId, string jobId)
        {
            // Example: oldJobId "" and jobId "7" upload to job 7 and then tag the document with 7;
            // oldJobId "3" uploads to job 3 and leaves the tag alone.
            var model = NewUploadModel(string.IsNullOrEmpty(oldJobId) ? jobId : oldJobId);
            cadOperation.CreateBlockByDocument(model.DrawFilePath, id => cadOperation.CreatePicture(id, model.PictureFilePath));
            await UploadAsync(model);
            // The tag is added only after the upload returns, so a failed upload leaves the
            // document untagged.
            if (string.IsNullOrEmpty(oldJobId))
            {
                cadOperation.AddGuid(Application.DocumentManager.MdiActiveDocument, jobId);
            }
        }

        /// <summary>
        /// 在本地缓存中新建空图纸，记录到作业下，打开并标记作业
        /// </summary>
        public bool CreateNew(string jobId)
        {
            var guid = Guid.NewGuid().ToString();
            var path = NewFilePath(guid, "新建图纸");
            using (Database database = new(true, true))
            {
                database.SaveAs(path, DwgVersion.Newest);
            }
            // HashCode and IsCloud are left unset here, unlike the records written by UploadAsync.
            var res = dbDrawingService.UpdateOrInsertDrawing(new DbDrawing
            {
                Id = guid,
                Name = "新建图纸",
                FilePath = path,
                JobId = Convert.ToInt32(jobId)
            });
            // The file is opened whatever the insert result; res only reports the record write.
            cadOperation.OpenFile(path, jobId, null);
            return res;
        }

        /// <summary>
        /// 图纸与预览图放在本地缓存的 guid 目录下，以当前文档命名
        /// </summary>
        private DrawingUploadModel NewUploadModel(string jobId)
        {
            var guid = Guid.NewGuid().ToString();
            // Named after the active document, so uploading from Plan.dwg gives
            // <cache>\<guid>\Plan.dwg; a new guid per call keeps same-named files apart.
            var path = NewFilePath(guid, Path.GetFileNameWithoutExtension(Application.DocumentManager.MdiActiveDocument.Name));
            return new DrawingUploadModel
            {
                GUID = guid,
                JobId = Convert.ToInt32(jobId),
                DrawFilePath = path,
                PictureFilePath = Path.ChangeExtension(path, ".png")
            };
        }

        private static string NewFilePath(string guid, string name)
        {
            var folder = Path.Combine(SystemConfig.LocalCacheDir, guid);
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name + ".dwg");
        }

        /// <summary>
        /// 计算哈希后上传，成功后记录到本地缓存
        /// </summary>
        private async Task UploadAsync(DrawingUploadModel model)
        {
            // Hashed after CadOperation has written the file, so the lower-case hex SHA-256 covers
            // exactly the bytes being uploaded.
            model.HashCode = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(model.DrawFilePath))).ToLowerInvariant();
            // If the post throws, the exception propagates and no local record is written.
            await apiService.UploadDrawingAsync(model);
            dbDrawingService.UpdateOrInsertDrawing(new DbDrawing
            {
                Id = model.GUID,
                Name = Path.GetFileNameWithoutExtension(model.DrawFilePath),
                FilePath = model.DrawFilePath,
                HashCode = model.HashCode,
                JobId = model.JobId,
                IsCloud = true
            });
        }
    }
}
