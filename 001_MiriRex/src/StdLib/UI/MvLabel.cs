/*
 * Paints a non-focusable text label: an optional background bitmap drawn through
 * Program.globalState, then the Text in ForeColor, vertically centred and aligned horizontally by
 * TextAlign, and finally an optional one-pixel black border. The TextAlign, BorderStyle and
 * BackImage setters only store the value, so a change shows on the next repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using LorleRen.MiriRex.Core;

namespace LorleRen.MiriRex.StdLib.UI
{
    public class MvLabel : Control
    {
        private System.ComponentModel.IContainer components = null;
        private Bitmap backImage = null;
        /// <summary>
        /// Static scratch rectangle shared by all labels; it is refilled from ClientRectangle at
        /// the start of each text draw.
        /// </summary>
        private static Rectangle rectDrawString = new Rectangle();
        private StringAlignment textAlignment = StringAlignment.Near;
        private BorderStyle borderStyle = BorderStyle.None;

        public Bitmap BackImage
        {
            get { return this.backImage; }
            set { this.backImage = value; }
        }

        public StringAlignment TextAlign
        {
            get { return textAlignment; }
            set { textAlignment = value; }
        }

        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; }
        }

        public MvLabel()
        {
            InitializeComponent();

            // Placeholder text shown until a caller sets Text.
            this.Text = "TESZT!";

            this.TabStop = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (backImage != null)
            {
                // The background is drawn first so the text and border paint over it.
                Program.globalState.PaintControlBackground(this, e.ClipRectangle, e.Graphics, backImage);
            }

            if (!string.IsNullOrEmpty(Text))
            {
                using (Brush textBrush = new SolidBrush(this.ForeColor))
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = textAlignment;
                    format.LineAlignment = StringAlignment.Center;

                    // The text area is the client rectangle moved 3 pixels right, keeping text off
                    // the left edge.
                    rectDrawString = this.ClientRectangle;
                    rectDrawString.X += 3;
                    e.Graphics.DrawString(Text, Font, textBrush, rectDrawString, format);
                }
            }

            if (this.BorderStyle != BorderStyle.None)
            {
                using (Pen borderPen = new Pen(Color.Black))
                {
                    // Width and height are reduced by one because DrawRectangle covers one pixel
                    // beyond the given size, which keeps the right and bottom edges inside the
                    // control.
                    e.Graphics.DrawRectangle(borderPen, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
                }
            }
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
            this.SuspendLayout();
            this.Name = "MvLabel";
            this.ResumeLayout(false);
        }
    }
}
