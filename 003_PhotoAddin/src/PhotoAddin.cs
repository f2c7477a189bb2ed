/*
 * Runs the device camera dialog to take a still photo and reports the outcome through registry
 * values read by the host. Input parameters can set the directory, file name, resolution, quality,
 * error text and the names of both result keys; missing ones fall back to defaults. On success the
 * capture is moved to the target directory under the chosen name. The result key gets 0 for
 * success, 1 for an error and 3 for cancel, while the file key gets the name or two single quotes.
 * savedFileWithPath gives callers such as PhotoCellEditor the full path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Addins
{
    public class PhotoAddin : IAction
    {
        /// <summary>
        /// Registry key names for the outcome code and the file name; Run can replace them, and a
        /// replacement stays on this instance for later runs.
        /// </summary>
        private string RegistryKey = "photo_result";
        private string FileKey = "photo_file"; 
        private string FileName;
        public string savedFileWithPath;
        /// <summary>
        /// Static, so a no_camera_error_message parameter also changes the text for every later
        /// instance.
        /// </summary>
        public static string NoCameraErrorMessage = "Unfortunately this device"+
        " has no camera or it isn’t supported.";
        #region IAction Members

        public void Run(Dictionary<string, object> inputParams)
        {
            Microsoft.WindowsMobile.Forms.CameraCaptureDialog cameraDialog = null;
            try
            {
                // A NotSupportedException here is treated as a missing camera: Run reports code 1
                // and returns before writing any other registry value.
                cameraDialog = new Microsoft.WindowsMobile.Forms.CameraCaptureDialog();
            } 
            catch (NotSupportedException)
            {
                ShowNoCameraErrorMessage();                
                GS.RegistryHandler.Set(RegistryKey, 1);
                return;
            }

            // Cleared only after a dialog exists, so the early return keeps any earlier value.
            savedFileWithPath = null;

            if (inputParams.ContainsKey("path"))
            {
                cameraDialog.InitialDirectory = inputParams["path"].ToString();
            }
			else
            {
                cameraDialog.InitialDirectory = GS.RegistryHandler.Get("appdir") + @"\files\" + GS.RegistryHandler.Get("projectname");
            }

            if (!Directory.Exists(cameraDialog.InitialDirectory))
            {
                Directory.CreateDirectory(cameraDialog.InitialDirectory);
            }

            // Without a filename parameter, the name is built from a timestamp plus the client and
            // user ids and ends in .jpg.
            if (inputParams.ContainsKey("filename"))
            {
                FileName = inputParams["filename"].ToString();
                cameraDialog.DefaultFileName = inputParams["filename"].ToString();
            }else
                cameraDialog.DefaultFileName = "photo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") 
				+ "_" + GS.RegistryHandler.Get("clientid") 
				+ "_" + GS.RegistryHandler.Get("userid") + ".jpg";

            cameraDialog.Mode = Microsoft.WindowsMobile.Forms.CameraCaptureMode.Still;



            if (inputParams.ContainsKey("height"))
            {
                try
                {
                    // Height is set first and keeps the dialog's current width; width is set
                    // afterwards and keeps the new height. A value that will not convert is logged
                    // and replaced by 480 or 640, the same as a missing parameter.
                    cameraDialog.Resolution = new System.Drawing.Size(cameraDialog.Resolution.Width, Convert.ToInt32(inputParams["height"].ToString()));
                }
                catch (Exception)
                {
                    GS.Logger.Add(String.Format("Addin name: photoAddin. Can't convert height parameter to int"), LogLevel.Exception);
                    cameraDialog.Resolution = new System.Drawing.Size(cameraDialog.Resolution.Width, 480);
                }
            }else
                cameraDialog.Resolution = new System.Drawing.Size(cameraDialog.Resolution.Width, 480);



            if (inputParams.ContainsKey("width"))
            {
                try
                {
                    cameraDialog.Resolution = new System.Drawing.Size(Convert.ToInt32(inputParams["width"].ToString()), cameraDialog.Resolution.Height);
                }
                catch (Exception)
                {
                    GS.Logger.Add(String.Format("Addin name: photoAddin. Can't convert width parameter to int"), LogLevel.Exception);
                    cameraDialog.Resolution = new System.Drawing.Size(640, cameraDialog.Resolution.Height);
                }
            }else
                cameraDialog.Resolution = new System.Drawing.Size(640, cameraDialog.Resolution.Height);

           
            if (inputParams.ContainsKey("no_camera_error_message"))
            {
                NoCameraErrorMessage = inputParams["no_camera_error_message"].ToString();
            }
            

            if (inputParams.ContainsKey("quality"))
            {
                // Matched case-insensitively: medium and normal both map to Normal, and any other
                // text maps to Default. Without this parameter the dialog's quality is left
                // unchanged.
                string quality = inputParams["quality"].ToString().ToLower();

                switch (quality)
                {
                    case "low":
                        cameraDialog.StillQuality = Microsoft.WindowsMobile.Forms.CameraCaptureStillQuality.Low;
                        break;
                    case "medium":
                    case "normal":
                        cameraDialog.StillQuality = Microsoft.WindowsMobile.Forms.CameraCaptureStillQuality.Normal;
                        break;
                    case "high":
                        cameraDialog.StillQuality = Microsoft.WindowsMobile.Forms.CameraCaptureStillQuality.High;
                        break;
                    default:
                        cameraDialog.StillQuality = Microsoft.WindowsMobile.Forms.CameraCaptureStillQuality.Default;
                        break;
                }
            }
          
            if (inputParams.ContainsKey("return_key"))
            {
                RegistryKey = inputParams["return_key"].ToString();
            }
            if (inputParams.ContainsKey("file_key"))
            {
                FileKey = inputParams["file_key"].ToString();
            }
            

            
            // Starts as Cancel. Each caught failure sets code 1 and turns the result into Abort,
            // so the switch below also clears the file key. Other exception types are not caught
            // here.
            DialogResult r = DialogResult.Cancel;
            try
            {
                r = cameraDialog.ShowDialog();                
            } catch (NotSupportedException)
            {
                ShowNoCameraErrorMessage();
                GS.RegistryHandler.Set(RegistryKey, 1);
                r = DialogResult.Abort;
            } catch (ArgumentException)
            {
                ShowNoCameraErrorMessage();
                GS.RegistryHandler.Set(RegistryKey, 1);
                r = DialogResult.Abort;
            } catch (InvalidOperationException exc) {
                // Logs the file name, the directory and the camera presence flag, then shows a
                // generic message.
                GS.Logger.Add("Filename:_"+cameraDialog.DefaultFileName+"_", LogLevel.CriticalError);
                GS.Logger.Add("InitialDirectory:_" + cameraDialog.InitialDirectory + "_", LogLevel.CriticalError);
                GS.Logger.Add("SystemState.CameraPresent:"+Microsoft.WindowsMobile.Status.SystemState.CameraPresent.ToString(), LogLevel.CriticalError);
                ShowErrorMessage(exc);
                GS.RegistryHandler.Set(RegistryKey, 1);
                r = DialogResult.Abort;
            }
            
            // Results other than Abort, Cancel and OK write no registry value.
            switch(r) {
                // The result code was already set to 1 by the handler above, so only the file name
                // is cleared here.
                case DialogResult.Abort:
                    GS.RegistryHandler.Set(FileKey, "''");
                    break;

                // Code 3 marks a user cancel, distinct from error code 1.
                case DialogResult.Cancel:
                    GS.RegistryHandler.Set(FileKey, "''");
                    GS.RegistryHandler.Set(RegistryKey, 3);
                    break;

                case DialogResult.OK:
                    // The target is InitialDirectory plus DefaultFileName. If a file already
                    // exists there, nothing is copied and that path is still reported.
                    String newfilename = cameraDialog.InitialDirectory + "\\" + cameraDialog.DefaultFileName;
                    if (!File.Exists(newfilename))
                    {
                        // Copying with overwrite and then deleting moves the capture from where
                        // the dialog saved it.
                        File.Copy(cameraDialog.FileName, newfilename, true);
                        File.Delete(cameraDialog.FileName);
                    }

                    // Set the registry in the application variable
                    GS.RegistryHandler.Set(FileKey, cameraDialog.DefaultFileName);
                    // The file key gets only the bare file name, while savedFileWithPath gets the
                    // full path.
                    GS.RegistryHandler.Set(RegistryKey, 0);
                    savedFileWithPath = newfilename;
                    
                    break;
            }

            

        }
        private static void ShowNoCameraErrorMessage()
        {
            MessageBox.Show(GS.Translator.Translate("Addins.PhotoAddin.Errors.ThereIsNoCamera ", NoCameraErrorMessage, null).ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            GS.Logger.Add("Unsupported device for photo addin", LogLevel.CriticalError);
        }
        private static void ShowErrorMessage(Exception exc)
        {
            MessageBox.Show(GS.Translator.Translate("Addins.PhotoAddin.Errors.InvalidOperation ", "Invalid operation", null).ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            GS.Logger.Add(exc.InnerException, LogLevel.CriticalError);
            GS.Logger.Add(exc.StackTrace, LogLevel.CriticalError);
        }
        #endregion
    }
}
