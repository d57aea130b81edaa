/*
 * Builds AutoCAD ribbon UI from the Tab, Panel and Button models. Each tab becomes a RibbonTab,
 * each panel a RibbonPanel with its own source, and each button a large RibbonButton whose click
 * runs its Command through RibbonCommandHandler. Button images load from this assembly's Resources
 * folder by pack URI. A shared placeholder is used when the resource cannot be opened.
 */
using Autodesk.Windows;
using SetAutoCADLib.MenuManager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SetAutoCADLib.MenuManager.Convert
{
    public static class RibbonExtend
    {
        /// <summary>
        /// Pack URI prefix for resources compiled into this assembly. A button's ImagePath is
        /// appended to it, so "save.png" resolves to Resources/save.png.
        /// </summary>
        private static string ResourcePath = @"pack://application:,,,/SetAutoCADLib.MenuManager;component/Resources/";
        public static BitmapImage NopicImage = new BitmapImage(new Uri(ResourcePath + "noPic.png"));
        public static string dllpath = Assembly.GetExecutingAssembly().Location;
        public static string dllFolder = Path.GetDirectoryName(dllpath);

        /// <summary>
        /// Skips any model tab whose Name equals an existing RibbonTab's Name, so repeated calls
        /// don't add duplicates. The single-tab overload below does no such check.
        /// </summary>
        public static void AddTab(this RibbonControl control, List<Model.Tab> tabs)
        {
            foreach (var tab in tabs)
            {
                var exist = false;
                foreach (RibbonTab currentTab in control.Tabs)
                {
                    if (currentTab.Name == tab.Name)
                    {
                        exist = true;
                        break;
                    }
                }

                if (!exist)
                    AddTab(control, tab);
            }
        }

        public static void AddTab(this RibbonControl control, Tab tab)
        {
            RibbonTab localTab = new RibbonTab();
            localTab.Title = tab.Name;
            localTab.Name = tab.Name;
            localTab.Id = tab.Id;

            foreach (var panel in tab.Panels)
                AddPanel(localTab, panel);

            control.Tabs.Add(localTab);
            // IsActive is assigned only after the tab is in control.Tabs.
            localTab.IsActive = tab.IsActive;
        }

        public static void AddPanel(this RibbonTab tab, Model.Panel panel)
        {
            var localPanel = new RibbonPanel();
            var localSource = new RibbonPanelSource();
            localSource.Title = panel.Name;
            foreach (var button in panel.Buttons)
            {
                localSource.AddButton(button);
            }
            localPanel.Source = localSource;
            tab.Panels.Add(localPanel);
        }

        public static void AddButton(this RibbonPanelSource source,Model.Button button)
        {
            var localButton = new RibbonButton();
            localButton.Name = button.Name;
            localButton.Text = button.Name;
            // Images decode at 32 by 32 pixels. The button's Width and Height are then taken from
            // whichever image was chosen, including the placeholder.
            var btimg = new BitmapImage();
         
            var uri = new Uri(ResourcePath + button.ImagePath, UriKind.RelativeOrAbsolute);
            if (!HasResource(uri))
                btimg = NopicImage;
            else
            {
                btimg.BeginInit();
                btimg.UriSource = uri;
                btimg.DecodePixelHeight = 32;
                btimg.DecodePixelWidth = 32;
                btimg.EndInit();
            }

            localButton.Width = btimg.Width;
            localButton.Height = btimg.Height;
            localButton.LargeImage = btimg;
            localButton.Image = btimg;
            localButton.ShowImage = true;
            localButton.ShowText = true;
            localButton.Size = Autodesk.Windows.RibbonItemSize.Large;
            localButton.CommandHandler = new RibbonCommandHandler();
            localButton.CommandParameter = button.Command;
            localButton.Orientation = Orientation.Vertical;
            source.Items.Add(localButton);
        }

        /// <summary>
        /// Probes by opening the resource stream and disposing it at once. An IOException while
        /// resolving the URI means the resource is absent.
        /// </summary>
        private static bool HasResource(Uri uri)
        {
            try
            {
               System.Windows.Application.GetResourceStream(uri)?.Stream.Dispose();
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }
    }
}
