/*
 * Handles drawing work for the active AutoCAD document: it gets selections, exports entities to
 * DWG files, builds block definitions, renders block thumbnails to PNG and opens drawings. It also
 * stores a single string in the block table's extension dictionary. CreateBlockBySelection and
 * CreateBlockByDocument share one path: they collect object ids, write them to a new DWG with
 * Wblock, build a block definition from the same ids with CreateBlock, and pass the new block id
 * to a caller callback such as CreatePicture. AddXrecordData, GetXrecordData and AddGuid all read
 * or write the one entry stored under SearchKey.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using BelviRen.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelviRen.CadService
{
    /// <summary>
    /// CAD操作
    /// </summary>
    public class CadOperation
    {
        public CadOperation()
        {
        }

        /// <summary>
        /// 选择实体对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public SelectionSet GetSelectionEx(TypedValue[] type = null)
        {
            // The pick-first set wins: if the user selected objects before the command, they are
            // returned unfiltered and no prompt is shown.
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            SelectionSet selectionSet = PickFirst();

            if (selectionSet != null)
            {
                return selectionSet;
            }
            // The filter is built even when type is null, but it is only passed to GetSelection
            // when a type array was supplied.
            SelectionFilter filter = new SelectionFilter(type);

            PromptSelectionResult res;
            if (type == null)
            {
                res = editor.GetSelection();
            }
            else
            {
                res = editor.GetSelection(filter);
            }

            // On cancel or an empty pick the result stays null, so callers must handle a null
            // selection set.
            if (res.Status == PromptStatus.OK)
            {
                selectionSet = res.Value;
            }
            return selectionSet;
        }

        /// <summary>
        /// 选择实体对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public SelectionSet GetSelectionEx(string message, TypedValue[] type = null)
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            SelectionSet selectionSet = PickFirst();

            if (selectionSet != null)
            {
                return selectionSet;
            }
            // Same flow as the overload above, but MessageForAdding sets the prompt text shown
            // while the user picks.
            SelectionFilter filter = new SelectionFilter(type);

            PromptSelectionResult res;
            PromptSelectionOptions op = new PromptSelectionOptions();
            op.MessageForAdding = message;
            if (type == null)
            {
                res = editor.GetSelection(op);
            }
            else
            {
                res = editor.GetSelection(op, filter);
            }

            if (res.Status == PromptStatus.OK)
            {
                selectionSet = res.Value;
            }
            return selectionSet;
        }

        private SelectionSet PickFirst()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            SelectionSet selectionSet = null;
            // SelectImplied returns the objects already selected in the editor, and its status is
            // not OK when nothing is preselected.
            PromptSelectionResult res = doc.Editor.SelectImplied();
            if (res.Status == PromptStatus.OK)
            {
                selectionSet = res.Value;
            }
            return selectionSet;
        }

        /// <summary>
        /// 添加图纸数据
        /// </summary>
        /// <param name="data"></param>
        public void AddXrecordData(Document doc, string data)
        {
            Database db = doc.Database;
            // The document is locked because the database is modified, and the method can run
            // outside a command context.
            using (doc.LockDocument())
            {
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    // The stored payload is one ASCII string, and GetXrecordData later reads only
                    // this first typed value.
                    ResultBuffer buf = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataAsciiString, data));
                    BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                    // The block table is opened for read and upgraded only when it has no
                    // extension dictionary yet, then downgraded again.
                    if (bt.ExtensionDictionary.IsNull)
                    {
                        bt.UpgradeOpen();
                        bt.CreateExtensionDictionary();
                        bt.DowngradeOpen();
                    }
                    DBDictionary dic = bt.ExtensionDictionary.GetObject(OpenMode.ForWrite) as DBDictionary;
                    Xrecord xrecord = new Xrecord();
                    xrecord.Data = buf;
                    // SetAt replaces any existing Xrecord under the same key, so repeated calls
                    // overwrite the stored string rather than adding more entries.
                    dic.SetAt(SearchKey, xrecord);
                    bt.Database.TransactionManager.AddNewlyCreatedDBObject(xrecord, true);
                    dic.DowngradeOpen();
                    trans.Commit();
                }
            }
        }

        public void AddXrecordData(string data)
        {
            AddXrecordData(Application.DocumentManager.MdiActiveDocument, data);
        }

        /// <summary>
        /// Write-once: the guid is stored only when no non-empty value exists under SearchKey, so
        /// an existing identifier in the drawing is kept.
        /// </summary>
        public void AddGuid(Document doc, string guid)
        {
            var ret = GetXrecordData(doc);
            if (string.IsNullOrEmpty(ret))
            {
                AddXrecordData(doc, guid);
            }
        }

        public string GetXrecordData(Document doc)
        {
            Database db = doc.Database;
            using (doc.LockDocument())
            {
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    var bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                    var dictId = bt.ExtensionDictionary;
                    // A drawing that never had data written has no extension dictionary, and in
                    // that case null is returned.
                    if (dictId.IsNull)
                    {
                        return null;
                    }
                    DBDictionary dic = dictId.GetObject(OpenMode.ForRead) as DBDictionary;
                    if (dic == null || !dic.Contains(SearchKey))
                    {
                        return null;
                    }
                    var xrecordId = dic.GetAt(SearchKey);
                    var xrecord = xrecordId.GetObject(OpenMode.ForRead) as Xrecord;
                    // Only the first value of the Xrecord is returned, as a string. The
                    // transaction ends without Commit, which is enough for a read-only lookup.
                    var ret = xrecord.Data.AsArray().FirstOrDefault().Value;
                    return ret.ToString();
                }
            }
        }

        /// <summary>
        /// 选图选件
        /// </summary>
        /// <param name="filePath"></param>
        public void CreateBlockBySelection(string filePath, Action<ObjectId> CreatePicture)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // The user is always prompted unless objects are preselected, and the selection is
                // not filtered by type.
                var sel = GetSelectionEx("选择要上传的图形");
                // GetSelectionIds throws when the selection is null or empty, so a cancelled
                // prompt ends the operation with an exception.
                ObjectIdCollection objectIds = GetSelectionIds(sel);
                // Wblock copies the selected objects into a new standalone database with base
                // point (0,0,0). That database is saved to filePath in the newest DWG format and
                // disposed at the end of the scope.
                using var selectionDb = doc.Database.Wblock(objectIds, new Point3d());
                selectionDb.SaveAs(filePath, DwgVersion.Newest);
                // A block definition is also built from the same ids in the current drawing, and
                // its id goes to the callback, for example to render a thumbnail.
                var blockId = CreateBlock(objectIds);
                CreatePicture(blockId);
            }
        }

        /// <summary>
        /// 保存整个图纸文档
        /// </summary>
        public void CreateBlockByDocument(string filePath, Action<ObjectId> CreatePicture)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // Takes every object in model space, whatever is currently selected, so the
                // exported file holds the whole drawing's model space content.
                var objectIds = GetDocumentEntityIds(doc);
                using var documentDb = doc.Database.Wblock(objectIds, new Point3d());
                documentDb.SaveAs(filePath, DwgVersion.Newest);
                var blockId = CreateBlock(objectIds);
                CreatePicture(blockId);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Renders a 300×300 thumbnail of the block definition on a black background and writes it
        /// as PNG. If no bitmap handle is produced, the method returns without creating a file.
        /// </summary>
        public void CreatePicture(ObjectId blockId, string picturePath)
        {
            //图块缩略图
            var hBmp = Utils.GetBlockImage(blockId, 300, 300, Autodesk.AutoCAD.Colors.Color.FromColor(System.Drawing.Color.Black));
            if (hBmp == IntPtr.Zero)
            {
                return;
            }
            var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                            hBmp,
                            IntPtr.Zero,
                          System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // The bitmap source holds its own copy, so the GDI bitmap is released here.
            DeleteObject(hBmp);

            //保存为png
            var pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            // FileMode.Create overwrites any existing file at picturePath.
            using (var stream = new System.IO.FileStream(picturePath, System.IO.FileMode.Create))
            {
                pngBitmapEncoder.Save(stream);
            }
        }

        /// <summary>
        /// 获取选择集Ids
        /// </summary>
        /// <param name="sel"></param>
        /// <returns></returns>
        private ObjectIdCollection GetSelectionIds(SelectionSet sel)
        {
            if (sel == null || sel.Count <= 0)
            {
                throw new Exception("选择集无内容,无法创建数据");
            }
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // The ids are copied into an ObjectIdCollection because Wblock and CreateBlock take
            // that type rather than a SelectionSet.
            ObjectIdCollection Ids = new ObjectIdCollection();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (var id in sel.GetObjectIds())
                {
                    Ids.Add(id);
                }
                trans.Commit();
                return Ids;
            }
        }

        /// <summary>
        /// 获取文档实体Ids
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private ObjectIdCollection GetDocumentEntityIds(Document doc)
        {
            Database db = doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var modelSpace = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                ObjectIdCollection Ids = new ObjectIdCollection();
                // Iterating a BlockTableRecord yields the ObjectId of each entity it owns.
                foreach (ObjectId id in modelSpace)
                {
                    Ids.Add(id);
                }
                return Ids;
            }
        }

        /// <summary>
        /// 创建图块
        /// </summary>
        /// <returns></returns>
        public ObjectId GetBlockId(Document doc)
        {
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    var bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var modelSpace = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    ObjectIdCollection Ids = new ObjectIdCollection();
                    foreach (ObjectId id in modelSpace)
                    {
                        Ids.Add(id);
                    }
                    trans.Commit();
                    trans.Dispose();
                    return CreateBlock(Ids);
                }
            }
        }

        /// <summary>
        /// 创建图块
        /// </summary>
        /// <returns></returns>
        public ObjectId CreateBlock(ObjectIdCollection ids)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var currentSpace = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                    BlockTableRecord recBlk = new BlockTableRecord();

                    foreach (ObjectId id in ids)
                    {
                        // Entities are opened for write even though only clones are added to the
                        // new block; the originals are not edited.
                        Entity entity = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                        BlockReference refblock = entity as BlockReference;
                        if (refblock != null)
                        {
                            // Exploding yields new entities that are not in the database. Each one
                            // is cloned into the block, and the exploded temporary is then
                            // disposed, since nothing else owns it.
                            var entities = GetBlockEntity(refblock);
                            foreach (var item in entities)
                            {
                                var clone = item.Clone() as Entity;
                                recBlk.AppendEntity(clone);
                                item.Dispose();
                            }
                        }
                        else
                        {
                            // Cloning keeps the source entity in its current owner. The clone has
                            // no database id until the new record is added to the block table.
                            Entity dbObj = entity.Clone() as Entity;
                            recBlk.AppendEntity(dbObj);
                        }
                    }
                    // The record is added to the block table only after all entities are appended,
                    // and AddNewlyCreatedDBObject then makes the transaction own it, so it is
                    // saved on Commit.
                    bt.UpgradeOpen();
                    bt.Add(recBlk);
                    bt.DowngradeOpen();

                    trans.AddNewlyCreatedDBObject(recBlk, true);
                    trans.Commit();
                    // The id is valid here because Add gave the record an id in the database.
                    return recBlk.Id;
                }
            }
        }

        /// <summary>
        /// Recursively explodes a block reference into leaf entities. For example, a reference
        /// containing a line and a nested reference containing two circles yields three entities.
        /// </summary>
        private List<Entity> GetBlockEntity(BlockReference refblock)
        {
            List<Entity> entities = new List<Entity>();
            DBObjectCollection objects = new DBObjectCollection();
            // Explode leaves the reference in the drawing and fills objects with new non-resident
            // copies. The caller owns the returned entities and must dispose them.
            refblock.Explode(objects);
            foreach (var item in objects)
            {
                BlockReference nestedBlock = item as BlockReference;
                if (nestedBlock != null)
                {
                    entities.AddRange(GetBlockEntity(nestedBlock));
                    // Nested references are only stepping stones, so each is disposed once its
                    // contents have been collected.
                    nestedBlock.Dispose();
                }
                else
                {
                    // Exploded objects that are not entities are dropped.
                    Entity entity = item as Entity;
                    if (entity != null)
                    {
                        entities.Add(entity);
                    }
                }
            }
            return entities;
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="OnClose"></param>
        public void OpenFile(string filePath, DocumentBeginCloseEventHandler OnClose)
        {
            // A missing path throws before any document state changes.
            if (!System.IO.File.Exists(filePath))
            {
                throw new Exception(filePath + ",该文件不存在");
            }
            //文件打开且处于激活状态
            if (FileTool.IsOpened(filePath))
            {
                Application.ShowAlertDialog("该文件已被打开");
                // Finds the already open document by exact string comparison of its Name with
                // filePath. If no name matches, the loop ends and the file is opened again below.
                foreach (Document doc in Application.DocumentManager)
                {
                    if (doc.Name == filePath)
                    {
                        using (doc.LockDocument())
                        {
                            Application.DocumentManager.MdiActiveDocument = doc;
                            // The close handler is attached to the existing document as well, so
                            // the caller is told when it closes in either case.
                            doc.BeginDocumentClose += OnClose;
                            return;
                        }
                    }
                }
            }
            // The second argument false opens the drawing for editing, not read-only.
            var newdoc = Application.DocumentManager.Open(filePath, false);
            using (newdoc.LockDocument())
            {
                newdoc.BeginDocumentClose += OnClose;
                Application.DocumentManager.MdiActiveDocument = newdoc;
            }
        }

        /// <summary>
        /// Same as the overload above, but with no close handler attached.
        /// </summary>
        public void OpenFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new Exception(filePath + ",该文件不存在");
            }
            //文件打开且处于激活状态
            if (FileTool.IsOpened(filePath))
            {
                Application.ShowAlertDialog("该文件已被打开");
                foreach (Document doc in Application.DocumentManager)
                {
                    if (doc.Name == filePath)
                    {
                        using (doc.LockDocument())
                        {
                            Application.DocumentManager.MdiActiveDocument = doc;
                            return;
                        }
                    }
                }
            }
            var newdoc = Application.DocumentManager.Open(filePath, false);
            using (newdoc.LockDocument())
            {
                Application.DocumentManager.MdiActiveDocument = newdoc;
            }
        }

        public void OpenFile(string filePath, string guid, DocumentBeginCloseEventHandler OnClose)
        {
            // Relies on the target document being active after OpenFile, since AddGuid is applied
            // to MdiActiveDocument.
            OpenFile(filePath, OnClose);
            AddGuid(Application.DocumentManager.MdiActiveDocument, guid);
        }

        /// <summary>
        /// 图纸功能的key
        /// </summary>
        private static string SearchKey = "BelviRen";
    }
}
