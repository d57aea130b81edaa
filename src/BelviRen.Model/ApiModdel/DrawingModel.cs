/*
 * Describes drawings as the API returns and accepts them, and works out where a remote drawing is
 * cached on disk. DrawingModel maps one drawing's JSON fields and derives its cache folder, file
 * path and preview image path from SystemConfig.RemoteCacheDir, its Guid, Name and Extension.
 * DrawingPackage groups drawings under the "dxf" key, and DrawingUploadModel carries the upload
 * fields plus local file paths that stay out of the JSON.
 */
using BelviRen.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelviRen.Model.ApiModdel
{
    /// <summary>
    /// Api返回的图纸信息数据模型
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrawingModel
    {
        /// <summary>
        /// 图纸名称
        /// </summary>
        [JsonProperty("drawing_name")]
        public string Name { get; set; }

        /// <summary>
        /// 作业编号
        /// </summary>
        [JsonProperty("job_id")]
        public int JobID { get; set; }

        /// <summary>
        /// 图纸远程文件地址
        /// </summary>
        [JsonProperty("file_url")]
        public string FileUrl { get; set; }

        /// <summary>
        /// 图纸预览地址
        /// </summary>
        [JsonProperty("thumbnail_url")]
        public string ThumbUrl { get; set; }


        /// <summary>
        /// 图纸序列号
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// 图纸后缀名
        /// </summary>
        [JsonProperty("extension")]
        public string Extension { get; set; }

        /// <summary>
        /// 图纸处理状态
        /// </summary>
        [JsonProperty("handle_status")]
        public int HandleStatus { get; set; }

        /// <summary>
        /// 图纸在远程的唯一标识
        /// </summary>
        [JsonProperty("temp_guid")]
        public string TempGuid { get; set; }


        //--------远程图纸添加了hash信息后需要补全的信息--------

        [JsonProperty("local_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// Because of the opt-in setting, only members marked JsonProperty are read or written, so
        /// the cache paths derived below never appear in JSON; they join Extension straight onto
        /// Name, so Name "part" with Extension ".dxf" gives RemoteCacheDir/Guid/part.dxf with
        /// part.png beside it, and Path.Combine throws if Guid is null.
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }


        /// <summary>
        /// 保存远程图纸的缓存目录
        /// </summary>
        public string FileSaveFolder { get => Path.Combine(SystemConfig.RemoteCacheDir, Guid); }

        /// <summary>
        /// 图纸缓存本地的目录
        /// </summary>
        public string FileSavePath { get => Path.Combine(this.FileSaveFolder, Name + Extension); }

        /// <summary>
        /// 图片缓存到本地目录
        /// </summary>
        public string PictureSavePath { get => Path.Combine(this.FileSaveFolder, Name + ".png"); }


    }

    /// <summary>
    /// 图纸信息数据模型的列表
    /// </summary>
    public class DrawingPackage
    {
        /// <summary>
        /// A reply without the "dxf" key leaves this list null rather than empty.
        /// </summary>
        [JsonProperty("dxf")]
        public List<DrawingModel> DxfDrawings { get; set; }
    }

    /// <summary>
    /// 图纸上传的请求数据模型
    /// </summary>
    public class DrawingUploadModel
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }


        [JsonProperty("job_id")]
        public int JobId { get; set; }

        /// <summary>
        /// Sent as "hash" alongside guid and job_id in the upload body.
        /// </summary>
        [JsonProperty("hash")]
        public string HashCode { get; set; }

        /// <summary>
        /// Both file paths are excluded from serialization, so they travel only with the object in
        /// memory.
        /// </summary>
        [JsonIgnore]
        public string DrawFilePath { get; set; }

        [JsonIgnore]
        public string PictureFilePath { get; set; }
    }
}
