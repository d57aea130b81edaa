// SqlSugar 的替身：以 Microsoft.Data.Sqlite 在 SQLite 上实现本项目调用的成员，值一律以参数传入。
using Microsoft.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    /// <summary>
    /// 连接配置
    /// </summary>
    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    /// <summary>
    /// 数据库客户端
    /// </summary>
    public interface ISqlSugarClient
    {
        CodeFirstProvider CodeFirst { get; }
        SugarQueryable<T> Queryable<T>() where T : class, new();
        Insertable<T> Insertable<T>(T insertObj) where T : class, new();
        Updateable<T> Updateable<T>(T updateObj) where T : class, new();
        Updateable<T> Updateable<T>(List<T> updateObjs) where T : class, new();
        Storageable<T> Storageable<T>(List<T> dataList) where T : class, new();
        Deleteable<T> Deleteable<T>(object primaryKeyValue) where T : class, new();
    }

    /// <summary>
    /// SQLite 上的数据库客户端，每条命令开一次连接
    /// </summary>
    public class SqlSugarClient : ISqlSugarClient
    {
        private readonly ConnectionConfig config;

        public SqlSugarClient(ConnectionConfig config)
        {
            this.config = config;
            CodeFirst = new CodeFirstProvider(this);
        }

        public CodeFirstProvider CodeFirst { get; }

        public SugarQueryable<T> Queryable<T>() where T : class, new() => new(Read<T>());

        public Insertable<T> Insertable<T>(T insertObj) where T : class, new() => new(this, insertObj);

        public Updateable<T> Updateable<T>(T updateObj) where T : class, new() => new(this, [updateObj]);

        public Updateable<T> Updateable<T>(List<T> updateObjs) where T : class, new() => new(this, updateObjs);

        public Storageable<T> Storageable<T>(List<T> dataList) where T : class, new() => new(this, dataList);

        /// <summary>
        /// 按主键删除；传入集合时删除其中每个主键
        /// </summary>
        public Deleteable<T> Deleteable<T>(object primaryKeyValue) where T : class, new()
        {
            var keys = primaryKeyValue is IEnumerable list && primaryKeyValue is not string ? list.Cast<object>().ToList() : [primaryKeyValue];
            return new(this, keys);
        }

        /// <summary>
        /// 执行一条命令
        /// </summary>
        internal int Execute(string sql, IEnumerable<object> values) => Run(sql, values, command => command.ExecuteNonQuery());

        /// <summary>
        /// 读出整张表
        /// </summary>
        internal List<T> Read<T>() where T : new()
        {
            var info = EntityInfo.Get(typeof(T));
            return Run($"SELECT {string.Join(",", info.Columns.Select(c => Quote(c.Name)))} FROM {Quote(info.TableName)}", [], command =>
            {
                using var reader = command.ExecuteReader();
                var list = new List<T>();
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < info.Columns.Length; i++)
                    {
                        if (!reader.IsDBNull(i))
                        {
                            info.Columns[i].SetValue(item, FromDb(reader.GetValue(i), info.Columns[i].PropertyType));
                        }
                    }
                    list.Add(item);
                }
                return list;
            });
        }

        internal bool Exists(EntityInfo info, object key) =>
            Run($"SELECT COUNT(*) FROM {Quote(info.TableName)} WHERE {Quote(info.PrimaryKey.Name)} = @p0", [key], command => (long)command.ExecuteScalar() > 0);

        /// <summary>
        /// 开一次连接运行一条语句，参数依次为 @p0、@p1……
        /// </summary>
        private TResult Run<TResult>(string sql, IEnumerable<object> values, Func<SqliteCommand, TResult> run)
        {
            using var connection = new SqliteConnection(config.ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            int i = 0;
            foreach (var value in values)
            {
                command.Parameters.AddWithValue($"@p{i++}", ToDb(value));
            }
            return run(command);
        }

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            Enum e => Convert.ToInt64(e),
            bool b => b ? 1L : 0L,
            _ => value
        };

        private static object FromDb(object value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(bool))
            {
                return Convert.ToInt64(value) != 0;
            }
            return Convert.ChangeType(value, type);
        }
    }

    /// <summary>
    /// 实体与表的对应：表名取自 SugarTable，列为公开属性，主键取自 SugarColumn.IsPrimaryKey
    /// </summary>
    internal class EntityInfo
    {
        public string TableName { get; private set; }
        public PropertyInfo[] Columns { get; private set; }
        public PropertyInfo PrimaryKey { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException when no property is marked as primary key, so every
        /// entity used with this stub needs one, even for reads. SqlSugar itself can query and
        /// insert into tables that have no primary key.
        /// </summary>
        public static EntityInfo Get(Type type)
        {
            var columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
            return new EntityInfo
            {
                TableName = type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name,
                Columns = columns,
                PrimaryKey = columns.First(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true)
            };
        }

        public List<PropertyInfo> Others => Columns.Where(c => c != PrimaryKey).ToList();
    }

    /// <summary>
    /// 建表
    /// </summary>
    public class CodeFirstProvider
    {
        private readonly SqlSugarClient client;

        internal CodeFirstProvider(SqlSugarClient client)
        {
            this.client = client;
        }

        public void InitTables(params Type[] entityTypes)
        {
            foreach (var type in entityTypes)
            {
                var info = EntityInfo.Get(type);
                var columns = info.Columns.Select(c => SqlSugarClient.Quote(c.Name) + (c == info.PrimaryKey ? " PRIMARY KEY NOT NULL" : ""));
                // An existing table is left as it is, and the columns get no declared type. A
                // property added later therefore has no column, and the SELECT in Read fails on
                // it. SqlSugar's InitTables, by contrast, adds missing columns and maps property
                // types. IsNullable and ColumnDescription are not read here.
                client.Execute($"CREATE TABLE IF NOT EXISTS {SqlSugarClient.Quote(info.TableName)} ({string.Join(",", columns)})", []);
            }
        }
    }

    /// <summary>
    /// 查询：读出整张表后在内存中筛选
    /// </summary>
    public class SugarQueryable<T>
    {
        private readonly List<T> items;

        internal SugarQueryable(List<T> items)
        {
            this.items = items;
        }

        public T First(Expression<Func<T, bool>> expression) => items.FirstOrDefault(expression.Compile());

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression) => new(items.Where(expression.Compile()).ToList());

        public List<T> ToList() => items.ToList();
    }

    /// <summary>
    /// 插入
    /// </summary>
    public class Insertable<T>
    {
        private readonly SqlSugarClient client;
        private readonly T item;

        internal Insertable(SqlSugarClient client, T item)
        {
            this.client = client;
            this.item = item;
        }

        public int ExecuteCommand() => Insert(client, item);

        internal static int Insert(SqlSugarClient client, T item)
        {
            var info = EntityInfo.Get(typeof(T));
            var names = string.Join(",", info.Columns.Select(c => SqlSugarClient.Quote(c.Name)));
            var values = string.Join(",", info.Columns.Select((c, i) => $"@p{i}"));
            return client.Execute($"INSERT INTO {SqlSugarClient.Quote(info.TableName)} ({names}) VALUES ({values})", info.Columns.Select(c => c.GetValue(item)));
        }
    }

    /// <summary>
    /// 按主键更新
    /// </summary>
    public class Updateable<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<T> items;
        private bool ignoreNull;
        private bool ignoreDefault;

        internal Updateable(SqlSugarClient client, List<T> items)
        {
            this.client = client;
            this.items = items;
        }

        /// <summary>
        /// 不更新值为 null 或类型默认值的列
        /// </summary>
        public Updateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false)
        {
            ignoreNull = ignoreAllNullColumns;
            ignoreDefault = ignoreAllDefaultValue;
            return this;
        }

        public int ExecuteCommand() => items.Sum(item => Update(client, item, ignoreNull, ignoreDefault));

        internal static int Update(SqlSugarClient client, T item, bool ignoreNull, bool ignoreDefault)
        {
            var info = EntityInfo.Get(typeof(T));
            var columns = info.Others.Where(c =>
            {
                var value = c.GetValue(item);
                var isDefault = value == null || (c.PropertyType.IsValueType && value.Equals(Activator.CreateInstance(c.PropertyType)));
                return !(ignoreNull && value == null) && !(ignoreDefault && isDefault);
            }).ToList();
            if (columns.Count == 0)
            {
                return 0;
            }
            var sets = string.Join(",", columns.Select((c, i) => $"{SqlSugarClient.Quote(c.Name)} = @p{i}"));
            var values = columns.Select(c => c.GetValue(item)).Append(info.PrimaryKey.GetValue(item));
            return client.Execute($"UPDATE {SqlSugarClient.Quote(info.TableName)} SET {sets} WHERE {SqlSugarClient.Quote(info.PrimaryKey.Name)} = @p{columns.Count}", values);
        }
    }

    /// <summary>
    /// 按主键存在则更新、不存在则插入
    /// </summary>
    public class Storageable<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<T> items;

        internal Storageable(SqlSugarClient client, List<T> items)
        {
            this.client = client;
            this.items = items;
        }

        public int ExecuteCommand()
        {
            var info = EntityInfo.Get(typeof(T));
            return items.Sum(item => client.Exists(info, info.PrimaryKey.GetValue(item))
                ? Updateable<T>.Update(client, item, false, false)
                : Insertable<T>.Insert(client, item));
        }
    }

    /// <summary>
    /// 按主键删除
    /// </summary>
    public class Deleteable<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<object> keys;

        internal Deleteable(SqlSugarClient client, List<object> keys)
        {
            this.client = client;
            this.keys = keys;
        }

        public int ExecuteCommand()
        {
            if (keys.Count == 0)
            {
                return 0;
            }
            var info = EntityInfo.Get(typeof(T));
            var names = string.Join(",", keys.Select((k, i) => $"@p{i}"));
            return client.Execute($"DELETE FROM {SqlSugarClient.Quote(info.TableName)} WHERE {SqlSugarClient.Quote(info.PrimaryKey.Name)} IN ({names})", keys);
        }
    }
}
