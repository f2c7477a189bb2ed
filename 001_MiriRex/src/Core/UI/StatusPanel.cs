/*
 * Provides a status bar: a one-line text label along the bottom and square notification controls
 * stacked from the right edge. The resize handler lays both out again, and it is rerun whenever a
 * notification control is added or its Enabled state changes. Disabled controls are hidden but
 * still reserve width in the label's calculation.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace LorleRen.MiriRex.Core.UI
{
  internal class StatusPanel : UserControl
  {
    private Label debugLogLabel = new Label();
    public List<Control> notifyControls = new List<Control>();

    public StatusPanel()
    {
      SuspendLayout();

      // Debug Log Label
      debugLogLabel.Font = new Font(FontFamily.GenericSansSerif, 8F, FontStyle.Regular);
      Graphics g = CreateGraphics();
      // The label height comes from the measured height of sample text in the 8-point font, and
      // the panel is at least 32 pixels tall.
      int controlHeight = g.MeasureString("Sample", debugLogLabel.Font).ToSize().Height;
      debugLogLabel.ClientSize = new Size(100, controlHeight);
      g.Dispose();
      Controls.Add(debugLogLabel);

      // StatusPanel
      ClientSize = new Size(100, Math.Max(debugLogLabel.Height, 32));
      Resize += new EventHandler(StatusPanel_Resize);
      ResumeLayout(false);
    }

    private void StatusPanel_Resize(object sender, EventArgs e)
    {
      // Icons are squares as tall as the panel; with a height of 32, a width of 240 and two notify
      // controls, the label is 176 wide and the enabled icons sit at x = 208 and 176.
      int iconWidth = ClientSize.Height;
      int iconsWidth = notifyControls.Count * iconWidth;

      debugLogLabel.Location = new Point(0, ClientSize.Height - debugLogLabel.Height - 1);
      debugLogLabel.Size = new Size(ClientSize.Width - iconsWidth, debugLogLabel.Height);
      int offset = ClientSize.Width;
      foreach (Control c in notifyControls)
      {
        c.Visible = c.Enabled;
        if (c.Enabled)
        {
          offset -= iconWidth;
          c.Location = new Point(offset, 0);
          c.Size = new Size(iconWidth, iconWidth);
        }
      }
    }

    private void ShowStatusMessage(string message)
    {
      debugLogLabel.Text = message;
      Refresh();
    }

    public void AddNotifyIcon(Control control)
    {
      SuspendLayout();
      notifyControls.Add(control);
      control.EnabledChanged += new EventHandler(control_EnabledChanged);
      Controls.Add(control);
      ResumeLayout(false);
      // Layout is rerun right away so the new icon gets its position.
      OnResize(new EventArgs());
    }

    public void RemoveNotifyIcon(Control control)
    {
      SuspendLayout();
      notifyControls.Remove(control);
      control.EnabledChanged -= new EventHandler(control_EnabledChanged);
      Controls.Remove(control);
      ResumeLayout();
    }

    public override string Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        // Only the label is updated; ToString returns the label's text.
        debugLogLabel.Text = value;
        Refresh();
      }
    }

    public void clearStatus()
    {
      // Iterates backwards because RemoveNotifyIcon removes entries from Controls while the loop
      // runs.
      for (int i = Controls.Count - 1; i >= 0; i--)
      {
        Control control = Controls[i];
        if (control != debugLogLabel)
        {
          this.RemoveNotifyIcon(control);
        }
      }
    }

    private void control_EnabledChanged(object sender, EventArgs e)
    {
      OnResize(new EventArgs());
    }

    public override string ToString()
    {
      return debugLogLabel.Text;
    }
  }
}
