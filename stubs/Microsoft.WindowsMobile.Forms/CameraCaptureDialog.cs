// Stand-in for Microsoft.WindowsMobile.Forms.CameraCaptureDialog (the Windows Mobile camera),
// with only the members PhotoAddin calls. ShowDialog opens a small window in place of the camera:
// Capture writes a blank picture of Resolution to InitialDirectory\DefaultFileName and answers OK
// (FileName is then that file); Cancel answers Cancel.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
    public enum CameraCaptureMode
    {
        Still
    }

    public enum CameraCaptureStillQuality
    {
        Default,
        Low,
        Normal,
        High
    }

    public class CameraCaptureDialog
    {
        private string fileName;

        public string InitialDirectory { get; set; }

        public string DefaultFileName { get; set; }

        public string FileName
        {
            get { return fileName; }
        }

        public CameraCaptureMode Mode { get; set; }

        public Size Resolution { get; set; }

        public CameraCaptureStillQuality StillQuality { get; set; }

        public DialogResult ShowDialog()
        {
            using (Form camera = new Form())
            {
                camera.Text = "Camera";
                camera.ClientSize = new Size(200, 40);
                camera.StartPosition = FormStartPosition.CenterScreen;

                Button capture = new Button();
                capture.Name = capture.Text = "Capture";
                capture.SetBounds(5, 5, 90, 30);
                // Unlike the real dialog, which takes a photo with the device camera, Capture here
                // saves a plain white JPEG sized by Resolution; Mode and StillQuality are never
                // read.
                capture.Click += delegate
                {
                    string path = Path.Combine(InitialDirectory ?? "", DefaultFileName);
                    using (Bitmap picture = new Bitmap(Resolution.Width, Resolution.Height))
                    using (Graphics g = Graphics.FromImage(picture))
                    using (FileStream file = File.Create(path))
                    {
                        g.Clear(Color.White);
                        picture.Save(file, ImageFormat.Jpeg);
                    }
                    fileName = path;
                    camera.DialogResult = DialogResult.OK;
                };

                Button cancel = new Button();
                cancel.Name = cancel.Text = "Cancel";
                cancel.SetBounds(105, 5, 90, 30);
                cancel.DialogResult = DialogResult.Cancel;

                camera.Controls.Add(capture);
                camera.Controls.Add(cancel);
                camera.CancelButton = cancel;
                return camera.ShowDialog();
            }
        }
    }
}
