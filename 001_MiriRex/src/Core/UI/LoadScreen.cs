/*
 * Builds a loading window that stacks a title, a 40-pixel spacer and a status line. SetStatus can
 * change the status line from anywhere.
 */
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
    /// <summary>
    /// Static, so it holds the label of the most recently built LoadScreen. SetStatus called before
    /// any LoadScreen exists throws NullReferenceException.
    /// </summary>
    static Label statusLabel;

    public LoadScreen(Context context, LorleRen.MiriRex.MvInterface.Environment environment)
    {
      // Title
      Label title = new Label();
      title.Text = "Load configuration";
      title.Dock = DockStyle.Top;
      title.TextAlign = ContentAlignment.TopCenter;
      Label spacer = new Label();
      spacer.Text = "";
      spacer.Height = 40;
      spacer.Dock = DockStyle.Top;

      statusLabel = new Label();
      statusLabel.Text = "Load configuration";
      statusLabel.Dock = DockStyle.Top;
      // Docking is laid out from the last added control inward, so adding in this order puts the
      // title at the top, the spacer below it and the status line lowest.
      base.Controls.Add(statusLabel);

      base.Controls.Add(spacer);
      base.Controls.Add(title);

    }

    public static void SetStatus(string text)
    {
      statusLabel.Text = text;
    }

    public override bool IsAllowRunFunction(Function functionName)
    {
      return true;
    }
  }
}
