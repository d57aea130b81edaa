using SqlSugar;

namespace BelviRen.Model.DbModel
{
    /// <summary>
    /// config表 配置信息表
    /// </summary>
    [SugarTable("config", "配置信息")]
    [SugarIndex("index_id", "Name", OrderByType.Asc, IsUnique = false)]
    public class DbConfig
    {
        /// <summary>
        /// 配置名称
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, ColumnDescription = "配置名称")]
        public string Name { get; set; }

        /// <summary>
        /// 配置值
        /// </summary>
        [SugarColumn(ColumnDescription = "配置值", IsNullable = true)]
        public string Value { get; set; }
    }


}
