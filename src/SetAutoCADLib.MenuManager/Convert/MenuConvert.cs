/*
 * Reads menu definitions from an XML file into Menu and MenuItem models, then builds them as
 * AutoCAD pull-down menus through the COM application object. GetXmlMenu and RecursionGetMenuItems
 * produce the model tree, and AddMenu walks it to create popups in the first menu group and put
 * them on the menu bar. A menu whose name already exists there is not rebuilt, so repeated calls
 * add no duplicate items.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using SetAutoCADLib.MenuManager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace SetAutoCADLib.MenuManager.Convert
{
    public static class MenuConvert
    {
        /// <summary>
        /// Matching is by exact, case-sensitive name against the popups of the first menu group
        /// only. On a match, the existing popup keeps its items and is only put on the menu bar if
        /// needed.
        /// </summary>
        public static void AddMenu(this AcadApplication app, Model.Menu menu)
        {
            var exist = false;
            AcadPopupMenus menus = app.MenuGroups.Item(0).Menus;

            foreach (AcadPopupMenu item in menus)
            {
                if (item.Name == menu.Name)
                {
                    DisplayMenu(item, app);
                    exist = true;
                    break;
                }
            }
            if (exist)
                return;

            // A new popup has Count 0, so three top-level items land at positions 0, 1 and 2.
            var myMenu = menus.Add(menu.Name);
            // Items are inserted from this index on, one after another, so they keep the XML's order.
            AddMenuItem(menu.Items, myMenu, myMenu.Count);
            DisplayMenu(myMenu, app);
        }

        public static void AddMenu(this AcadApplication app, IEnumerable<Model.Menu> menus)
        {
            foreach (var menu in menus)
                app.AddMenu(menu);
        }

        /// <summary>
        /// Checks the menu bar for this popup by comparing references. If it is missing, the popup
        /// is appended at index MenuBar.Count, after the last bar entry.
        /// </summary>
        private static void DisplayMenu(AcadPopupMenu myMenu, AcadApplication app)
        {
            bool pop = false;
            foreach (AcadPopupMenu item in app.MenuBar)
            {
                if (item == myMenu)
                {
                    pop = true;
                    break;
                }
            }

            if (!pop)
                myMenu.InsertInMenuBar(app.MenuBar.Count);
        }

        /// <summary>
        /// An item with no children becomes a command entry whose macro is its Command plus a
        /// trailing space, which ends the command as Enter would. An item with children becomes a
        /// submenu that is filled recursively. menuIndex is a parameter, so each level counts its
        /// own positions.
        /// </summary>
        private static void AddMenuItem(IEnumerable<Model.MenuItem> items, AcadPopupMenu myMenu, int menuIndex)
        {
            foreach (var m in items)
            {
                if (m.Items.Count() == 0)
                    myMenu.AddMenuItem(menuIndex++, m.Name, m.Command + " ");
                else
                {
                    AcadPopupMenu submenu = myMenu.AddSubMenu(menuIndex++, m.Name);

                    // Submenu items start at the submenu's own count.
                    AddMenuItem(m.Items, submenu, submenu.Count);
                }
            }
        }

        /// <summary>
        /// Only direct children of the root named exactly Menu become menus. A missing file returns
        /// an empty list, and malformed XML makes LoadXml throw XmlException.
        /// </summary>
        public static List<Model.Menu> GetXmlMenu(string filePath)
        {
            var res = new List<Model.Menu>();
            var xmlFile = new XmlDocument();
            if (!File.Exists(filePath))
                return res;

            var xmlStr = File.ReadAllText(filePath, Encoding.UTF8);
            xmlFile.LoadXml(xmlStr);
            var menuNodes = xmlFile.DocumentElement.SelectNodes("Menu");
            if (menuNodes.Count == 0)
                return res;
            foreach (XmlNode menu in menuNodes)
            {
                var localMenu = new Model.Menu();
                localMenu.Name = GetMenuName(menu.Attributes);
                localMenu.Items = RecursionGetMenuItems(menu.ChildNodes);
                res.Add(localMenu);
            }
            return res;
        }

        /// <summary>
        /// Every child element becomes an item; comments and text are skipped. Attributes are
        /// matched case-insensitively to MenuItem properties and assigned as strings; unmatched
        /// attributes are ignored.
        /// </summary>
        private static List<Model.MenuItem> RecursionGetMenuItems(XmlNodeList childNodes)
        {
            var type = typeof(Model.MenuItem);
            var items = new List<Model.MenuItem>();
            foreach (XmlNode item in childNodes.OfType<XmlElement>())
            {
                var menuItem = new Model.MenuItem();
                foreach (XmlAttribute attr in item.Attributes)
                {
                    var propertyInfo = type.GetProperties().FirstOrDefault(e => e.Name.ToLower() == attr.Name.ToLower());
                    propertyInfo?.SetValue(menuItem, attr.InnerText);
                }
                // Only elements named exactly Menu get children; any other element keeps the empty
                // list, so AddMenuItem treats it as a command.
                if (item.Name == "Menu")
                    menuItem.Items = RecursionGetMenuItems(item.ChildNodes);
                items.Add(menuItem);
            }
            return items;
        }

        /// <summary>
        /// Returns the first attribute named "name" in any letter case, or null if there is none.
        /// </summary>
        private static string GetMenuName(XmlAttributeCollection attrs)
        {
            foreach (XmlAttribute attr in attrs)
            {
                if (attr.Name.ToLower() == "name")
                    return attr.InnerText;
            }
            return null;
        }
    }
}
