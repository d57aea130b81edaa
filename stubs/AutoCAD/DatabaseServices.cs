// AutoCAD API 的替身：内存中的图形数据库，只含本项目调用的成员。
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DwgVersion
    {
        Newest
    }

    public enum DxfCode
    {
        ExtendedDataAsciiString = 1000
    }

    /// <summary>
    /// 对象标识，指向数据库中的对象
    /// </summary>
    public struct ObjectId
    {
        private readonly DBObject target;

        internal ObjectId(DBObject target)
        {
            this.target = target;
        }

        public bool IsNull => target == null;

        public RXClass ObjectClass => RXObject.GetClass(target.GetType());

        /// <summary>
        /// Ignores mode and needs no transaction, returning the stored object; AutoCAD opens the
        /// object through the top transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode) => target;
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 数据库对象，释放时替身中无非托管内存可放
    /// </summary>
    public class DBObject : IDisposable
    {
        internal Database database;
        internal DBObject owner;

        public ObjectId Id { get; private set; }

        public Database Database => database ?? owner?.Database;

        public ObjectId ExtensionDictionary { get; private set; }

        /// <summary>
        /// 把对象登记到所有者之下并给出标识
        /// </summary>
        internal ObjectId Own(DBObject child)
        {
            child.owner = this;
            child.Id = new ObjectId(child);
            return child.Id;
        }

        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull)
            {
                ExtensionDictionary = Own(new DBDictionary());
            }
        }

        /// <summary>
        /// Empty here; in AutoCAD this and DowngradeOpen switch an open object between read and
        /// write.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void DowngradeOpen()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 复制出一个不在数据库中的对象
        /// </summary>
        public virtual object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.database = null;
            copy.owner = null;
            copy.Id = default;
            copy.ExtensionDictionary = default;
            return copy;
        }
    }

    public class Entity : DBObject
    {
    }

    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; }
        public abstract Point3d EndPoint { get; }
    }

    public class Line : Curve
    {
        private readonly Point3d start;
        private readonly Point3d end;

        public Line(Point3d start, Point3d end)
        {
            this.start = start;
            this.end = end;
        }

        public override Point3d StartPoint => start;
        public override Point3d EndPoint => end;

        public double Length => Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2) + Math.Pow(end.Z - start.Z, 2));
    }

    /// <summary>
    /// 圆弧，角度为弧度
    /// </summary>
    public class Arc : Curve
    {
        private readonly Point3d center;
        private readonly double radius;
        private readonly double startAngle;
        private readonly double endAngle;

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            this.center = center;
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        public override Point3d StartPoint => PointAt(startAngle);
        public override Point3d EndPoint => PointAt(endAngle);

        private Point3d PointAt(double angle) => new(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle), center.Z);
    }

    /// <summary>
    /// 面域，保存围成它的曲线
    /// </summary>
    public class Region : Entity
    {
        public DBObjectCollection Curves { get; private set; }

        /// <summary>
        /// Returns one region holding the given curves without checking that they form closed
        /// loops; AutoCAD builds one region per closed loop.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves) => [new Region { Curves = curves }];
    }

    /// <summary>
    /// 三维实体，保存拉伸的面域、高度与角度
    /// </summary>
    public class Solid3d : Entity
    {
        public Region Profile { get; private set; }
        public double Height { get; private set; }
        public double TaperAngle { get; private set; }

        public void Extrude(Region region, double height, double taperAngle)
        {
            Profile = region;
            Height = height;
            TaperAngle = taperAngle;
        }
    }

    /// <summary>
    /// 块参照
    /// </summary>
    public class BlockReference : Entity
    {
        public Point3d Position { get; }
        public ObjectId BlockTableRecord { get; }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        /// <summary>
        /// 分解为块定义中各实体的副本
        /// </summary>
        public void Explode(DBObjectCollection entitySet)
        {
            // Copies are not moved by Position, unlike AutoCAD, which transforms exploded entities
            // by the reference's transform.
            var record = (BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead);
            foreach (ObjectId id in record)
            {
                entitySet.Add((DBObject)id.GetObject(OpenMode.ForRead).Clone());
            }
        }
    }

    /// <summary>
    /// 块表记录，按加入顺序保存实体
    /// </summary>
    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<ObjectId> entities = [];

        public string Name { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            var id = Own(entity);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// 块表
    /// </summary>
    public class BlockTable : DBObject
    {
        private readonly List<BlockTableRecord> records = [];

        public ObjectId this[string name] => records.First(r => r.Name == name).Id;

        public ObjectId Add(BlockTableRecord record)
        {
            records.Add(record);
            return Own(record);
        }
    }

    /// <summary>
    /// 字典
    /// </summary>
    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = [];

        public ObjectId SetAt(string searchKey, DBObject newValue) => entries[searchKey] = Own(newValue);

        public bool Contains(string searchKey) => entries.ContainsKey(searchKey);

        public ObjectId GetAt(string searchKey) => entries[searchKey];
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] values;

        public ResultBuffer(params TypedValue[] values)
        {
            this.values = values;
        }

        public TypedValue[] AsArray() => values.ToArray();
    }

    /// <summary>
    /// 事务：对象直接在内存中修改，提交与否都不撤销
    /// </summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);

        /// <summary>
        /// Does nothing; AutoCAD adds the object to the transaction so it is committed or aborted
        /// with it.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new();

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }
    }

    /// <summary>
    /// 图形数据库，含块表与模型空间；释放时替身中无事可做
    /// </summary>
    public class Database : IDisposable
    {
        private readonly BlockTable blockTable = new();

        /// <summary>
        /// Both arguments are ignored and only model space is created; AutoCAD builds default
        /// tables and layouts when buildDefaultDrawing is true.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blockTable.database = this;
            CurrentSpaceId = blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        public ObjectId BlockTableId => new(blockTable);

        public ObjectId CurrentSpaceId { get; }

        public TransactionManager TransactionManager { get; } = new();

        public void Dispose()
        {
        }

        /// <summary>
        /// 把给定实体的副本写入一个新数据库的模型空间
        /// </summary>
        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            // basePoint is ignored here; AutoCAD stores it as the new drawing's insertion base.
            var db = new Database(true, true);
            var modelSpace = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForWrite);
            foreach (var id in outObjIds)
            {
                modelSpace.AppendEntity((Entity)id.GetObject(OpenMode.ForRead).Clone());
            }
            return db;
        }

        /// <summary>
        /// 写出一个文本文件，每行是模型空间中一个实体的类型名
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            var modelSpace = (BlockTableRecord)CurrentSpaceId.GetObject(OpenMode.ForRead);
            // version is ignored, unlike AutoCAD, which writes the DWG format it names.
            File.WriteAllLines(fileName, modelSpace.Select(id => id.ObjectClass.DxfName));
        }
    }
}
