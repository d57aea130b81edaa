// AutoCAD API 的替身：菜单（Interop）、右键菜单与功能区，只含本项目调用的成员。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>
    /// AutoCAD 应用程序的 COM 对象：一个菜单组与菜单栏
    /// </summary>
    public class AcadApplication
    {
        public AcadMenuGroups MenuGroups { get; }

        public AcadMenuBar MenuBar { get; } = new();

        public AcadApplication()
        {
            MenuGroups = new AcadMenuGroups(new AcadMenuGroup(new AcadPopupMenus(this)));
        }
    }

    public class AcadMenuGroups
    {
        private readonly List<AcadMenuGroup> groups;

        internal AcadMenuGroups(params AcadMenuGroup[] groups)
        {
            this.groups = [.. groups];
        }

        public AcadMenuGroup Item(int index) => groups[index];
    }

    public class AcadMenuGroup
    {
        internal AcadMenuGroup(AcadPopupMenus menus)
        {
            Menus = menus;
        }

        public AcadPopupMenus Menus { get; }
    }

    /// <summary>
    /// 菜单组中的下拉菜单
    /// </summary>
    public class AcadPopupMenus : IEnumerable<AcadPopupMenu>
    {
        private readonly AcadApplication app;
        private readonly List<AcadPopupMenu> menus = [];

        internal AcadPopupMenus(AcadApplication app)
        {
            this.app = app;
        }

        public AcadPopupMenu Add(string menuName)
        {
            var menu = new AcadPopupMenu(app, menuName);
            menus.Add(menu);
            return menu;
        }

        public IEnumerator<AcadPopupMenu> GetEnumerator() => menus.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// 菜单栏上的菜单
    /// </summary>
    public class AcadMenuBar : IEnumerable<AcadPopupMenu>
    {
        internal readonly List<AcadPopupMenu> menus = [];

        public int Count => menus.Count;

        public IEnumerator<AcadPopupMenu> GetEnumerator() => menus.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AcadPopupMenuItem
    {
        internal AcadPopupMenuItem(string label, string macro, AcadPopupMenu subMenu)
        {
            Label = label;
            Macro = macro;
            SubMenu = subMenu;
        }

        public string Label { get; }
        public string Macro { get; }
        public AcadPopupMenu SubMenu { get; }
    }

    /// <summary>
    /// 下拉菜单：新项插在给定序号之前，序号大于项数时加在末尾
    /// </summary>
    public class AcadPopupMenu : IEnumerable<AcadPopupMenuItem>
    {
        private readonly AcadApplication app;
        private readonly List<AcadPopupMenuItem> items = [];

        internal AcadPopupMenu(AcadApplication app, string name)
        {
            this.app = app;
            Name = name;
        }

        public string Name { get; }

        public int Count => items.Count;

        public AcadPopupMenuItem AddMenuItem(int index, string label, string macro) => Insert(index, new AcadPopupMenuItem(label, macro, null));

        public AcadPopupMenu AddSubMenu(int index, string label) => Insert(index, new AcadPopupMenuItem(label, null, new AcadPopupMenu(app, label))).SubMenu;

        public void InsertInMenuBar(int index) => app.MenuBar.menus.Insert(Math.Min(index, app.MenuBar.Count), this);

        private AcadPopupMenuItem Insert(int index, AcadPopupMenuItem item)
        {
            items.Insert(Math.Min(index, items.Count), item);
            return item;
        }

        public IEnumerator<AcadPopupMenuItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// 右键菜单项
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string value)
        {
            Text = value;
        }

        public string Text { get; }

        /// <summary>
        /// Nothing in this stub raises Click. In AutoCAD the event fires when the user picks the
        /// item from the right-click menu.
        /// </summary>
        public event EventHandler Click;
    }

    /// <summary>
    /// 右键菜单扩展
    /// </summary>
    public class ContextMenuExtension
    {
        public string Title { get; set; }

        public List<MenuItem> MenuItems { get; } = [];
    }
}

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    public class RibbonItemEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 功能区管理器：没有宿主界面，Ribbon 为空，事件不会触发
    /// </summary>
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; set; }

        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = [];
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = [];
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public ObservableCollection<RibbonItem> Items { get; } = [];
    }

    public class RibbonItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowText { get; set; }
        public RibbonItemSize Size { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }
        public Orientation Orientation { get; set; }
    }
}
