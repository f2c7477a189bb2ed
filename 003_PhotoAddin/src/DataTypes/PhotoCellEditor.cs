/*
 * Provides the in-cell editor for a photo field: a control split into a Show button that opens the
 * current file and a Take picture button that captures a new one. The owner reads FileName after
 * editing, so a new capture only takes effect once that value is saved back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorleRen.MiriRex.MvInterface;
using System.Collections.Generic;

namespace LorleRen.MiriRex.Addins.DataTypes
{
    public class PhotoCellEditor : UserControl
    {
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value;  }
        }

        private MvButton showButton, takeButton;


        /// <summary>
        /// Each button gets half the rectangle width, e.g. a width of 101 gives two 50-pixel
        /// buttons side by side.
        /// </summary>
        public PhotoCellEditor(Rectangle rect, string filename)
        {
            FileName = filename;

            Graphics g = this.CreateGraphics();

            showButton = new MvButton();
            showButton.Text = "Show";
            showButton.Height = this.Height;
            this.Controls.Add(showButton);
            showButton.Width = rect.Width / 2;
            showButton.Left = 0;
            showButton.Top = 0;
            showButton.Click += new EventHandler(showButton_Click);

            takeButton = new MvButton();
            takeButton.Text = "Take picture";
            showButton.Height = (int)g.MeasureString(showButton.Text, showButton.Font).Height;
            this.Controls.Add(takeButton);
            takeButton.Width = rect.Width / 2;
            takeButton.Left = showButton.Right;
            takeButton.Top = 0;
            takeButton.Click += new EventHandler(takeButton_Click);

            this.Width = rect.Width;
            this.Height = rect.Height;

            this.Top = rect.Top;
            this.Left = rect.Left;


        }

        /// <summary>
        /// Runs the camera action with no parameters, so the directory and file name come from its
        /// defaults; a cancelled or failed capture keeps the previous file name.
        /// </summary>
        void takeButton_Click(object sender, EventArgs e)
        {
            PhotoAddin photoAddin = new PhotoAddin();
            photoAddin.Run(new Dictionary<string, object>());
            if (!String.IsNullOrEmpty(photoAddin.savedFileWithPath))
                fileName = photoAddin.savedFileWithPath;
        }

        /// <summary>
        /// Opens the file with the system's default handler, and only when a name is set and the
        /// file exists.
        /// </summary>
        void showButton_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                if (System.IO.File.Exists(fileName))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName, null));
                }
            }
        }

        /// <summary>
        /// Keeps the two halves filling the control whenever its size changes.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            showButton.Width = this.Width / 2;
            takeButton.Width = this.Width / 2;

            showButton.Height = this.Height;
            takeButton.Height = this.Height;

            takeButton.Left = showButton.Right;
        }
        

 
    }
}
