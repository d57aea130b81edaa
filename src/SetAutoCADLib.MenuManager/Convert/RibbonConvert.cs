/*
 * Parses a ribbon definition XML into Tab, Panel and Button models for RibbonExtend to build.
 * Direct children of the root named Tab become tabs, their child elements become panels, and the
 * panels' child elements become buttons. SetAttrByProperty copies each level's attributes onto
 * same-named properties. A missing file yields an empty list.
 */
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
    public class RibbonConvert
    {
        public static List<Tab> GetXmlRibbon(string filePath)
        {
            var res = new List<Tab>();
            var xmlFile = new XmlDocument();
            if (!File.Exists(filePath))
                return res;

            var xmlStr = File.ReadAllText(filePath, Encoding.UTF8);
            xmlFile.LoadXml(xmlStr);
            var tabNodes = xmlFile.DocumentElement.SelectNodes("Tab");
            if (tabNodes.Count == 0)
                return res;

            foreach (XmlNode tab in tabNodes)
            {
                var localTab = new Tab();
                SetAttrByProperty(localTab, tab.Attributes);
                // Any Id attribute is overwritten here, so a tab's Id always equals its Name.
                localTab.Id = localTab.Name;
                localTab.Panels = GetPanels(tab.ChildNodes);
                res.Add(localTab);
            }

            return res;
        }

        private static IEnumerable<Panel> GetPanels(XmlNodeList childNodes)
        {
            var panels = new List<Panel>();
            // Every child element of a Tab is read as a panel, and every child element of a panel
            // as a button, whatever the element name; comments and text are skipped.
            foreach (XmlNode panelNode in childNodes.OfType<XmlElement>())
            {
                var panel = new Panel();
                SetAttrByProperty(panel, panelNode.Attributes);
                panel.Buttons = GetButtons(panelNode.ChildNodes);
                panels.Add(panel);
            }
            return panels;
        }

        private static IEnumerable<Button> GetButtons(XmlNodeList childNodes)
        {
            var buttons = new List<Button>();
            foreach (XmlNode button in childNodes.OfType<XmlElement>())
            {
                var localButton = new Button();
                // Buttons are leaves; elements nested under a button are not read.
                SetAttrByProperty(localButton, button.Attributes);

                buttons.Add(localButton);
            }
            return buttons;
        }

        /// <summary>
        /// Attribute names are matched to public properties of T without regard to case, and
        /// unmatched attributes are dropped. Boolean properties such as Tab.IsActive go through
        /// bool.Parse, so IsActive="True" works but "yes" throws FormatException. Every other
        /// property receives the raw string.
        /// </summary>
        private static void SetAttrByProperty<T>(T instance, XmlAttributeCollection attributes)
        {
            var type = typeof(T);
            foreach (XmlAttribute attr in attributes)
            {
                var propertyInfo = type.GetProperties().FirstOrDefault(e => e.Name.ToLower() == attr.Name.ToLower());
                if (propertyInfo?.PropertyType == typeof(bool))
                {
                    propertyInfo?.SetValue(instance, bool.Parse(attr.InnerText));
                }
                else
                {
                    propertyInfo?.SetValue(instance, attr.InnerText);
                }
            }
        }
    }
}
