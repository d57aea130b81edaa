/*
 * One menu entry: a command when Items is empty, otherwise a submenu. The debugger shows it as
 * Name-Command.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace SetAutoCADLib.MenuManager.Model
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class MenuItem
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public IEnumerable<MenuItem> Items { get; set; } = new List<MenuItem>();

        private string DebuggerDisplay => $"{Name}-{Command}";
    }
}
