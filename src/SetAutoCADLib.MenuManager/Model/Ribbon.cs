/*
 * Ribbon models filled by RibbonConvert: tabs hold panels, panels hold buttons, and a button's
 * Command is sent to AutoCAD on click. Panels and Buttons stay null until parsing assigns them.
 */
using System.Collections.Generic;

namespace SetAutoCADLib.MenuManager.Model
{
    public class Tab
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; } = false;
        public IEnumerable<Panel> Panels { get; set; }
    }

    public class Panel
    {
        public string Name { get; set; }
        public IEnumerable<Button> Buttons { get; set; }
    }

    public class Button
    {
        public string Name { get; set; }
        public string ImagePath { get; set; }

        public string Command { get; set; }
    }
}
