using System;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;
using System.Drawing;

namespace LorleRen.MiriRex.Core.UI
{
  /// <summary>
  /// Simple screen the appears during loading.
  /// </summary>
  public class LoadScreen : MvWindow
  {
    static Label statusLabel;

    public LoadScreen(Context context, LorleRen.MiriRex.MvInterface.Environment environment)
    {
      // Title
      Label l = new Label();
      ((Control)l).Text = "Load configuration";
      ((Control)l).Dock = DockStyle.Top;
      l.TextAlign = ContentAlignment.TopCenter;
      Label spacer = new Label();
      ((Control)spacer).Text = "";
      ((Control)spacer).Height = 40;
      ((Control)spacer).Dock = DockStyle.Top;

      statusLabel = new Label();
      ((Control)statusLabel).Text = "Load configuration";
      ((Control)statusLabel).Dock = DockStyle.Top;
      base.Controls.Add(statusLabel);

      base.Controls.Add(spacer);
      base.Controls.Add(l);

    }

    public static void SetStatus(string text)
    {
      ((Control)statusLabel).Text = text;
    }

    public override bool IsAllowRunFunction(Function functionName)
    {
      return true;
    }
  }
}
