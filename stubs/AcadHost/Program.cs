// AutoCAD 程序的替身：像 NETLOAD 一样加载 BelviRen.Entry 插件，再像命令行一样从标准输入逐行读命令名，在 stubs/AutoCAD 的 API 替身上运行。
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using BelviRen.Entry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace AcadHost
{
    /// <summary>
    /// 替 AutoCAD 加载插件并执行输入的命令
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 像 AutoCAD 一样，每个文档一个命令类实例并重复使用
        /// </summary>
        private static readonly Dictionary<Document, AddinEntry> entries = [];

        [STAThread]
        public static void Main()
        {
            // 像 NETLOAD 一样：找到实现 IExtensionApplication 的类，创建它并调用 Initialize
            var type = typeof(AddinEntry).Assembly.GetTypes().First(t => typeof(IExtensionApplication).IsAssignableFrom(t));
            var extension = (IExtensionApplication)Activator.CreateInstance(type, true);
            extension.Initialize();

            // Initialize 创建了 WPF 应用程序，命令在后台线程读入，在它的调度线程上运行
            var app = System.Windows.Application.Current;
            new Thread(() => ReadCommands(app)) { IsBackground = true }.Start();
            app.Run();
        }

        /// <summary>
        /// 每行一个命令名，输入结束时关闭 WPF 应用程序
        /// </summary>
        private static void ReadCommands(System.Windows.Application app)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var name = line.Trim();
                var method = typeof(AddinEntry).GetMethods().FirstOrDefault(m => string.Equals(m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, name, StringComparison.OrdinalIgnoreCase));
                if (method == null)
                {
                    Console.WriteLine($"未知命令：{name}");
                    continue;
                }
                app.Dispatcher.Invoke(() => Run(method));
            }
            app.Dispatcher.Invoke(() => app.Shutdown());
        }

        /// <summary>
        /// 用当前文档的命令类实例运行命令，未捕获的异常像 AutoCAD 一样报告后继续
        /// </summary>
        private static void Run(MethodInfo method)
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                if (!entries.TryGetValue(doc, out var entry))
                {
                    entry = new AddinEntry();
                    entries[doc] = entry;
                }
                method.Invoke(entry, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.Message);
            }
        }
    }
}
