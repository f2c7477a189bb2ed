/*
 * Opens the record editor of the active window when it is a StdPanel; other windows are left alone
 * and the parameters are not read.
 */
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;

namespace LorleRen.MiriRex.StdLib.Functions
{
  class ShowRecordEditor : IAction
  {
    #region IAction Members

    public void Run(Dictionary<string, object> parameters)
    {
      if (GS.WindowManager.ActualWindow is StdPanel)
      {
        (GS.WindowManager.ActualWindow as StdPanel).ShowRecordEditor();
      }
    }

    #endregion
  }
}
