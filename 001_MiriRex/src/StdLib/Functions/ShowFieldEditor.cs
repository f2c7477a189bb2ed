/*
 * Opens the record editor when the current window is a standard panel; for any other window the
 * action does nothing.
 */
using System.Collections.Generic;

namespace LorleRen.MiriRex.StdLib.Functions
{
    class ShowFieldEditor : MvInterface.IAction
    {

        public void Run(Dictionary<string, object> parameters)
        {
            // Is the actual window a panel?
            if (MvInterface.GS.WindowManager.ActualWindow is UI.StdPanel)
            {
                // Show the editor
                (MvInterface.GS.WindowManager.ActualWindow as UI.StdPanel).ShowRecordEditor();
            }
        }
    }
}
