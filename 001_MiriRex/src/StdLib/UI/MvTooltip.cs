/*
 * Draws word-wrapped text in a control sized to fit it. The full constructor stores the color,
 * width limit and text, then calls CalculateTooltipSize. That method splits the text into lines
 * narrower than maxWidth, keeps them in splittedList and records their bounding rectangle, which
 * the constructor copies into the control's size. OnPaint reads the same list and rectangle to
 * draw a border and the lines. Setting Text or MaxWidth later does not recompute the lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.UI
{
    internal class MvTooltip : UserControl
    {
        private Color _backColor;
        private int maxWidth;
        private StringAlignment textAlignment;

        private Rectangle calculatedRect;

        private IContainer components;

        public Color backColor
        {
            get { return this._backColor; }
            set { this._backColor = value; }
        }

        public int MaxWidth
        {
            get { return this.maxWidth; }
            set { this.maxWidth = value; }
        }

        public StringAlignment TextAlign
        {
            get { return this.textAlignment; }
        }

        private string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Filled by CalculateTooltipSize and read by OnPaint, which draws one stored line per row.
        /// </summary>
        private List<string> splittedList = new List<string>();

        public MvTooltip()
        {
            InitializeComponent();

            this.Text = "TESZT!";
        }

        public MvTooltip(Color bgcolor, int maxwidth, string text)
        {
            InitializeComponent();

            this.Text = text;
            // This sets the control's BackColor, which OnPaint uses as the border pen color, not
            // the separate backColor property.
            this.BackColor = bgcolor;
            this.maxWidth = maxwidth;

            CalculateTooltipSize();

            this.Width = calculatedRect.Width;
            this.Height = calculatedRect.Height;
        }

        private void CalculateTooltipSize()
        {
            Graphics gr = this.CreateGraphics();

            splittedList.Clear();

            if (string.IsNullOrEmpty(Text)) return;

            if (this.Text == null) return;

            int maxLines = int.MaxValue;

            // The height of the whole Text is measured once and used as the height of every line.
            int lineheight = (int)gr.MeasureString(Text, this.Font).Height;

            int lineWidth = 0, tooltipWidth = 0, currentLine = 0;
            float tooltipHeight = 0f;

            List<string> list = new List<string>(this.text.Split(' '));

            while (currentLine < maxLines && list.Count > 0)
            {
                lineWidth = 0;

                string line = "";

                // Greedily appends words while the line plus the next word measures under
                // maxWidth, so each filled line starts with a space. If " ab cd" measures 80 and "
                // ab cd ef" measures 110 with maxWidth 100, the line is " ab cd" and "ef" begins
                // the next line.
                while (list.Count > 0 && gr.MeasureString(line + " " + list[0], this.Font).Width < maxWidth)
                {
                    line += " " + list[0];
                    list.RemoveAt(0);
                }

                // No whole word fit, so the first word alone is too wide: it takes as many leading
                // characters as stay under maxWidth and leaves the rest in the list for the next
                // line.
                if (line == "")
                {
                    int frontwardConcatIndex;
                    for (frontwardConcatIndex = 0;
                        frontwardConcatIndex < list[0].Length &&
                        gr.MeasureString(line + list[0][frontwardConcatIndex], this.Font).Width <
                        maxWidth; line += list[0][frontwardConcatIndex++]) ;
                    list[0] = list[0].Substring(frontwardConcatIndex);
                    // One pixel is added to the rounded measured width.
                    lineWidth += Convert.ToInt32(gr.MeasureString(line, this.Font).Width) + 1;

                    this.splittedList.Add(line);
                }
                else
                {
                    lineWidth += Convert.ToInt32(gr.MeasureString(line, this.Font).Width) + 1;
                    this.splittedList.Add(line);
                }

                // Height grows by one line height per produced line, while the width keeps the
                // widest line.
                tooltipHeight += lineheight;

                if (tooltipWidth < lineWidth) tooltipWidth = lineWidth;

                currentLine++;
            }

            // The rectangle sits at the origin, so the painted border lines up with the control's
            // top-left corner.
            calculatedRect = new Rectangle(0, 0, tooltipWidth, (int)tooltipHeight);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Brush b = new SolidBrush(this.ForeColor);
            StringFormat sf = new StringFormat();

            sf.Alignment = textAlignment;

            using (Pen rectpen = new Pen(this.BackColor))
            {
                e.Graphics.DrawRectangle(rectpen, calculatedRect);
            }

            if (this.Text == null) return;

            int lineheight = (int)e.Graphics.MeasureString(Text, this.Font).Height;

            int parentheight = this.Parent.ClientRectangle.Height;

            float linepos = 0;
            int i = 0;

            // Every line starts at x = 1 in a box maxWidth wide and as tall as the parent's client
            // area. Each line is drawn one line height below the previous one.
            for (float xpos = 1; splittedList.Count > 0 && i < splittedList.Count; i++)
            {
                e.Graphics.DrawString(splittedList[i], this.Font, b, new RectangleF(xpos,
                    linepos, maxWidth, parentheight), sf);

                linepos += lineheight;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts at 1×1 pixels; only the full constructor resizes the control to the calculated
        /// rectangle.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = AutoScaleMode.None;
            this.Name = "MvTooltip";
            this.Size = new Size(1, 1);
            this.ResumeLayout(false);
        }
    }
}
