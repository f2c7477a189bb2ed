/*
 * Holds the settings of one menu window: its items, name and caption, a landscape width and a
 * portrait width, an optional background name, and the back and fore colors. Every property is a
 * plain get/set store with no checks.
 */
using System.Collections.Generic;
using System.Drawing;

namespace LorleRen.MiriRex.Core.Config
{
    class MenuDescriptor : MvWindowDescriptor
    {
        List<MenuItemDescriptor> menuItems;
        internal List<MenuItemDescriptor> MenuItems
        {
            get { return menuItems; }
            set { menuItems = value; }
        }

        string name;
        internal string Name
        {
            get { return name; }
            set { name = value; }
        }
        string caption;
        internal string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Widths start at 4 for landscape and 3 for portrait; the background starts null, and the
        /// colors start white and black.
        /// </summary>
        int landscapeWidth = 4;
        internal int LandscapeWidth
        {
            get { return landscapeWidth; }
            set { landscapeWidth = value; }
        }
        int portraitWidth = 3;
        internal int PortraitWidth
        {
            get { return portraitWidth; }
            set { portraitWidth = value; }
        }


        string background =null;
        internal string Background
        {
            get { return background; }
            set { background = value; }
        }

        Color backcolor=Color.White;
        internal Color Backcolor
        {
            get { return backcolor; }
            set { backcolor = value; }
        }

        Color frcolor = Color.Black;
        internal Color ForeColor
        {
            get { return frcolor; }
            set { frcolor = value; }
        }
    }
}
