/*
 * Persists drawing records (DbDrawing) through SqlSugar, creating the table on construction.
 * API-side DrawingModel objects are mapped to DbDrawing with State 0 and IsCloud true and passed
 * to the matching upsert. A single model goes through a lookup-by-Id insert or update, while a
 * collection goes through one bulk Storageable call. Deletes and queries work by Id, JobId or a
 * name substring, and every method but the constructor runs under this instance's dbLock, which
 * nested calls re-enter on the same thread. Write methods return true only when at least one row
 * is affected.
 */
using BelviRen.Config;
using BelviRen.Model.ApiModdel;
using BelviRen.Model.DbModel;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviRen.DBService
{
    /// <summary>
    /// 图纸的数据库类
    /// </summary>
    public class DbDrawingService
    {
        private readonly ISqlSugarClient db;
        private object dbLock = new object();

        public DbDrawingService(ISqlSugarClient sqlSugarClient)
        {
            sqlSugarClient.CodeFirst.InitTables(typeof(DbDrawing));
            this.db= sqlSugarClient;
        }

        /// <summary>
        /// 更新集合图纸状态
        /// </summary>
        /// <param name="drawings"></param>
        /// <returns></returns>
        public bool UpdateDrawingList(List<DbDrawing> drawings)
        {
            lock (dbLock)
            {
                // Update only, matched by primary key; null and default-valued properties are
                // skipped, and drawings with no existing row are not added and count for nothing.
                var r = db.Updateable(drawings).IgnoreColumns(true, false, true).ExecuteCommand();
                if (r <= 0) return false;
                return true;
            }
        }

        /// <summary>
        /// 更新或插入路径,存在更新，不存在插入
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool UpdateOrInsertDrawing(DrawingModel model)
        {
            lock (dbLock)
            {
          
                // Unlike the collection overload, IsHandled is not set here, and on the update
                // path the default-valued State of 0 is among the columns left unwritten.
                var drawing = new DbDrawing()
                {
                    Id = model.Guid,
                    JobId = model.JobID,
                    Name = model.Name,
                    FilePath = model.FileSavePath,
                    HashCode = model.Hash,
                    State = 0,
                    IsCloud = true
                };
                return UpdateOrInsertDrawing(drawing);
            }
        }

        /// <summary>
        /// 更新或插入路径,存在更新，不存在插入
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool UpdateOrInsertDrawing(IEnumerable< DrawingModel > models)
        {
            lock (dbLock)
            {
                var items = new List<DbDrawing>();
                foreach (var model in models)
                {     
                    // The integer HandleStatus from the model is cast straight to the HandleStatus
                    // enum, with no range check.
                    var drawing = new DbDrawing()
                    {
                        Id = model.Guid,
                        JobId = model.JobID,
                        Name = model.Name,
                        FilePath = model.FileSavePath,
                        HashCode = model.Hash,
                        State = 0,
                        IsCloud = true,
                        IsHandled=(HandleStatus)model.HandleStatus
                    };
                    items.Add(drawing);
                }
              
                // Hands the whole batch to one Storageable call instead of doing one lookup per
                // drawing.
                return UpdateOrInsertDrawing(items);
            }
        }


        /// <summary>
        /// 更新或插入路径,存在更新，不存在插入
        /// </summary>
        /// <param name="drawings"></param>
        /// <returns></returns>
        public bool UpdateOrInsertDrawing(List<DbDrawing> drawings)
        {
            lock (dbLock)
            {
                // Storageable decides insert versus update per row by primary key and runs both in
                // one call.
                var r = db.Storageable(drawings).ExecuteCommand();
                if (r <= 0) return false;
                return true;
            }
        }

        /// <summary>
        /// 更新或插入路径,存在更新，不存在插入
        /// </summary>
        /// <param name="drawing"></param>
        /// <returns></returns>
        public bool UpdateOrInsertDrawing(DbDrawing drawing)
        {
            lock (dbLock)
            {

                // Finds an existing row by Id to choose insert or update; the update skips null
                // and default-valued properties, as in UpdateDrawingList.
                var r = db.Queryable<DbDrawing>().First(e => e.Id == drawing.Id);
                int res = -1;
                if (r == null)
                {
                    res = db.Insertable(drawing).ExecuteCommand();
                }
                else
                {
                    res = db.Updateable(drawing).IgnoreColumns(true, false, true).ExecuteCommand();
                }

                if (res <= 0) return false;
                return true;
            }
        }

        /// <summary>
        /// 删除图纸信息
        /// </summary>
        public bool DeleteDrawing(string guid)
        {
            lock (dbLock)
            {
                // guid is passed as the primary-key value; no match yields zero rows and false.
                int i = db.Deleteable<DbDrawing>(guid).ExecuteCommand();

                if (i <= 0) return false;
                return true;
            }


        }

        public bool DeleteDrawing(List<string> guids)
        {
            lock (dbLock)
            {
                // Deletes every listed key in one statement; returns true if at least one was
                // found.
                var i = db.Deleteable<DbDrawing>(guids).ExecuteCommand();
                if (i <= 0) return false;
                return true;
            }


        }

        public List<DbDrawing> GetDrawingsByJobId(int jobId)
        {
            lock (dbLock)
            {
                return db.Queryable<DbDrawing>().Where(e => e.JobId == jobId).ToList();
            }




        }

        public List<DbDrawing> GetDrawingsByJobId(string jobId)
        {
            lock (dbLock)
            {
                // Convert.ToInt32 turns null into 0 and throws FormatException for non-numeric
                // text such as abc; the nested call re-enters the same lock.
                return GetDrawingsByJobId(Convert.ToInt32(jobId));
            }




        }

        public DbDrawing GetDrawingByGuid(string guid)
        {
            lock (dbLock)
            {
                return db.Queryable<DbDrawing>().First(e => e.Id == guid);
            }




        }

        public List<DbDrawing> GetDrawingsByName(string name)
        {
            lock (dbLock)
            {
                // Substring match on Name, not an exact lookup.
                return db.Queryable<DbDrawing>().Where(e => e.Name.Contains(name)).ToList();
            }

        }

        public Dictionary<string, List<DbDrawing>> GetAllDrawingGroupByJobId()
        {
            lock (dbLock)
            {
                var ds = db.Queryable<DbDrawing>().ToList();
                // Loads the whole table, then groups in memory by JobId converted to text; for
                // example, drawings with JobId 12 land under the key "12".
                return ds.GroupBy(e => e.JobId).ToDictionary(g => g.Key.ToString(), g => g.ToList());
            }

        }
    }

}
