/*
 * Gives each test a fresh folder under the system temp path with its own SQLite file, and points
 * static SystemConfig.AppData at Dir/app. The assembly attribute turns off parallel test runs,
 * because that static is shared by every test.
 */
using BelviRen.Config;
using SqlSugar;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelviRen.Tests
{
    /// <summary>
    /// 每个测试一个临时目录与 SQLite 文件，SystemConfig.AppData 指向其中
    /// </summary>
    public class TempDb : IDisposable
    {
        /// <summary>
        /// The "N" format drops hyphens from the Guid.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "belviren-" + Guid.NewGuid().ToString("N"));

        public ISqlSugarClient Client { get; }

        public TempDb()
        {
            Directory.CreateDirectory(Dir);
            SystemConfig.AppData = Path.Combine(Dir, "app");
            Client = NewClient();
        }

        /// <summary>
        /// Each call opens a new client on the same test.db, which lets a test simulate a reload.
        /// Pooling=False and auto-close keep no connection holding the file open when Dispose
        /// deletes the folder.
        /// </summary>
        public ISqlSugarClient NewClient() => new SqlSugarClient(new ConnectionConfig
        {
            ConnectionString = $"Data Source={Path.Combine(Dir, "test.db")};Pooling=False",
            DbType = DbType.Sqlite,
            IsAutoCloseConnection = true
        });

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
