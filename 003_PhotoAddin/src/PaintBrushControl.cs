/*
 * Shows an image inside its parent, scaled in half steps so it fits, and centred. Loading or
 * clearing a picture keeps a Graphics on the image for drawing onto it. Sizing needs a parent, so
 * a picture loaded in the constructor is laid out on a later resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace LorleRen.MiriRex.Addins
{
    class PaintBrushControl : PictureBox
    {
        public bool displayOnly;

        private Point lastMouseCoordinates = new Point(0, 0);
        private Graphics graphicsHandle;
        private Color backgroundColor;
        private Pen currentPen;

        //setting the scale
        private double scale;
        private double scaleRatio = 2;

        public PaintBrushControl(string imageFile, Color backColor, Color penColor, bool displayOnly)
        {
            this.currentPen = new Pen(penColor);
            this.backgroundColor = backColor;
            this.displayOnly = displayOnly;

            this.Location = new Point(1,1);
            if (File.Exists(imageFile))
            {
                LoadPicture(imageFile);
            }
        }

        /// <summary>
        /// Needs a parent when no image exists yet, because the blank bitmap is made one pixel
        /// smaller than the parent.
        /// </summary>
        public void ClearPicture()
        {
            if (this.Image == null)
            {
                this.Image = new Bitmap(this.Parent.Width - 1, this.Parent.Height - 1);
                graphicsHandle = Graphics.FromImage(this.Image);
            }

            graphicsHandle.Clear(backgroundColor);
            this.Invalidate();
        }
        public void LoadPicture(string imageFile)
        {
            if (File.Exists(imageFile))
                this.Image = new Bitmap(imageFile);

            ResizeMe();
            
            this.SizeMode = PictureBoxSizeMode.StretchImage;
            graphicsHandle = Graphics.FromImage(this.Image);
        }

        /// <summary>
        /// Releases the Graphics kept on the image before the base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (graphicsHandle != null)
                graphicsHandle.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeMe();
        }

        private void ResizeMe()
        {
            if (this.Parent != null)
            {
                if (this.Image == null)
                    ClearPicture();

                // Takes the smaller of the height and width ratios so that the whole image fits.
                scale = this.Parent.Height / (double)Image.Height < this.Parent.Width / (double)Image.Width ? this.Parent.Height / (double)Image.Height : this.Parent.Width / (double)Image.Width;
                // Above 1 the scale rounds down to a multiple of 0.5; below 1 it becomes 1 over a
                // multiple of 0.5. For a 640x480 image in a 240x320 parent the ratio is 0.375,
                // 1/0.375*2 rounds up to 6, and the result is 1/3, giving a 213x160 box.
                scale = scale > 1 ? (int)(scale * scaleRatio) / scaleRatio : 1 / (Math.Ceiling(1 / scale * scaleRatio) / scaleRatio);

                this.Height = (int)(Image.Height * scale);
                this.Width = (int)(Image.Width * scale);

                this.Left = (this.Parent.Width - this.Width ) / 2;
                this.Top = (this.Parent.ClientSize.Height - this.Height ) / 2;
            }
        }
    }

}
