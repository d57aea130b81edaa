/*
 * Builds the job tree shown by the panel. Refresh fetches the job list from the cloud and the
 * local drawings grouped by job id. GetChildren then recursively turns the jobs into JobItem
 * nodes, hanging each job's drawings after its child jobs. Items is replaced as a whole, so
 * bindings see one property change; SelectedItem is set from the view.
 */
using BelviRen.DBService;
using BelviRen.Model.ApiModdel;
using BelviRen.Model.DbModel;
using BelviRen.Ui.Models;
using BelviRen.Ui.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelviRen.Ui.ViewModels
{
    /// <summary>
    /// 作业列表：云端的文件夹与作业，作业下为本地缓存的图纸
    /// </summary>
    public class JobListViewModel : ObservableObject
    {
        private readonly ApiService apiService;
        private readonly DbDrawingService dbDrawingService;
        private ObservableCollection<JobItem> items = [];
        private JobItem selectedItem;

        public JobListViewModel(ApiService apiService, DbDrawingService dbDrawingService)
        {
            this.apiService = apiService;
            this.dbDrawingService = dbDrawingService;
        }

        /// <summary>
        /// 顶层节点
        /// </summary>
        public ObservableCollection<JobItem> Items
        {
            get => items; set => SetProperty(ref items, value);
        }

        /// <summary>
        /// 当前选中的节点，命令按它决定目标作业
        /// </summary>
        public JobItem SelectedItem
        {
            get => selectedItem; set => SetProperty(ref selectedItem, value);
        }

        /// <summary>
        /// 重新读取作业列表与本地图纸
        /// </summary>
        public async Task Refresh()
        {
            var jobs = await apiService.GetJobListAsync();
            var drawings = dbDrawingService.GetAllDrawingGroupByJobId();
            // Both sources are read before Items is replaced, so a failed request leaves the
            // previous tree in place.
            Items = new ObservableCollection<JobItem>(GetChildren(jobs, drawings, 0));
        }

        /// <summary>
        /// 父编号下的作业，每个作业后接其图纸；父编号 0 为顶层
        /// </summary>
        private static List<JobItem> GetChildren(List<JobModel> jobs, Dictionary<string, List<DbDrawing>> drawings, int parentId)
        {
            // Recursion follows ParentID from 0 downward, so jobs whose parent chain never reaches
            // 0 are left out of the tree.
            return jobs.Where(e => e.ParentID == parentId).Select(e =>
            {
                // Type is cast directly, so 0 becomes Folder and 1 Job; the numeric ID becomes a
                // string to match the drawing dictionary's keys.
                var item = new JobItem { Id = e.ID.ToString(), Name = e.Title, JobType = (JobType)e.Type, Children = GetChildren(jobs, drawings, e.ID) };
                // Only Job nodes get drawings; e.g. job 12 takes drawings["12"], listed after its
                // child jobs.
                if (item.JobType == JobType.Job && drawings.TryGetValue(item.Id, out var list))
                {
                    item.Children.AddRange(list.Select(d => new JobItem { Id = d.Id, Name = d.Name, JobType = JobType.Drawing }));
                }
                return item;
            }).ToList();
        }
    }
}
