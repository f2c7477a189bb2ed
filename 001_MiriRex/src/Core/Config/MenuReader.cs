/*
 * Builds MenuDescriptor objects from the menudef.xml file in the configuration directory.
 * ReadMenus first loads the global functions into a static field, then CreateMenus handles each
 * menu element: its own functions, its attributes, its menu items with their events, and its
 * optional events and sysmenu sections, all packed into the descriptor's Context and Environment.
 * Menu items take their default background and colours from the menu properties read before them.
 * Their event functions are looked up in the local list after the global one, so a local function
 * of the same name wins. GetColor turns colour names or #RRGGBB text into Color values for menus
 * and items alike.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Drawing;

using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Handle menu configuration file.
    /// </summary>
    class MenuReader
    {
        /// <summary>
        /// Shared by every menu read in the same call; it is only assigned when a global functions
        /// section exists, so otherwise it keeps the value from an earlier ReadMenus call.
        /// </summary>
        private static FunctionList globalFunctions;

        /// <summary>
        /// Opens and read the menudef.xml configuration file.
        /// </summary>
        internal static void ReadMenus(ref Dictionary<string, MenuDescriptor> menus, Dictionary<string, IAction> actions)
        {
            // A missing file raises a ConfigException instead of yielding an empty menu set.
            string menuConfigFile = LoginSettings.ConfigDir + "\\menudef.xml";

            if (!File.Exists(menuConfigFile))
                throw ConfigException.FileNotFound(menuConfigFile);

            XmlDocument doc = new XmlDocument();
            doc.Load(menuConfigFile);

            // Global functions must be read before the menus because menu items and events resolve
            // function names against them.
            if (doc.DocumentElement["global"] != null)
                if (doc.DocumentElement["global"]["functions"] != null)
                    globalFunctions = FunctionReader.GetFunctionList(doc.DocumentElement["global"]["functions"], actions);

            // Menus are read only when the root element is named menudef.
            if (doc["menudef"] != null)
                CreateMenus(doc["menudef"], ref menus, actions);

            doc = null;
        }

        private static void CreateMenus(XmlElement element, ref Dictionary<string, MenuDescriptor> menus, Dictionary<string, IAction> actions)
        {
            foreach (XmlNode node in element.ChildNodes)
                if (node.LocalName == "menu")
                {
                    FunctionList functions = null;
                    EventList events = new EventList();
                    SysMenu sysmenu = null;
                    ButtonList buttons = null;
                    List<MenuItemDescriptor> items = null;
                    MenuDescriptor descriptor = new MenuDescriptor();

                    // ReadMenuProperties must run before ReadMenuItems, because items copy the
                    // menu's Background, ForeColor and Backcolor as their defaults.
                    functions = FunctionReader.GetFunctionList(node["functions"], actions);
                    ReadMenuProperties(ref descriptor, node);
                    items = MenuReader.ReadMenuItems(node, ref events, functions, descriptor);


                    if (node["events"] != null)
                    {
                        PanelReader.ReadEvents(node["events"], globalFunctions, functions, ref events);
                    }
                    if (node["sysmenu"] != null)
                    {
                        sysmenu = PanelReader.ReadSysMenu(node["sysmenu"], functions, ref events);
                    }

                    // buttons stays null, so every menu's Environment is created without a button
                    // list.
                    descriptor.Context = new Context(globalFunctions, functions, events);
                    descriptor.Environment = new MvInterface.Environment(sysmenu, buttons);
                    descriptor.MenuItems = items;

                    // Menu names are keyed in lower case; when two menus share a name ignoring
                    // case, the first one read is kept.
                    if (!menus.ContainsKey(descriptor.Name.ToLower()))
                        menus.Add(descriptor.Name.ToLower(), descriptor);
                }
        }

        private static List<MenuItemDescriptor> ReadMenuItems(XmlNode element, ref EventList eventList, FunctionList localFunctions, MenuDescriptor currentMenu)
        {
            List<MenuItemDescriptor> items = new List<MenuItemDescriptor>();
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.LocalName == "menuitem")
                {
                    MenuItemDescriptor miDesc = new MenuItemDescriptor();

                    if (node.Attributes["name"] != null)
                        miDesc.Name = node.Attributes["name"].Value;
                    if (node.Attributes["caption"] != null)
                        miDesc.Caption = node.Attributes["caption"].Value;
                    if (node.Attributes["icon"] != null)
                        miDesc.Icon = node.Attributes["icon"].Value;

                    // Every item gets the menu's background image; there is no item attribute for
                    // it.
                    miDesc.BackGroundImage = currentMenu.Background;

                    Color color;
                    if (node.Attributes["frcolor"] != null)
                    {
                        if (GetColor(out color, node.Attributes["frcolor"].Value))
                            miDesc.ForeColor = color;
                        else
                            miDesc.ForeColor = currentMenu.ForeColor;
                    }
                    else
                    {
                        miDesc.ForeColor = currentMenu.ForeColor;
                    }

                    if (node.Attributes["backcolor"] != null)
                    {
                        if (GetColor(out color, node.Attributes["backcolor"].Value))
                            miDesc.BackgroundColor = color;
                        else
                            miDesc.BackgroundColor = currentMenu.Backcolor;
                    }
                    else
                        miDesc.BackgroundColor = currentMenu.Backcolor;


                    // A position that does not parse as an integer is ignored and the descriptor
                    // keeps its own default.
                    if (node.Attributes["xpos"] != null)
                    {
                        try
                        {
                            miDesc.X = int.Parse(node.Attributes["xpos"].Value);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (node.Attributes["ypos"] != null)
                    {
                        try
                        {
                            miDesc.Y = int.Parse(node.Attributes["ypos"].Value);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    foreach (XmlNode eventNode in node.ChildNodes)
                    {
                        if (eventNode.LocalName == "event")
                        {
                            // An event without a type attribute is registered as std.on_select,
                            // under the key "itemname.type".
                            string type = "std.on_select";
                            string function = null;
                            if (eventNode.Attributes["type"] != null)
                                type = eventNode.Attributes["type"].Value;

                            if (eventNode.Attributes["function"] != null)
                            {
                                function = eventNode.Attributes["function"].Value;
                            }

                            if (!String.IsNullOrEmpty(function))
                            {
                                IEventHandler eventHandler = null;

                                // The local list is checked after the global one, so a local
                                // function with the same name replaces the global match; a name
                                // found in neither list registers no event.
                                if (globalFunctions != null && globalFunctions.IsFunction(function))
                                    eventHandler = globalFunctions.GetFunction(function);

                                if (localFunctions != null && localFunctions.IsFunction(function))
                                    eventHandler = localFunctions.GetFunction(function);

                                if (eventHandler != null)
                                    eventList.AddEvent(miDesc.Name + "." + type, eventHandler);
                            }
                            else if (eventNode.ChildNodes.Count > 0)
                            {
                                // Without a function attribute, child elements describe a pop-up
                                // window, which is registered as the handler instead.
                                PopUp popUpWindow = PanelReader.ReadPopUp(eventNode, localFunctions, ref eventList);
                                eventList.AddEvent(miDesc.Name + "." + type, popUpWindow);
                            }
                        }
                    }

                    items.Add(miDesc);
                }
            }

            return items;
        }


        private static void ReadMenuProperties(ref MenuDescriptor descriptor, XmlNode node)
        {
            if (node.Attributes["name"] != null)
                descriptor.Name = node.Attributes["name"].Value;

            // Caption falls back to the menu name when the attribute is absent.
            if (node.Attributes["caption"] != null)
                descriptor.Caption = node.Attributes["caption"].Value;
            else
                descriptor.Caption = descriptor.Name;

            // Widths that do not parse are ignored and keep the descriptor's defaults.
            if (node.Attributes["landscape_width"] != null)
            {
                try
                {
                    descriptor.LandscapeWidth = int.Parse(node.Attributes["landscape_width"].Value);
                }
                catch (Exception)
                {
                }
            }

            if (node.Attributes["portrait_width"] != null)
            {
                try
                {
                    descriptor.PortraitWidth = int.Parse(node.Attributes["portrait_width"].Value);
                }
                catch (Exception)
                {
                }
            }

            if (node.Attributes["background"] != null)
                descriptor.Background = node.Attributes["background"].Value;

            Color color;

            if (node.Attributes["backcolor"] != null)
                if (GetColor(out color, node.Attributes["backcolor"].Value))
                    descriptor.Backcolor = color;

            if (node.Attributes["frcolor"] != null)
                if (GetColor(out color, node.Attributes["frcolor"].Value))
                    descriptor.ForeColor = color;
        }


        /// <summary>
        /// Returns false with Black for empty text and false with White for an unknown colour name;
        /// callers then keep their own default colour.
        /// </summary>
        public static bool GetColor(out Color color, string colorText)
        {
            bool ret = false;
            if (String.IsNullOrEmpty(colorText))
            {
                color = Color.Black;
                return false;
            }

            if (colorText[0] != '#') // colorname
            {
                // Names are matched against the static Color properties, such as "Red", using
                // GetProperty's case-sensitive lookup.
                PropertyInfo property = typeof(Color).GetProperty(colorText);
                if (property == null)
                {
                    ret = false;
                    color = Color.White;
                }
                else
                {
                    color = (Color)property.GetValue(null, null);
                    ret = true;
                }
            }
            else // hexa value
            {
                int red = 0, green = 0, blue = 0;
                // Reads two hex digits per channel, so "#FF8000" gives 255, 128, 0; text shorter
                // than seven characters or with non-hex digits throws out of this method.
                red = Convert.ToInt32(colorText[1].ToString() + colorText[2].ToString(), 16);
                green = Convert.ToInt32(colorText[3].ToString() + colorText[4].ToString(), 16);
                blue = Convert.ToInt32(colorText[5].ToString() + colorText[6].ToString(), 16);

                try
                {
                    color = Color.FromArgb(red, green, blue);
                    ret = true;
                }
                catch (Exception)
                {
                    color = Color.White;
                    ret = false;
                }
            }

            return ret;
        }
    }
}
