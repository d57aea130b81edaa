/*
 * Stores named string settings in one DbConfig table via SqlSugar: the login JSON, the save root
 * path and three cache paths derived from it. The constructor creates the table, then either
 * writes defaults under SystemConfig.AppData, creating the cache directories, or copies the stored
 * cache paths into SystemConfig. Every public and internal method takes dbLock; C# locks are
 * reentrant for the owning thread, so methods that call each other inside the lock do not
 * deadlock. Writes return true only when at least one row is affected.
 */
using System.Collections.Generic;
using System.IO;

using System.Linq;
using BelviRen.Config;
using BelviRen.Model.DbModel;

using SqlSugar;

namespace BelviRen.DBService
{
    /// <summary>
    /// 配置表数据库类
    /// </summary>
    public class DbConfigService
    {
        private readonly ISqlSugarClient db;

        /// <summary>
        /// Serializes access to db across threads within this instance only; other services hold
        /// their own lock objects.
        /// </summary>
        private object dbLock = new object();

        public DbConfigService(ISqlSugarClient sqlSugarClient)
        {
            sqlSugarClient.CodeFirst.InitTables(typeof(DbConfig));
            this.db = sqlSugarClient;
            // A missing root-path row is treated as first run: defaults are written and the cache
            // directories created. Otherwise SystemConfig is loaded from the stored remote and
            // local paths, which are null if those rows are absent.
            if (GetConfigRootPath() == null)
            {
                SaveRootPathChanged(SystemConfig.AppData);
            }
            else
            {
                SystemConfig.RemoteCacheDir = GetConfigValueByName(ConfigParams.REMOTE_CACHE_PATH);
                SystemConfig.LocalCacheDir = GetConfigValueByName(ConfigParams.LOCAL_CACHE_PATH);
            }

        }

        /// <summary>
        /// 获取文件RootPath
        /// </summary>
        /// <returns></returns>
        private DbConfig GetConfigRootPath()
        {
            lock (dbLock)
            {
                return db.Queryable<DbConfig>().First(e => e.Name == ConfigParams.SAVE_ROOT_PATH);
            }
        }

        /// <summary>
        /// 获取文件保存根路径
        /// </summary>
        public string GetConfigRootPathValue()
        {
            lock (dbLock)
            {
                var config = GetConfigRootPath();
                return config?.Value;
            }
        }

        /// <summary>
        /// 获取用户登录信息
        /// </summary>
        internal string GetUserInfo()
        {
            lock (dbLock)
            {

                var r = db.Queryable<DbConfig>().First(e=>e.Name== ConfigParams.USER_LOGIN_INFO);
                return r?.Value;
            }
        }

        /// <summary>
        /// 保存用户登录信息
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        internal bool SaveUserInfo(string userInfo)
        {
            lock (dbLock)
            {
                var config = new DbConfig() { Name = ConfigParams.USER_LOGIN_INFO, Value = userInfo };
                // Goes through the single-row upsert, which checks for an existing row by Name
                // first.
                return UpdateOrInsertConfig(config);
            }
        }

        /// <summary>
        /// 删除用户登录信息
        /// </summary>
        /// <returns></returns>
        internal bool DeleteUserInfo()
        {
            lock (dbLock)
            {
               return DeleteConfig(ConfigParams.USER_LOGIN_INFO);
            }
        }

        

        /// <summary>
        /// 保存文件保存路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool SaveRootPathChanged(string filePath)
        {
            lock (dbLock)
            {
                var rootPathConfig = new DbConfig() { Name = ConfigParams.SAVE_ROOT_PATH, Value = filePath };
                // Example: filePath D:\Data gives D:\Data\25V1\AutoCAD, with Remote and Local
                // folders under it.
                string cachePath = $"{filePath}\\25V1\\AutoCAD";
                var cacheRootPathConfig = new DbConfig() { Name = ConfigParams.CACHE_ROOT_PATH, Value = cachePath };
                string remoteCachedPath = $"{cachePath}\\Remote";
                var remoteConfig = new DbConfig() { Name = ConfigParams.REMOTE_CACHE_PATH, Value = remoteCachedPath };
                string localCachedPath = $"{cachePath}\\Local";
                var localConfig = new DbConfig() { Name = ConfigParams.LOCAL_CACHE_PATH, Value = localCachedPath };

                var configs = new List<DbConfig>() { rootPathConfig, cacheRootPathConfig, remoteConfig, localConfig };

                // Directory.CreateDirectory also creates missing parent folders, so the root and
                // AutoCAD levels appear along with the two leaf folders.
                if (!Directory.Exists(remoteCachedPath))
                {
                    Directory.CreateDirectory(remoteCachedPath);
                }
                if (!Directory.Exists(localCachedPath))
                {
                    Directory.CreateDirectory(localCachedPath);
                }
                // SystemConfig is updated and the folders exist before the database write, so they
                // stay in place even when the write below returns false.
                SystemConfig.RemoteCacheDir = remoteCachedPath;
                SystemConfig.LocalCacheDir = localCachedPath;

                return UpdateOrInsertConfig(configs);
            }
        }

        /// <summary>
        /// 通过名称获取配置值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetConfigValueByName(string name)
        {
            lock (dbLock)
            {
                return db.Queryable<DbConfig>().First(e => e.Name == name)?.Value;
            }
        }

        /// <summary>
        /// 更新或插入路径,存在更新，不存在插入
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public bool UpdateOrInsertConfig(List<DbConfig> configs)
        {
            lock (dbLock)
            {
                // Storageable splits the list into rows to insert and rows to update by primary
                // key and runs both; the affected-row total decides the result.
                var r = db.Storageable(configs).ExecuteCommand();
                if (r <= 0) return false;
                return true;
            }
        }

        /// <summary>
        /// 更新或插入配置存在更新，不存在插入
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool UpdateOrInsertConfig(DbConfig config)
        {
            lock (dbLock)
            {

                // Looks up the row by Name to choose between insert and update.
                var r = db.Queryable<DbConfig>().First(e => e.Name == config.Name);
                int res = -1;
                if (r == null)
                {
                    res = db.Insertable(config).ExecuteCommand();
                }
                else
                {
                    // The IgnoreColumns flags leave null-valued and default-valued properties out
                    // of the UPDATE, so only set fields overwrite the stored row.
                    res = db.Updateable(config).IgnoreColumns(true, false, true).ExecuteCommand();
                }

                if (res <= 0) return false;
                return true;
            }
        }

        /// <summary>
        /// 删除配置
        /// </summary>
        /// <returns></returns>
        public bool DeleteConfig(string name)
        {
            lock (dbLock)
            {
                // Passes name as the primary-key value; no matching row gives zero affected rows
                // and false.
                var r = db.Deleteable<DbConfig>(name).ExecuteCommand();
                if (r <= 0) return false;
                return true;
            }
        }
    }
}
