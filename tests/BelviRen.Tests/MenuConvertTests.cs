/*
 * Checks that MenuConvert and RibbonConvert read menus and ribbon tabs from an AcadConfig.xml in a
 * per-instance temp folder. It also checks that the AddMenu extension on AcadApplication builds a
 * pull-down menu from that data. MenuXml is a format string whose {0} is the top menu name. It
 * mixes a comment, plain items and a nested submenu to test that comments are skipped and order is
 * kept.
 */
using Autodesk.AutoCAD.Interop;
using SetAutoCADLib.MenuManager.Convert;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BelviRen.Tests
{
    public class MenuConvertTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("belviren-menu").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Xml(string body)
        {
            // Every call writes the same file name, so each call replaces the previous content.
            var path = Path.Combine(dir, "AcadConfig.xml");
            File.WriteAllText(path, $"<Config>{body}</Config>");
            return path;
        }

        private const string MenuXml = """
            <Menu Name="{0}">
              <!-- 注释不是菜单项 -->
              <MenuItem Name="面板" Command="ShowMainView" />
              <Menu Name="上传">
                <MenuItem Name="上传选中" Command="UploadSelect" />
                <MenuItem Name="上传当前" Command="UploadCurrentDrawing" />
              </Menu>
              <MenuItem Name="新建" Command="CreateNewDrawing" />
            </Menu>
            """;

        [Fact]
        public void GetXmlMenuAndRibbon_ReadTheFile()
        {
            var path = Xml(string.Format(MenuXml, "云排样") + """
                <Tab Name="云排样页" isactive="True">
                  <!-- 注释不是面板 -->
                  <Panel Name="图纸">
                    <!-- 注释不是按钮 -->
                    <Button Name="面板" Command="ShowMainView" />
                  </Panel>
                </Tab>
                """);

            var menu = MenuConvert.GetXmlMenu(path).Single();
            Assert.Equal("云排样", menu.Name);
            Assert.Equal(["面板", "上传", "新建"], menu.Items.Select(i => i.Name));
            // A submenu entry has no Command, so null is expected in its slot.
            Assert.Equal(["ShowMainView", null, "CreateNewDrawing"], menu.Items.Select(i => i.Command));
            Assert.Equal(["UploadSelect", "UploadCurrentDrawing"], menu.Items.ElementAt(1).Items.Select(i => i.Command));

            var tab = RibbonConvert.GetXmlRibbon(path).Single();
            Assert.Equal("云排样页", tab.Id);
            // The XML writes "isactive" here and "IsActive" below. The test expects both spellings
            // to be read, and a non-boolean value to throw FormatException.
            Assert.True(tab.IsActive);
            var button = tab.Panels.Single().Buttons.Single();
            Assert.Equal("图纸", tab.Panels.Single().Name);
            // No image attribute is given, so ImagePath is expected to be null.
            Assert.Equal(("面板", "ShowMainView", null), (button.Name, button.Command, button.ImagePath));

            Assert.Throws<FormatException>(() => RibbonConvert.GetXmlRibbon(Xml("""<Tab Name="a" IsActive="yes" />""")));
            // A missing file yields an empty result, not an exception.
            Assert.Empty(MenuConvert.GetXmlMenu(Path.Combine(dir, "none.xml")));
            Assert.Empty(RibbonConvert.GetXmlRibbon(Path.Combine(dir, "none.xml")));
        }

        [Fact]
        public void AddMenu_KeepsXmlOrder_AndAddsAMenuOnce()
        {
            var app = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            // A unique menu name keeps repeated runs in one AutoCAD session from matching an older
            // menu.
            var name = "云排样" + Guid.NewGuid().ToString("N");
            var path = Xml(string.Format(MenuXml, name));

            app.AddMenu(MenuConvert.GetXmlMenu(path));
            // The second call must not add a second copy to the menu bar, which the final Single
            // checks.
            app.AddMenu(MenuConvert.GetXmlMenu(path));

            var menu = app.MenuGroups.Item(0).Menus.Single(m => m.Name == name);
            Assert.Equal(["面板", "上传", "新建"], menu.Select(i => i.Label));
            // Each macro is the command plus a trailing space, which AutoCAD treats as Enter. The
            // submenu entry has no macro.
            Assert.Equal(["ShowMainView ", null, "CreateNewDrawing "], menu.Select(i => i.Macro));
            Assert.Equal(["UploadSelect ", "UploadCurrentDrawing "], menu.ElementAt(1).SubMenu.Select(i => i.Macro));
            Assert.Single(app.MenuBar, m => m == menu);
        }
    }
}
