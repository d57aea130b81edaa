namespace BelviRen.Model.DbModel
{
    /// <summary>
    /// Keys for rows in the config table; each constant is the Name primary key of one setting, so
    /// changing a string orphans values already saved under the old key.
    /// </summary>
    public static class ConfigParams
    {
        /// <summary>
        /// 保存根目录名称
        /// </summary>
        public const string SAVE_ROOT_PATH = "文件保存根目录";

        /// <summary>
        /// 缓存根路径
        /// </summary>
        public const string CACHE_ROOT_PATH = "缓存根路径";

        /// <summary>
        /// 远程文件缓存路径
        /// </summary>

        public const string REMOTE_CACHE_PATH = "远程文件缓存路径";

        /// <summary>
        /// 本地缓存路径
        /// </summary>

        public const string LOCAL_CACHE_PATH = "本地缓存路径";

        /// <summary>
        /// 登录用户信息
        /// </summary>
        public const string USER_LOGIN_INFO = "用户登录信息";
        

        
    }

}
