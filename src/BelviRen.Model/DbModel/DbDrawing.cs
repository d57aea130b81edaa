/*
 * Maps the SqlSugar table "drawing" that caches drawings locally, keyed by a string Id with a
 * non-unique ascending index on Id. Each row records a drawing's file path, hash, job, state,
 * whether it came from the cloud and how far its handling has got. HandleStatus gives the handling
 * stages stored in IsHandled.
 */
using SqlSugar;
using System;

namespace BelviRen.Model.DbModel
{
    /// <summary>
    /// drawing表 图纸信息
    /// </summary>
    [SugarTable("drawing", "图纸缓存信息")]
    [SugarIndex("index_id", "Id", OrderByType.Asc, IsUnique = false)]
    public class DbDrawing
    {
        /// <summary>
        /// 主键
        /// </summary>
        [SugarColumn(IsPrimaryKey = true,ColumnDescription ="主键")]
        public string Id { get; set; }

        /// <summary>
        /// 图纸名称
        /// </summary>
        [SugarColumn(ColumnDescription = "图纸名称", IsNullable = true)]
        public string Name { get; set; }


        /// <summary>
        /// 图纸保存路径
        /// </summary>
        [SugarColumn(ColumnDescription = "图纸文件路径", IsNullable = true)]
        public string FilePath { get; set; }


        /// <summary>
        /// 图纸文件哈希值
        /// </summary>
        [SugarColumn(ColumnDescription = "图纸文件哈希值", IsNullable = true)]
        public string HashCode { get; set; }

        /// <summary>
        /// 所属的作业Id
        /// </summary>
        [SugarColumn(ColumnDescription = "所属的作业Id", IsNullable = true)]
        public int JobId { get; set; }

        /// <summary>
        /// 图纸状态
        /// </summary>
        [SugarColumn(ColumnDescription = "图纸状态", IsNullable = true)]
        public int State { get; set; }


        /// <summary>
        /// 是否为云端的图纸
        /// </summary>
        [SugarColumn(ColumnDescription = "是否为云端图纸", IsNullable = true)]
        public bool IsCloud { get; set; }

        /// <summary>
        /// 是否已处理
        /// </summary>
        [SugarColumn(ColumnDescription = "是否已处理", IsNullable = true)]
        public HandleStatus IsHandled { get; set; }
    }

    /// <summary>
    /// Values 0 to 3 run from not yet handled, through in progress and handled, to deleted; the
    /// negative member sits outside that order.
    /// </summary>
    public enum HandleStatus
    {
        未处理 = 0,
        处理中 = 1,
        已处理 = 2,
        已删除 = 3,
        未找到 = -1 //在本地缓存数据库中未查询到结果
    }
}
