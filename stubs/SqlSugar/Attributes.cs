// SqlSugar 的替身：只含本项目用到的特性与枚举。
using System;

namespace SqlSugar
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbType
    {
        Sqlite
    }

    /// <summary>
    /// 排序方式
    /// </summary>
    public enum OrderByType
    {
        Asc,
        Desc
    }

    /// <summary>
    /// 表名与描述
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public string TableName { get; }
        public string TableDescription { get; }

        public SugarTable(string tableName, string tableDescription = null)
        {
            TableName = tableName;
            TableDescription = tableDescription;
        }
    }

    /// <summary>
    /// 索引
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SugarIndex : Attribute
    {
        /// <summary>
        /// No code in these stubs reads SugarIndex, so InitTables creates no index. SqlSugar's
        /// CodeFirst, by contrast, creates each declared index.
        /// </summary>
        public string IndexName { get; }
        public string ColumnName { get; }
        public OrderByType SortType { get; }
        public bool IsUnique { get; set; }

        public SugarIndex(string indexName, string columnName, OrderByType sortType)
        {
            IndexName = indexName;
            ColumnName = columnName;
            SortType = sortType;
        }
    }

    /// <summary>
    /// 列的设置
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public string ColumnDescription { get; set; }
        public bool IsNullable { get; set; }
    }
}
