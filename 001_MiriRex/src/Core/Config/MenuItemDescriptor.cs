using System.Drawing;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// One item of a menu (menudef.xml menuitem). X and Y are 1-based, 0 means automatic placement.
    /// </summary>
    class MenuItemDescriptor
    {
        internal string Name { get; set; }
        internal string Caption { get; set; }
        internal string Icon { get; set; }
        internal string BackGroundImage { get; set; }
        internal Color ForeColor { get; set; }
        internal Color BackgroundColor { get; set; }
        internal int X { get; set; }
        internal int Y { get; set; }
    }
}
