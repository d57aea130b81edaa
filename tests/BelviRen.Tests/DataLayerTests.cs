/*
 * Covers the SQLite-backed services, each test on its own TempDb so the tables start empty.
 * DbConfigService seeds default paths derived from SystemConfig.AppData and copies the cache
 * folders into static SystemConfig. UserCache keeps the logged-in user as a config row.
 * DbDrawingService upserts, queries, groups and deletes drawings. Because SystemConfig is static,
 * each test relies on the TempDb constructor to reset AppData first.
 */
using BelviRen.CommonService;
using BelviRen.Config;
using BelviRen.DBService;
using BelviRen.Model.ApiModdel;
using BelviRen.Model.DbModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BelviRen.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void DbConfigService_SeedsFreshDatabase_AndReloadsRows()
        {
            using var db = new TempDb();
            var service = new DbConfigService(db.Client);

            // TempDb sets AppData to Dir/app. The expected cache path then appends backslash
            // segments, so with Dir "/tmp/x" it is "/tmp/x/app\\25V1\\AutoCAD".
            var cache = db.Dir + "/app\\25V1\\AutoCAD";
            Assert.Equal(db.Dir + "/app", service.GetConfigRootPathValue());
            Assert.Equal(cache, service.GetConfigValueByName(ConfigParams.CACHE_ROOT_PATH));
            Assert.Equal(cache + "\\Remote", service.GetConfigValueByName(ConfigParams.REMOTE_CACHE_PATH));
            Assert.Equal(cache + "\\Local", service.GetConfigValueByName(ConfigParams.LOCAL_CACHE_PATH));
            Assert.Equal(cache + "\\Remote", SystemConfig.RemoteCacheDir);
            Assert.Equal(cache + "\\Local", SystemConfig.LocalCacheDir);
            // Creating the service is also expected to create both cache folders on disk.
            Assert.True(Directory.Exists(SystemConfig.RemoteCacheDir));
            Assert.True(Directory.Exists(SystemConfig.LocalCacheDir));

            // AppData is changed and the static folders are cleared before a second service opens
            // the same file. The restored values must come from the stored rows, not from the new
            // AppData.
            SystemConfig.AppData = Path.Combine(db.Dir, "other");
            SystemConfig.RemoteCacheDir = null;
            SystemConfig.LocalCacheDir = null;
            new DbConfigService(db.NewClient());
            Assert.Equal(cache + "\\Remote", SystemConfig.RemoteCacheDir);
            Assert.Equal(cache + "\\Local", SystemConfig.LocalCacheDir);
        }

        [Fact]
        public void UserCache_PersistsUser_AndLogoutClearsIt()
        {
            using var db = new TempDb();
            var service = new DbConfigService(db.Client);
            // The user is written through one UserCache and read through another, so it must
            // survive through the config table rather than in memory.
            new UserCache(service).SetCurrentUser(new User("uid", "team") { UnionID = "union", NickName = "张三" });

            var cache = new UserCache(service);
            Assert.Equal("union", cache.GetCurrentUser().UnionID);
            // IsLogining is true here with a non-empty UnionID. ModelTests shows an empty unionid
            // gives false.
            Assert.True(cache.GetCurrentUser().IsLogining);

            var raised = false;
            // The handler records whether the user is already gone when the event fires, so Logout
            // must clear the user before raising it.
            cache.OnLogoutEventHandler += () => raised = cache.GetCurrentUser() == null;
            cache.Logout();
            Assert.True(raised);
            Assert.Null(service.GetConfigValueByName(ConfigParams.USER_LOGIN_INFO));
            Assert.Null(new UserCache(service).GetCurrentUser());

            // A stored value that is not JSON must make GetCurrentUser return null rather than
            // throw.
            service.UpdateOrInsertConfig(new DbConfig { Name = ConfigParams.USER_LOGIN_INFO, Value = "不是 JSON" });
            Assert.Null(new UserCache(service).GetCurrentUser());
        }

        [Fact]
        public void DbDrawingService_UpsertsQueriesAndDeletes()
        {
            using var db = new TempDb();
            var service = new DbDrawingService(db.Client);
            Assert.True(service.UpdateOrInsertDrawing(new DbDrawing { Id = "a", Name = "法兰盘", FilePath = "a.dwg", HashCode = "h1", JobId = 12, State = 1, IsCloud = true, IsHandled = HandleStatus.已处理 }));
            Assert.True(service.UpdateOrInsertDrawing(new DbDrawing { Id = "b", Name = "底板", JobId = 7 }));

            // This upsert for id a sets only Name. The fields from the first insert (FilePath,
            // HashCode, JobId, State, IsCloud, IsHandled) are expected to remain.
            Assert.True(service.UpdateOrInsertDrawing(new DbDrawing { Id = "a", Name = "大法兰盘" }));
            var a = service.GetDrawingByGuid("a");
            Assert.Equal("大法兰盘", a.Name);
            Assert.Equal("a.dwg", a.FilePath);
            Assert.Equal("h1", a.HashCode);
            Assert.Equal(12, a.JobId);
            Assert.Equal(1, a.State);
            Assert.True(a.IsCloud);
            Assert.Equal(HandleStatus.已处理, a.IsHandled);

            // The job id is passed as a string. The name lookup is a substring match: "法兰" finds
            // "大法兰盘" but not "底板".
            Assert.Equal(["a"], service.GetDrawingsByJobId("12").Select(d => d.Id));
            Assert.Equal(["a"], service.GetDrawingsByName("法兰").Select(d => d.Id));
            var groups = service.GetAllDrawingGroupByJobId();
            // Group keys are strings, so ordinal ordering puts "12" before "7".
            Assert.Equal(["12", "7"], groups.Keys.OrderBy(k => k));
            Assert.Equal("b", groups["7"].Single().Id);

            Assert.True(service.DeleteDrawing(["a", "b"]));
            Assert.Empty(service.GetAllDrawingGroupByJobId());
            // Deleting an id that no longer exists reports false.
            Assert.False(service.DeleteDrawing("a"));
        }

        [Fact]
        public void DbDrawingService_StoresDrawingModels_UnderRemoteCache()
        {
            using var db = new TempDb();
            // Built only for its side effect of setting SystemConfig.RemoteCacheDir, which the
            // DrawingModel conversion reads.
            new DbConfigService(db.Client);
            var service = new DbDrawingService(db.Client);
            var model = new DrawingModel { Guid = "g1", Name = "零件", Extension = ".dxf", JobID = 3, Hash = "abc", HandleStatus = 1 };

            Assert.True(service.UpdateOrInsertDrawing(new List<DrawingModel> { model }));
            var stored = service.GetDrawingByGuid("g1");
            // The expected path is RemoteCacheDir/Guid/Name+Extension, e.g. .../Remote/g1/零件.dxf.
            // HandleStatus 1 maps to 处理中, and cloud models get IsCloud true.
            Assert.Equal(Path.Combine(SystemConfig.RemoteCacheDir, "g1", "零件.dxf"), stored.FilePath);
            Assert.Equal("abc", stored.HashCode);
            Assert.Equal(HandleStatus.处理中, stored.IsHandled);
            Assert.Equal(3, stored.JobId);
            Assert.True(stored.IsCloud);

            // An empty list writes nothing and returns false.
            Assert.False(service.UpdateOrInsertDrawing(new List<DrawingModel>()));
        }
    }
}
