/*
 * Exercises CadOperation against live AutoCAD drawings. Each test first saves an empty DWG and
 * opens it through OpenFile, so later calls act on the active document. The tests then check
 * xrecord tagging, block creation that flattens nested references, block export from the current
 * selection, and the missing-file error. The TempDb field points SystemConfig.AppData into a temp
 * folder and supplies the folder the drawings are saved in. Dispose deletes that folder and
 * everything in it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BelviRen.CadService;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelviRen.Tests
{
    public class CadOperationTests : IDisposable
    {
        /// <summary>
        /// Built once per test instance. Its constructor also redirects SystemConfig.AppData into
        /// the new temp folder.
        /// </summary>
        private readonly TempDb temp = new();
        private readonly CadOperation cad = new();

        public void Dispose() => temp.Dispose();

        /// <summary>
        /// 新建一个空图纸文件，经 CadOperation.OpenFile 打开为当前文档
        /// </summary>
        private Document OpenFreshDrawing()
        {
            // A Guid file name keeps every drawing path unique, even when one test opens several.
            var path = Path.Combine(temp.Dir, Guid.NewGuid() + ".dwg");
            // Builds a default drawing with no document behind it and saves it first, because
            // OpenFile takes a path.
            new Database(true, true).SaveAs(path, DwgVersion.Newest);
            cad.OpenFile(path);
            // Later calls depend on MdiActiveDocument, so the test confirms OpenFile made the new
            // file the active document.
            Assert.Equal(path, Application.DocumentManager.MdiActiveDocument.Name);
            return Application.DocumentManager.MdiActiveDocument;
        }

        private static ObjectId Append(BlockTableRecord record, Entity entity) => record.AppendEntity(entity);

        /// <summary>
        /// Opens the current space for write again on every call. In these new drawings that space
        /// is model space.
        /// </summary>
        private static BlockTableRecord ModelSpace(Database db) => (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForWrite);

        /// <summary>
        /// 块定义，内容为给定实体
        /// </summary>
        private static ObjectId Block(Database db, params Entity[] entities)
        {
            // The record stays unnamed. Its entities are appended before it joins the block table,
            // and the returned id is what a BlockReference needs.
            var record = new BlockTableRecord();
            foreach (var entity in entities)
            {
                record.AppendEntity(entity);
            }
            return ((BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite)).Add(record);
        }

        [Fact]
        public void XrecordTag_IsAddedKeptByAddGuid_AndOverwritten()
        {
            var doc = OpenFreshDrawing();
            // A new drawing has no tag yet, so reading it returns null.
            Assert.Null(cad.GetXrecordData(doc));

            cad.AddXrecordData(doc, "12");
            Assert.Equal("12", cad.GetXrecordData(doc));
            // AddGuid must not replace a tag that is already there.
            cad.AddGuid(doc, "99");
            Assert.Equal("12", cad.GetXrecordData(doc));
            // The overload without a document is expected to write to the active drawing, which
            // here is doc.
            cad.AddXrecordData("34");
            Assert.Equal("34", cad.GetXrecordData(doc));
        }

        [Fact]
        public void CreateBlock_ExplodesNestedReferences()
        {
            var db = OpenFreshDrawing().Database;
            var inner = Block(db, new Arc(new Point3d(), 5, 0, Math.PI));
            // Two levels of nesting: the outer block holds a line plus a reference to the inner
            // block, whose only entity is an arc.
            var outer = Block(db, new Line(new Point3d(), new Point3d(1, 0, 0)), new BlockReference(new Point3d(), inner));
            var ids = new ObjectIdCollection
            {
                Append(ModelSpace(db), new Line(new Point3d(), new Point3d(0, 1, 0))),
                Append(ModelSpace(db), new BlockReference(new Point3d(), outer))
            };

            var block = (BlockTableRecord)cad.CreateBlock(ids).GetObject(OpenMode.ForRead);
            // Expected order: the model-space line, then the outer block's line, then the arc from
            // the exploded inner reference. No BLOCKREFERENCE entry is left.
            Assert.Equal(["LINE", "LINE", "ARC"], block.Select(id => id.ObjectClass.DxfName));
            // The source line and reference stay in model space; the block receives new entities.
            Assert.Equal(2, ModelSpace(db).Count());
        }

        [Fact]
        public void CreateBlockBySelection_NeedsASelection_ThenWritesFileAndBlock()
        {
            var doc = OpenFreshDrawing();
            var path = Path.Combine(temp.Dir, "part.dwg");
            // With nothing selected, a plain Exception is expected and no file is written.
            var error = Assert.Throws<Exception>(() => cad.CreateBlockBySelection(path, id => { }));
            Assert.Equal("选择集无内容,无法创建数据", error.Message);
            Assert.False(File.Exists(path));

            var line = Append(ModelSpace(doc.Database), new Line(new Point3d(), new Point3d(2, 2, 0)));
            var arc = Append(ModelSpace(doc.Database), new Arc(new Point3d(), 1, 0, 1));
            Append(ModelSpace(doc.Database), new Line(new Point3d(), new Point3d(3, 0, 0)));
            // Only the line and the arc are selected; the third line must stay out of the result.
            doc.Editor.SetImpliedSelection([line, arc]);
            ObjectId blockId = default;
            cad.CreateBlockBySelection(path, id => blockId = id);

            // The file is expected to hold one DXF name per selected entity, in selection order.
            // The callback is expected to receive the new block's id.
            Assert.Equal(["LINE", "ARC"], File.ReadAllLines(path));
            Assert.Equal(["LINE", "ARC"], ((BlockTableRecord)blockId.GetObject(OpenMode.ForRead)).Select(id => id.ObjectClass.DxfName));
        }

        [Fact]
        public void OpenFile_MissingFileThrows()
        {
            var path = Path.Combine(temp.Dir, "missing.dwg");
            var error = Assert.Throws<Exception>(() => cad.OpenFile(path));
            // The message is the path followed by a fixed suffix.
            Assert.Equal(path + ",该文件不存在", error.Message);
        }
    }
}
