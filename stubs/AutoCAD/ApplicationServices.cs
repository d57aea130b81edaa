// AutoCAD API 的替身：文档、文档管理器、命令行与应用程序，只含本项目调用的成员。
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);

    public class DocumentBeginCloseEventArgs : EventArgs
    {
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public string Name { get; }

        public SystemVariableChangedEventArgs(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// 文档锁，替身中不做任何事
    /// </summary>
    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 打开的图纸文档
    /// </summary>
    public class Document
    {
        internal Document(string name, Database database)
        {
            Name = name;
            Database = database;
        }

        public string Name { get; }

        public Database Database { get; }

        public Editor Editor { get; } = new();

        public TransactionManager TransactionManager => Database.TransactionManager;

        /// <summary>
        /// Never raised in this stub, unlike AutoCAD, which raises it when a document starts
        /// closing.
        /// </summary>
        public event DocumentBeginCloseEventHandler BeginDocumentClose;

        public DocumentLock LockDocument() => new();

        /// <summary>
        /// 没有命令行可执行，把字符串写到命令行窗口
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Editor.WriteMessage(command);
        }
    }

    /// <summary>
    /// 文档管理器，启动时有一个空图纸 Drawing1.dwg
    /// </summary>
    public class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> documents = [new Document("Drawing1.dwg", new Database(true, false))];

        public Document MdiActiveDocument { get; set; }

        internal DocumentCollection()
        {
            MdiActiveDocument = documents[0];
        }

        /// <summary>
        /// 为已有文件新建一个文档并激活它
        /// </summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            if (!File.Exists(fileName))
            {
                throw new Runtime.Exception("eFileNotFound");
            }
            // The file's content is not read and forReadOnly is ignored: the document gets a new
            // empty database, unlike AutoCAD, which loads the drawing.
            var doc = new Document(fileName, new Database(true, false));
            documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        public IEnumerator<Document> GetEnumerator() => documents.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// 应用程序
    /// </summary>
    public static class Application
    {
        public static object AcadApplication { get; } = new AcadApplication();

        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>
        /// Never raised in this stub; AutoCAD raises it whenever a system variable changes.
        /// </summary>
        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged;

        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);

        /// <summary>
        /// 没有宿主界面显示右键菜单，替身中不做任何事
        /// </summary>
        public static void AddDefaultContextMenuExtension(ContextMenuExtension extension)
        {
        }

        /// <summary>
        /// Empty, like the default-menu method; AutoCAD adds the menu to objects of the given
        /// class.
        /// </summary>
        public static void AddObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension extension)
        {
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new();

        /// <summary>
        /// 没有对话框可弹，写到当前文档的命令行
        /// </summary>
        public static void ShowAlertDialog(string message) => DocumentManager.MdiActiveDocument.Editor.WriteMessage(message);

        /// <summary>
        /// Ignores parent and persistSizeAndPosition and just shows the window; AutoCAD parents it
        /// to its main window and can restore its saved size and position.
        /// </summary>
        public static void ShowModelessWindow(IntPtr parent, System.Windows.Window formToShow, bool persistSizeAndPosition) => formToShow.Show();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Error,
        Cancel
    }

    /// <summary>
    /// 选择集
    /// </summary>
    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public int Count => ids.Length;

        public ObjectId[] GetObjectIds() => ids.ToArray();
    }

    public class SelectionFilter
    {
        public TypedValue[] Values { get; }

        public SelectionFilter(TypedValue[] values)
        {
            Values = values;
        }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    /// <summary>
    /// 命令行：没有人来选择，交互选择一律返回取消
    /// </summary>
    public class Editor
    {
        private ObjectId[] implied = [];

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            implied = selectedObjects;
        }

        public PromptSelectionResult SelectImplied() =>
            implied.Length == 0 ? new(PromptStatus.Error, null) : new(PromptStatus.OK, new SelectionSet(implied));

        public PromptSelectionResult GetSelection() => new(PromptStatus.Cancel, null);

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection();

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection();

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter) => GetSelection();

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }
    }
}
