/*
 * Top-level pull-down menu: its bar title and its item tree, which is empty by default.
 */
using System.Collections.Generic;

namespace SetAutoCADLib.MenuManager.Model
{
    public class Menu
    {
        public string Name { get; set; }
        public IEnumerable<MenuItem> Items { get; set; } = new List<MenuItem>();
    }
}
