/*
 * Runs the add-in's API client, drawing services, job list view model and menu config against an
 * in-process CloudServer on a local port. xUnit makes a new instance for each test, so
 * InitializeAsync gives every test fresh state: a TempDb database, a jobs file holding a tree of
 * folders (type 0) and jobs (type 1), and a started server. SystemConfig.ApiUrl is then pointed at
 * that server, which is how ApiService reaches it. DisposeAsync stops the server before disposing
 * temp.
 */
using Autodesk.AutoCAD.Runtime;
using BelviRen.CadService;
using BelviRen.Config;
using BelviRen.DBService;
using BelviRen.Entry;
using BelviRen.Model.ApiModdel;
using BelviRen.Model.DbModel;
using BelviRen.Ui.Models;
using BelviRen.Ui.Services;
using BelviRen.Ui.ViewModels;
using BelviRenCloud;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SetAutoCADLib.MenuManager.Convert;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace BelviRen.Tests
{
    /// <summary>
    /// 插件的服务与视图模型，云端替身在 127.0.0.1 上运行
    /// </summary>
    public class AddinTests : IAsyncLifetime
    {
        private readonly TempDb temp = new();
        private WebApplication cloud;
        private string jobsFile;
        private DbDrawingService drawings;
        private readonly ApiService api = new();

        public async Task InitializeAsync()
        {
            jobsFile = Path.Combine(temp.Dir, "jobs.json");
            File.WriteAllText(jobsFile, """
                [
                  { "id": 1, "title": "项目", "parent_id": 0, "type": 0 },
                  { "id": 2, "title": "作业A", "parent_id": 1, "type": 1 },
                  { "id": 3, "title": "子目录", "parent_id": 1, "type": 0 },
                  { "id": 4, "title": "作业B", "parent_id": 3, "type": 1 },
                  { "id": 5, "title": "作业C", "parent_id": 0, "type": 1 }
                ]
                """);
            // Port 0 lets the OS pick a free port. The bound address can be read from cloud.Urls
            // only after StartAsync has finished, which is why ApiUrl is set after the await.
            cloud = CloudServer.Build(["--jobs", jobsFile, "--storage", Path.Combine(temp.Dir, "cloud"), "--urls", "http://127.0.0.1:0"]);
            await cloud.StartAsync();
            SystemConfig.ApiUrl = cloud.Urls.First();
            // This service is built only for what its constructor does; the instance itself is not
            // kept.
            new DbConfigService(temp.Client);
            drawings = new DbDrawingService(temp.Client);
        }

        public async Task DisposeAsync()
        {
            await cloud.DisposeAsync();
            temp.Dispose();
        }

        [Fact]
        public async Task Refresh_NestsJobsByParent_WithCachedDrawings()
        {
            // Seeds a locally cached drawing under job 2, so that Refresh has to merge local
            // drawings into the cloud job tree.
            drawings.UpdateOrInsertDrawing(new DbDrawing { Id = "d1", Name = "底板", JobId = 2 });
            var vm = new JobListViewModel(api, drawings);
            await vm.Refresh();

            // Only entries with parent_id 0 sit at the top: 项目 (id 1, folder) and 作业C (id 5, job).
            // Below 项目 come job 2 and folder 3, in file order. Drawing d1 hangs under job 2
            // because its JobId is 2, and 作业B (id 4) sits under folder 3.
            Assert.Equal([("项目", JobType.Folder), ("作业C", JobType.Job)], vm.Items.Select(i => (i.Name, i.JobType)));
            var project = vm.Items[0];
            Assert.Equal([("2", JobType.Job), ("3", JobType.Folder)], project.Children.Select(i => (i.Id, i.JobType)));
            Assert.Equal(("d1", "底板", JobType.Drawing), project.Children[0].Children.Select(i => (i.Id, i.Name, i.JobType)).Single());
            Assert.Equal("作业B", project.Children[1].Children.Single().Name);
            Assert.Empty(vm.Items[1].Children);

            // With the jobs file gone, /job/list replies with status 1 and that message.
            // Assert.ThrowsAsync matches the exact type, so Refresh must throw a plain
            // System.Exception that carries the server's msg. The alias at the top keeps Exception
            // from meaning the AutoCAD one.
            File.Delete(jobsFile);
            var error = await Assert.ThrowsAsync<Exception>(vm.Refresh);
            Assert.Equal("作业列表不可用", error.Message);
        }

        [Fact]
        public async Task CreateNew_OpensTaggedDrawing_ListedUnderItsJob()
        {
            var cad = new CadOperation();
            // Job 4 is 作业B, two levels deep (项目 → 子目录 → 作业B), so the new drawing should turn up
            // nested under a folder rather than at the top.
            Assert.True(new DrawingService(cad, drawings, api).CreateNew("4"));

            var doc = Application.DocumentManager.MdiActiveDocument;
            Assert.StartsWith(SystemConfig.LocalCacheDir, doc.Name);
            Assert.True(File.Exists(doc.Name));
            // The job id is also written into the drawing itself as Xrecord data, not only into
            // the local database.
            Assert.Equal("4", cad.GetXrecordData(doc));

            var vm = new JobListViewModel(api, drawings);
            await vm.Refresh();
            // Path trace: Items[0] is 项目, Children[1] is folder 3, its single child is 作业B, and
            // that job's single child is the drawing CreateNew made.
            var drawing = vm.Items[0].Children[1].Children.Single().Children.Single();
            Assert.Equal(("新建图纸", JobType.Drawing), (drawing.Name, drawing.JobType));
            // The tree item's Id is the drawing's GUID. Looking it up locally must give back the
            // file that is open in the editor.
            Assert.Equal(doc.Name, drawings.GetDrawingByGuid(drawing.Id).FilePath);
        }

        [Fact]
        public async Task UploadDrawing_StoresFileWithHash_AndRefusesANonJob()
        {
            var path = Path.Combine(temp.Dir, "零件.dwg");
            File.WriteAllText(path, "LINE");
            var picture = Path.ChangeExtension(path, ".png");
            // The picture has the same base name as the drawing. The server saves each uploaded
            // form file under storage/<guid> by its own file name, so both end up as 零件.* in
            // folder g1.
            File.WriteAllBytes(picture, [1, 2, 3]);

            await api.UploadDrawingAsync(new DrawingUploadModel { GUID = "g1", JobId = 2, HashCode = "abc", DrawFilePath = path, PictureFilePath = picture });
            var stored = cloud.Services.GetRequiredService<DrawingStore>().ToList().Single();
            // drawing_name is the uploaded file's name without its extension, so 零件.dwg gives 零件.
            Assert.Equal(("g1", 2, "零件", "abc"), ((string)stored["guid"], (int)stored["job_id"], (string)stored["drawing_name"], (string)stored["hash"]));
            Assert.Equal("LINE", File.ReadAllText(Path.Combine(temp.Dir, "cloud", "g1", "零件.dwg")));
            Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(temp.Dir, "cloud", "g1", "零件.png")));

            // Job 1 is the folder 项目 (type 0), so the server answers status 1 with "1不是作业". It
            // does this before reading any file, so this call needs no hash or picture.
            var error = await Assert.ThrowsAsync<Exception>(() => api.UploadDrawingAsync(new DrawingUploadModel { GUID = "g2", JobId = 1, DrawFilePath = path }));
            Assert.Equal("1不是作业", error.Message);
        }

        [Fact]
        public void AcadConfig_CommandsAreAddinEntryCommands()
        {
            // The file is read from the test output directory, so AcadConfig.xml has to be copied
            // there by the build.
            var path = Path.Combine(AppContext.BaseDirectory, "AcadConfig.xml");
            // Collects the GlobalName of each public method on AddinEntry that has a
            // CommandMethodAttribute. Methods without the attribute give null and are dropped.
            var commands = typeof(AddinEntry).GetMethods().Select(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName).Where(n => n != null);
            var menuCommands = MenuConvert.GetXmlMenu(path).SelectMany(m => m.Items).Select(i => i.Command).ToList();
            var ribbonCommands = RibbonConvert.GetXmlRibbon(path).SelectMany(t => t.Panels).SelectMany(p => p.Buttons).Select(b => b.Command).ToList();

            // The four commands, in order across all menus, as defined in AcadConfig.xml; the
            // ribbon must list the same commands in the same order.
            Assert.Equal(["ShowMainView", "CreateNewDrawing", "UploadSelect", "UploadCurrentDrawing"], menuCommands);
            Assert.Equal(menuCommands, ribbonCommands);
            // The first argument is the expected superset: each menu command must be a command
            // method on AddinEntry, while AddinEntry may define more.
            Assert.Subset(commands.ToHashSet(), menuCommands.ToHashSet());
        }
    }
}
