/*
 * One node of the job tree; Children starts as an empty list, so the list builder can append a
 * job's drawings without a null check.
 */
using System.Collections.Generic;

namespace BelviRen.Ui.Models
{
    /// <summary>
    /// 作业列表中的一个节点：文件夹、作业或图纸
    /// </summary>
    public class JobItem
    {
        /// <summary>
        /// 作业编号，图纸为其序列号
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public JobType JobType { get; set; }

        public List<JobItem> Children { get; set; } = [];
    }
}
