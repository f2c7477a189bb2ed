/*
 * Shows a message box described by action parameters. The message is evaluated against the
 * registry and then translated, and the caption is translated as well. The "buttons" parameter
 * picks the buttons, and the name of the pressed button is stored in global state under the return
 * key.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.Functions
{
  class MessageBox : IAction
  {
    #region IAction Members

    public void Run(Dictionary<string, object> parameters)
    {
      // "message" is required; a missing key throws KeyNotFoundException.
      string message = Program.globalState.RegistryHandler.Eval(parameters["message"].ToString());
      // The translation key is built from the evaluated text, so a message "Saved" is looked up as
      // MessageBox.message.Saved, with the text itself passed alongside.
      message = Program.globalState.Translator.Translate(String.Format("MessageBox.message.{0}", message), message, null);

      string caption;

      object captionValue;
      // Without a caption the empty string is used, so the lookup key becomes
      // "MessageBox.caption.".
      if(!parameters.TryGetValue("caption", out captionValue))
      {
        caption = "";
      }
      else
      {
        caption = captionValue.ToString();
      }
      caption = Program.globalState.Translator.Translate(String.Format("MessageBox.caption.{0}", caption), caption, null);

      MessageBoxButtons buttons = MessageBoxButtons.OK;
      // Matching ignores case, so "YesNo" and "yesno" both work, and an unknown value keeps OK. A
      // missing or non-string "buttons" parameter throws.
      switch ((parameters["buttons"] as string).ToLower())
      {
        case "ok":
          buttons = MessageBoxButtons.OK;
          break;
        case "okcancel":
          buttons = MessageBoxButtons.OKCancel;
          break;
        case "yesno":
          buttons = MessageBoxButtons.YesNo;
          break;
      }

      // The icon is always Question and the first button is always the default.
      MessageBoxIcon icon = MessageBoxIcon.Question;
      MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
      string resultKey;
      object valueResultKey;
      if (parameters.TryGetValue("return_key", out valueResultKey))
      {
        resultKey = valueResultKey.ToString();
      }
      else
      {
        resultKey = "Dialog.Result";
      }

      // The window manager must be the Config.WindowManager. The result is stored as the enum
      // name, for example "Yes" or "Cancel".
      DialogResult result = (GS.WindowManager as LorleRen.MiriRex.Core.Config.WindowManager).MessageBox(message, caption, buttons, icon, defaultButton);
      Program.globalState[resultKey] = result.ToString();
    }

    #endregion
  }
}
