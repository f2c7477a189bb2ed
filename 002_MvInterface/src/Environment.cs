using System;

namespace LorleRen.MiriRex.MvInterface
{
    /// <summary>
    /// Environment is a group formed by system menus and buttons that are window independent, that is, they must always be visited.
    /// </summary>
    public class Environment
    {
        private SysMenu sysMenu;
        private ButtonList buttonList;

        /// <summary>
        /// Leaves both members null. With no setters, the values are fixed once constructed.
        /// </summary>
        public Environment()
        {
        }

        public Environment(SysMenu sysMenu, ButtonList buttonList)
        {
            this.sysMenu = sysMenu;
            this.buttonList = buttonList;
        }

        public SysMenu SysMenu
        {
            get { return sysMenu; }
        }

        public ButtonList ButtonList
        {
            get { return buttonList; }
        }
    }
}
