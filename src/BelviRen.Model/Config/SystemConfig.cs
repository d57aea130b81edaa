using System;
using System.IO;

namespace BelviRen.Config
{
    /// <summary>
    /// 系统配置
    /// </summary>
    public static class SystemConfig
    {
        /// <summary>
        /// 程序数据目录，默认为用户的 ApplicationData\BelviRen
        /// </summary>
        public static string AppData { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelviRen");

        /// <summary>
        /// 远程文件缓存目录，由 DbConfigService 设置
        /// </summary>
        public static string RemoteCacheDir { get; set; }

        /// <summary>
        /// 本地文件缓存目录，由 DbConfigService 设置
        /// </summary>
        public static string LocalCacheDir { get; set; }

        /// <summary>
        /// 云端接口地址，取自环境变量 BELVIREN_API_URL
        /// </summary>
        public static string ApiUrl { get; set; } = Environment.GetEnvironmentVariable("BELVIREN_API_URL");
    }
}
