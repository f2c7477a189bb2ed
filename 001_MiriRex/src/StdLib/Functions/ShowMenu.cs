/*
 * An action that opens a menu by name. It lowercases the menu_name parameter, looks it up in the
 * global menu table and shows a StdMenu window for it. For an unknown name, it shows a message box
 * and logs an Error entry.
 */
using System;
using System.Collections.Generic;

using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using LorleRen.MiriRex.Core.Config;

namespace LorleRen.MiriRex.StdLib.Functions
{
    public class ShowMenu : IAction
    {
        #region IAction Members

        public void Run(Dictionary<string, object> parameters)
        {
            // The menu_name entry must be present and hold a string; lowercasing makes the lookup
            // match the stored keys regardless of case.
            string menuName = (parameters["menu_name"] as string).ToLower();
            if (Core.Program.globalState.Menus.ContainsKey(menuName))
            {

                StdMenu menu = new StdMenu(Core.Program.globalState.Menus[menuName]);
                GS.WindowManager.ShowWindow(menu);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(string.Format("The menu named {0} does not exist",menuName), "Error");
                GS.Logger.Add(string.Format("The menu named {0} does not exist", menuName), LogLevel.Error);
            }
        }

        #endregion
    }
}
