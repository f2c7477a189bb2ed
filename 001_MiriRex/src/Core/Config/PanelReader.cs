/*
 * Builds PanelDescriptor objects from paneldef.xml in the configuration directory. ReadPanel loads
 * the document and, if there is a global section, reads its functions into a static list that
 * every later lookup uses. CreatePanels then walks each panel element, reading its attributes,
 * local functions, events, system menu, buttons and grid. It binds the global functions, local
 * functions and one shared EventList into the panel's Context, and the menu and buttons into its
 * Environment. Function names are looked up first in the global list and then in the local list,
 * so a local match replaces a global one. Each menu item, button and popup item also registers an
 * event whose key is its name or caption plus a fixed suffix.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LorleRen.MiriRex.MvInterface;
using System.Drawing;
using System.IO;

namespace LorleRen.MiriRex.Core.Config
{
    internal class PanelReader
    {
        /// <summary>
        /// Shared by all reads and set only when a document has a global section, so a later
        /// document without one keeps the previous global functions.
        /// </summary>
        private static FunctionList globalFunctions = null;

        /// <summary>
        /// Entries are only added to the caller's dictionary, never removed; throws ConfigException
        /// when paneldef.xml is absent.
        /// </summary>
        internal static void ReadPanel(ref Dictionary<string, PanelDescriptor> panels, Global globalState)
        {
            string path = LoginSettings.ConfigDir + "\\paneldef.xml";
            if (!File.Exists(path))
            {
                throw ConfigException.FileNotFound(path);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            //Global rész beolvasása ha van ilyen
            if (doc.DocumentElement["global"] != null)
            {
                // Global functions come from the functions child of the global element, resolved
                // against the application's registered actions.
                globalFunctions = FunctionReader.GetFunctionList(doc.DocumentElement["global"]["functions"], globalState.Actions);
            }
            // Panels are read from the child elements of the root element named paneldefs.
            CreatePanels(doc["paneldefs"], ref panels, globalState);


            doc = null;
        }

        private static void CreatePanels(XmlElement element, ref Dictionary<string, PanelDescriptor> panels, Global globalState)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                // Only elements named panel are processed; other child nodes, including comments,
                // are skipped.
                if (node.LocalName == "panel")
                {
                    FunctionList localFunctions = null;
                    EventList events = new EventList();
                    SysMenu sysMenu = null;
                    ButtonList buttons = null;

                    PanelDescriptor pd = new PanelDescriptor();

                    ReadPanelProperties(ref pd, node, globalState);

                    localFunctions = FunctionReader.GetFunctionList(node["functions"], globalState.Actions);

                    // A global child inside a panel holds event elements for the whole panel, and
                    // they are added to the same event list as the menu, button and grid events.
                    if (node["global"] != null)
                    {
                        ReadEvents(node["global"], globalFunctions, localFunctions, ref events);
                    }

                    if (node["sysmenu"] != null)
                    {
                        sysMenu = ReadSysMenu(node["sysmenu"], localFunctions, ref events);
                    }

                    if (node["buttons"] != null)
                    {
                        buttons = ReadButtons(node["buttons"], localFunctions, ref events);
                    }

                    if (node["grid"] != null)
                    {
                        pd.GridDescriptor = ReadGrid(node["grid"], localFunctions, ref events);
                    }
                    // The panel's fore colour replaces any frcolor read for the grid itself.
                    pd.GridDescriptor.ForeColor = pd.ForeColor;
                    pd.Context = new Context(globalFunctions, localFunctions, events);
                    pd.Environment = new MvInterface.Environment(sysMenu, buttons);

                    // The name was already lowercased in ReadPanelProperties, so the lowercase key
                    // and this check agree, and a repeated panel name keeps the first definition.
                    if (!panels.ContainsKey(pd.Name))
                    {
                        panels.Add(pd.Name.ToLower(), pd);
                    }
                }

            }
        }

        /// <summary>
        /// Reads background, back and fore colours, then adds the events declared directly under
        /// the grid element to the panel's shared event list.
        /// </summary>
        private static GridDescriptor ReadGrid(XmlElement xmlElement, FunctionList localFunctions, ref EventList eventList)
        {
            GridDescriptor gridDescriptor = new GridDescriptor();
            if (xmlElement.Attributes["background"] != null)
            {
                gridDescriptor.Background = xmlElement.Attributes["background"].Value;
            }

            // A missing backcolor attribute, or a value that GetColor cannot parse, falls back to
            // white; for example, an unparsable value ends up as Color.White.
            if (xmlElement.Attributes["backcolor"] != null)
            {
                Color bc;
                if (MenuReader.GetColor(out bc, xmlElement.Attributes["backcolor"].Value))
                {
                    gridDescriptor.BackColor = bc;
                }
                else
                {
                    gridDescriptor.BackColor = Color.White;
                }
            }
            else
            {
                gridDescriptor.BackColor = Color.White;
            }

            // An empty frcolor is treated like a missing one and gives SystemColors.MenuText,
            // while an empty backcolor is still passed to GetColor.
            if (xmlElement.Attributes["frcolor"] != null && !string.IsNullOrEmpty(xmlElement.Attributes["frcolor"].Value))
            {
                Color fc;
                if (MenuReader.GetColor(out fc, xmlElement.Attributes["frcolor"].Value))
                {
                    gridDescriptor.ForeColor = fc;
                }
                else
                {
                    gridDescriptor.ForeColor = SystemColors.MenuText;
                }
            }
            else
            {
                gridDescriptor.ForeColor = SystemColors.MenuText;
            }

            ReadEvents(xmlElement, globalFunctions, localFunctions, ref eventList);

            return gridDescriptor;
        }

        private static void ReadPanelProperties(ref PanelDescriptor descriptor, XmlNode node, Global globalState)
        {
            if (node.Attributes["name"] != null)
            {
                // Lowercasing here makes panel lookups by name independent of case in the XML.
                descriptor.Name = node.Attributes["name"].Value.ToLower();
            }

            if (node.Attributes["caption"] != null)
            {
                descriptor.Caption = node.Attributes["caption"].Value;
            }

            if (node.Attributes["table"] != null)
            {
                // The table is looked up in the global table collection by its lowercased name.
                descriptor.Table = globalState.Tables[node.Attributes["table"].Value.ToLower()];
            }

            if (node.Attributes["database"] != null)
            {
                descriptor.DatabaseName = node.Attributes["database"].Value;
            }

            // The defaults match ReadGrid: MenuText for the fore colour and white for the back
            // colour when the attribute is absent or cannot be parsed.
            if (node.Attributes["frcolor"] != null && !string.IsNullOrEmpty(node.Attributes["frcolor"].Value))
            {
                Color fc;
                if (MenuReader.GetColor(out fc, node.Attributes["frcolor"].Value))
                {
                    descriptor.ForeColor = fc;
                }
                else
                {
                    descriptor.ForeColor = SystemColors.MenuText;
                }
            }
            else
            {
                descriptor.ForeColor = SystemColors.MenuText;
            }

            if (node.Attributes["background"] != null)
            {
                descriptor.BackgroundImage = node.Attributes["background"].Value;
            }

            if (node.Attributes["backcolor"] != null)
            {
                Color bc;
                if (MenuReader.GetColor(out bc, node.Attributes["backcolor"].Value))
                {
                    descriptor.BackColor = bc;
                }
                else
                {
                    descriptor.BackColor = Color.White;
                }
                
            }
            else
            {
                descriptor.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Handles only event elements that have a non-empty type. With a function attribute, it
        /// registers the resolved handler; otherwise, if the element has children, it registers a
        /// popup read from them.
        /// </summary>
        internal static void ReadEvents(XmlNode node, FunctionList globalFunction, FunctionList localFunctions, ref EventList eventList)
        {
            foreach (XmlNode eventnode in node.ChildNodes)
            {
                if (eventnode.LocalName == "event" && eventnode.Attributes["type"] != null && !String.IsNullOrEmpty(eventnode.Attributes["type"].Value))
                {
                    string eventType = eventnode.Attributes["type"].Value;
                    if (eventnode.Attributes["function"] != null && !String.IsNullOrEmpty(eventnode.Attributes["function"].Value))
                    {
                        string functionName = eventnode.Attributes["function"].Value;

                        IEventHandler eventHandler = null;

                        // Local functions are checked second, so for a name defined in both lists
                        // the local one wins; a name found in neither list still registers an
                        // event with a null handler.
                        if (globalFunction != null && globalFunction.IsFunction(functionName))
                        {
                            eventHandler = globalFunction.GetFunction(functionName);
                        }
                        if (localFunctions != null && localFunctions.IsFunction(functionName))
                        {
                            eventHandler = localFunctions.GetFunction(functionName);
                        }
                        eventList.AddEvent(eventType, eventHandler);
                    }
                    else if (eventnode.ChildNodes.Count > 0)
                    {
                        // ReadPopUp returns null when the event has no popup child, and that null
                        // is registered as the event's handler.
                        PopUp popup = ReadPopUp(eventnode, localFunctions, ref eventList);
                        eventList.AddEvent(eventType, popup);
                    }
                }
            }
        }

        /// <summary>
        /// The sysmenu element must carry a caption attribute. Each non-comment child becomes a
        /// menu item whose caption falls back to its name.
        /// </summary>
        public static SysMenu ReadSysMenu(XmlNode node, FunctionList localFunctions, ref EventList events)
        {
            SysMenu sm = new SysMenu();

            sm.Caption = node.Attributes["caption"].Value;
            foreach (XmlNode item in node.ChildNodes)
            {
                if (item.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                SysMenuItem sysMenuItem = new SysMenuItem();

                if (item.Attributes["name"] != null)
                {
                    sysMenuItem.Name = item.Attributes["name"].Value;
                }
                if (item.Attributes["caption"] != null)
                {
                    sysMenuItem.Caption = item.Attributes["caption"].Value;
                }
                if (string.IsNullOrEmpty(sysMenuItem.Caption))
                {
                    sysMenuItem.Caption = sysMenuItem.Name;
                }
                string functionName = "";
                if (item.Attributes["function"] != null)
                {
                    functionName = item.Attributes["function"].Value;
                }

                // An item with no function attribute searches for the empty name and keeps
                // whatever Function the SysMenuItem starts with.
                if (globalFunctions != null && globalFunctions.IsFunction(functionName))
                {
                    sysMenuItem.Function = globalFunctions.GetFunction(functionName);
                }
                if (localFunctions != null && localFunctions.IsFunction(functionName))
                {
                   sysMenuItem.Function = localFunctions.GetFunction(functionName);
                }
                // For an item named exit, the key is exit.sysmenu.select.
                events.AddEvent(sysMenuItem.Name + ".sysmenu.select", sysMenuItem.Function);
                sm.Items.Add(sysMenuItem);
            }
            return sm;
        }

        /// <summary>
        /// Builds one button per non-comment child. Each event child of a button resolves its
        /// function attribute and registers it under the button's caption.
        /// </summary>
        private static ButtonList ReadButtons(XmlNode node, FunctionList localFunctions, ref EventList eventList)
        {
            ButtonList btnList = new ButtonList();
            foreach (XmlNode item in node.ChildNodes)
            {
                if (item.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                Button button = new Button();
                if (item.Attributes["caption"] != null)
                {
                    button.Caption = item.Attributes["caption"].Value;
                }
                if (item.Attributes["icon"] != null)
                {
                    button.Image = item.Attributes["icon"].Value;
                }
                // The name is declared once per button, outside the event loop, so an event
                // element without a function attribute reuses the previous event's name.
                string functionName = "";
                foreach (XmlNode eventnode in item.ChildNodes)
                {
                    if (eventnode.LocalName != "event")
                    {
                        continue;
                    }
                    if (eventnode.Attributes["function"] != null)
                    {
                        functionName = eventnode.Attributes["function"].Value;
                    }
                    if (globalFunctions != null && globalFunctions.IsFunction(functionName))
                    {
                        button.Function = globalFunctions.GetFunction(functionName);
                    }
                    if (localFunctions.IsFunction(functionName))
                    {
                        button.Function = localFunctions.GetFunction(functionName);
                    }
                    // The key uses the caption, so a button captioned Save registers
                    // Save.button.select; with several event children, Function keeps the last
                    // resolved value.
                    eventList.AddEvent(button.Caption + ".button.select", button.Function);
                }

                btnList.Items.Add(button);
            }

            return btnList;
        }

        /// <summary>
        /// Returns null when the node has no popup child. Otherwise each non-comment child of the
        /// popup becomes an item that either calls a function or opens a nested popup.
        /// </summary>
        public static PopUp ReadPopUp(XmlNode node, FunctionList localFunctions, ref EventList eventList)
        {
            PopUp popup = null;
            if (node["popup"] != null)
            {
                List<PopUpItem> items = new List<PopUpItem>();
                popup = new PopUp(items);

                XmlNode xmlNode = node["popup"];
                foreach (XmlNode item in xmlNode.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Comment)
                    {
                        continue;
                    }
                    PopUpItem popupItem = new PopUpItem();
  
                    if (item.Attributes["name"] != null)
                    {
                        popupItem.Name = item.Attributes["name"].Value;
                    }
                    if (item.Attributes["caption"] != null)
                    {
                        popupItem.Caption = item.Attributes["caption"].Value;
                    }
                    if (string.IsNullOrEmpty(popupItem.Caption))
                    {
                        popupItem.Caption = popupItem.Name;
                    }
                    string functionName = "";
 
                    if (item.Attributes["function"] != null)
                    {                        
                        functionName = item.Attributes["function"].Value;
                        if (globalFunctions != null && globalFunctions.IsFunction(functionName))
                        {
                            popupItem.Function = globalFunctions.GetFunction(functionName);                            
                        }
                        if (localFunctions != null && localFunctions.IsFunction(functionName))
                        {
                            popupItem.Function = localFunctions.GetFunction(functionName);
                            
                        }
                    }
                    else // nincs megadva esemény, a belső popupot kell meghívni
                    {
                        popupItem.Function = null;
                        // An item without a function attribute is read as a submenu from its own
                        // popup child, so nesting depth follows the XML; without such a child,
                        // PopUp is null.
                        popupItem.PopUp =  ReadPopUp(item, localFunctions, ref eventList);
                        
                    }
                    // Every item registers name.popupitem_click, with either its function or its
                    // submenu as the handler.
                    if (popupItem.Function != null )
                    {
                        eventList.AddEvent(popupItem.Name + ".popupitem_click", popupItem.Function);
                    }
                    else
                    {
                        eventList.AddEvent(popupItem.Name + ".popupitem_click", popupItem.PopUp);
                    }
                    popup.Items.Add(popupItem);
                }
            }
            return popup;
        }


    }

}
