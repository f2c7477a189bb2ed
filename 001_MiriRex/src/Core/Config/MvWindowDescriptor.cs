using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Common part of the window definitions (menus, panels): the functions and events
    /// of the window and its system menu and buttons.
    /// </summary>
    class MvWindowDescriptor
    {
        internal Context Context { get; set; }

        internal MvInterface.Environment Environment { get; set; }
    }
}
