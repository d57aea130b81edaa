namespace BelviRen.Ui.Models
{
    /// <summary>
    /// 列表节点类型，前两个值与 JobModel.Type 一致
    /// </summary>
    public enum JobType
    {
        Folder = 0,
        Job = 1,
        Drawing = 2
    }
}
