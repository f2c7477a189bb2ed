/*
 * A status strip control with a status label docked left and StatusButtons docked right. Its
 * height is pinned by the resize handler to 16 or 32 pixels, depending on WORKING_HEIGHT. The
 * label's width follows the left edge of the control at index 0, which is the newest button.
 * Painting uses the shared background painter when BackImage is set and otherwise clears with
 * BackColor, then draws Text on top in either case.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;

using LorleRen.MiriRex.MvInterface;
namespace LorleRen.MiriRex.StdLib.UI
{
  /// <summary>
  /// Status bar: a status text on the left and StatusButtons on the right.
  /// </summary>
  public class StatusButtonContainer : UserControl, IControlWithBackImage
  {
    /// <summary>
    /// 16 pixels when WORKING_HEIGHT is below 400, otherwise 32. The resize handler reapplies it on
    /// every resize.
    /// </summary>
    int constHeight;

    Bitmap backImage = null;
    public System.Drawing.Bitmap BackImage
    {
      get { return backImage; }
      set { backImage = value; }
    }

    Label StatusLabel;
    Brush textBrush;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Keeps the label's colour in step with the strip. The label exists only once the constructor
    /// has created it, hence the null check.
    /// </summary>
    public override Color BackColor
    {
      get
      {
        return base.BackColor;
      }
      set
      {
        base.BackColor = value;
        if (StatusLabel != null)
        {
          StatusLabel.BackColor = this.BackColor;
        }
      }

    }

    /// <summary>
    /// Setting Text repaints at once through CreateGraphics. This Text is drawn by OnPaint and is
    /// separate from the label text set by SetStatusText.
    /// </summary>
    public override string Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        base.Text = value;
        OnPaint(new PaintEventArgs(CreateGraphics(), ClientRectangle));
      }
    }

    /// <summary>
    /// The brush is rebuilt because OnPaint draws Text with textBrush, not with ForeColor directly.
    /// </summary>
    public override Color ForeColor
    {
      get
      {
        return base.ForeColor;
      }
      set
      {
        base.ForeColor = value;
        textBrush = new SolidBrush(this.ForeColor);
      }
    }
    public StatusButtonContainer()
    {
      constHeight = 16;
      textBrush = new SolidBrush(this.ForeColor);
      InitializeComponent();
      // The conditional also assigns, so when WORKING_HEIGHT is 640 constHeight becomes 32 and so
      // does Height, while at 320 both stay 16.
      this.Height = (Constants.WORKING_HEIGHT < 400) ? constHeight : constHeight = 32;
      this.Resize += new EventHandler(StatusButtonContainer_Resize);

      StatusLabel = new Label();
      StatusLabel.Text = "";
      StatusLabel.Width = this.Width;
      StatusLabel.BackColor = this.BackColor;
      StatusLabel.Dock = DockStyle.Left;
      base.Controls.Add(StatusLabel);
    }

    public void SetStatusText(string statusText)
    {
      StatusLabel.Text = statusText;
    }

    /// <summary>
    /// Moving the button to index 0 makes it the newest child, docked inside the earlier buttons.
    /// The label then ends at that button's Left, where the button area begins.
    /// </summary>
    public void AddButton(StatusButton button)
    {
      base.Controls.Add(button);
      button.Dock = DockStyle.Right;
      base.Controls.SetChildIndex(button, 0);
      StatusLabel.Width = this.Controls[0].Left;
    }

    private void StatusButtonContainer_Resize(object sender, EventArgs e)
    {
      this.Height = constHeight;
      // With only the label present (count 1) it takes the full width.
      StatusLabel.Width = this.Controls.Count > 1 ? this.Controls[0].Left : this.Width;

    }

    /// <summary>
    /// The image path skips base.OnPaint and the label refresh; the plain path clears with
    /// BackColor first. Text is then drawn into the clip rectangle in both cases.
    /// </summary>
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
    {
      if (StatusLabel.BackColor != this.BackColor)
        StatusLabel.BackColor = this.BackColor;

      if (BackImage != null)
      {
        Program.globalState.PaintControlBackground(this, pe.ClipRectangle, pe.Graphics, BackImage);
      }
      else
      {
        pe.Graphics.Clear(this.BackColor);

        this.StatusLabel.Refresh();
        base.OnPaint(pe);
      }
      pe.Graphics.DrawString(Text, Font, textBrush, pe.ClipRectangle);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    /// <summary>
    /// A fixed-size square that draws its Image. Its side is 16 or 32 pixels by the same
    /// WORKING_HEIGHT rule as the strip, and any resize restores it.
    /// </summary>
    public class StatusButton : Control
    {
      Size ConstSize;
      private System.ComponentModel.IContainer components;

      Image image;
      public Image Image
      {
        get { return image; }
        set { image = value; }
      }

      public StatusButton()
      {
        InitializeComponent();
        ConstSize = new Size(16, 16);
        int size = 16;
        var screen = Screen.PrimaryScreen.WorkingArea;
        size = (Constants.WORKING_HEIGHT < 400) ? 16 : 32;
        // A primary screen whose working area is exactly 480 by 640 forces 32, even when
        // WORKING_HEIGHT alone would give 16.
        if (screen.Width == 480 && screen.Height == 640) size = 32;
        this.Size = ConstSize = new Size(size, size);
        this.Resize += new EventHandler(StatusButton_Resize);
      }

      private void StatusButton_Resize(object sender, EventArgs e)
      {
        this.Size = ConstSize;
      }
      protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
      {
        // Drawn at the top-left at its own size, so an image larger than the button is cropped.
        if (image != null)
          pe.Graphics.DrawImage(image, 0, 0);
        base.OnPaint(pe);
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing && (components != null))
        {
          components.Dispose();
        }
        base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
        this.components = new System.ComponentModel.Container();
      }
    }
  }
}
