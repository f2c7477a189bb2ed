/*
 * Draws a tooltip-style control that word-wraps a text to a maximum width. The three-argument
 * constructor splits the text into lines once and sizes the control to fit them. OnPaint then
 * draws those stored lines one line height apart. Lines are computed only at construction, so
 * changing Text or MaxWidth later neither rewraps nor resizes the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.Addins
{
    public class gTooltip : UserControl
    {
        Color _backColor;
        public Color backColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }
        private int maxWidth;
        public int MaxWidth
        {
            get { return maxWidth; }
            set { maxWidth = value; }
        }
        /// <summary>
        /// Nothing here assigns this, so it keeps its default value, Near.
        /// </summary>
        private StringAlignment textAlignment;
        public StringAlignment TextAlign
        {
            get { return textAlignment; }
        }

        private Rectangle calculatedRect;
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        /// <summary>
        /// Wrapped lines produced by CalculateTooltipSize and read by OnPaint.
        /// </summary>
        List<string> splittedList = new List<string>();
        
        private IContainer components;

        public gTooltip()
        {
            InitializeComponent();
            Text = "TESZT!";
        }

        public gTooltip(Color bgcolor, int maxwidth, string text)
        {
            InitializeComponent();

            this.Text = text;
            this.BackColor = bgcolor;
            this.maxWidth = maxwidth;

            this.CalculateTooltipSize();

            // With empty text no lines are made and calculatedRect keeps its zero size, so the
            // control ends up 0x0.
            this.Width = calculatedRect.Width;
            this.Height = calculatedRect.Height;
        }

        
        private void CalculateTooltipSize()
        {
            Brush textBrush = new SolidBrush(this.ForeColor);
            StringFormat stringFormat = new StringFormat();
            Graphics g = this.CreateGraphics();
            stringFormat.Alignment = textAlignment;

            splittedList.Clear();
            if (string.IsNullOrEmpty(Text))
                return;

            if (Text == null)
                return;
            

            // Effectively no line limit.
            int lineMaxNum = Int32.MaxValue;
            SizeF textSize;
            int lineHeight, lineNum, maxLineSize, tempLineWidth;
            float rectHeight;


            textSize = g.MeasureString(Text, this.Font);

            // The line height is the height of the whole text measured at once, and it is used for
            // every line.
            lineHeight = (int)textSize.Height;
            maxLineSize = 0;
            tempLineWidth = 0;
            lineNum = 0;
            rectHeight = 0;

            string[] word = text.Split(new char[]{' '});
            List<string> wordList = new List<string>();
            for (int i = 0; i < word.Length; i++)
            {
                wordList.Add(word[i]);
            }

            while (lineNum < lineMaxNum && wordList.Count > 0)
            {
                tempLineWidth = 0;

                //addig words to the line
                String tempLine = "";
                // Adds words greedily while the line, including a leading space, stays narrower
                // than maxWidth, so each wrapped line starts with a space.
                while (wordList.Count > 0 && ( g.MeasureString(tempLine + " " + wordList[0], this.Font)).Width < this.maxWidth)
                {
                    tempLine += " " + wordList[0];
                    wordList.RemoveAt(0);
                }

                //if the first word was too long, we'll cut it into more lines
                if (tempLine == "")
                {
                    // A word wider than maxWidth is cut by characters. The charNum == 0 test
                    // forces at least one character per line, so the loop always advances. With
                    // maxWidth 50 and a 120-pixel word, the word spreads over about three lines,
                    // and the unused remainder stays in wordList.
                    int charNum = 0;
                    tempLine = "";
                    while (charNum < wordList[0].Length && (charNum == 0 || (g.MeasureString(tempLine + wordList[0][charNum], this.Font)).Width < this.maxWidth))
                    {
                        tempLine += wordList[0][charNum++];
                    }
                    wordList[0] = wordList[0].Substring(charNum);
                    if (wordList[0].Length == 0)
                        wordList.RemoveAt(0);
                    // A line's width is its measured width plus one pixel, and the widest line
                    // sets the control width.
                    tempLineWidth += Convert.ToInt32(g.MeasureString(tempLine, this.Font).Width) + 1;
                    splittedList.Add(tempLine);
                }
                else{
                    tempLineWidth += Convert.ToInt32(g.MeasureString(tempLine, this.Font).Width) + 1;
                    splittedList.Add(tempLine);
                }
                rectHeight += lineHeight;
                if (maxLineSize < tempLineWidth)
                    maxLineSize = tempLineWidth;

                lineNum++;
            }

            // The height is the line count times the line height, e.g. three lines of 13 pixels
            // give 39.
            calculatedRect = new Rectangle(0,0,maxLineSize,(int)rectHeight);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Brush textBrush = new SolidBrush(this.ForeColor);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = textAlignment;

            
            using (Pen pen = new Pen(this.BackColor))
            {
                // Outlines the computed area in the background colour.
                e.Graphics.DrawRectangle(pen, this.calculatedRect);
                
            }
            if (Text == null)
                return;

            int lineHeight = (int)e.Graphics.MeasureString(Text, this.Font).Height;
            // Each line is drawn in a box maxWidth wide and as tall as the parent's client area,
            // moved down one line height per line and one pixel in from the left.
            int parentheight = this.Parent.ClientRectangle.Height;
            int lineNum = 0;
            float rectHeight = 0;
            float marginLeft = 1;
            
            while (splittedList.Count > 0 && lineNum < splittedList.Count)
            {
                

                e.Graphics.DrawString(splittedList[lineNum], this.Font, textBrush, new RectangleF(marginLeft, rectHeight, maxWidth, parentheight), stringFormat);

                rectHeight += lineHeight;
                lineNum++;                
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
            this.AutoScaleMode = AutoScaleMode.None;
            this.Name = "MvTooltip";
            this.Size = new System.Drawing.Size(1, 1);
            this.ResumeLayout(false);

        }
        
    }
}
