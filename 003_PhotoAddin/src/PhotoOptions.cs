/*
 * Groups photo capture settings as public fields with defaults such as 640x480, medium quality and
 * the jpg format. Directory and FileName are computed from registry values when an instance is
 * created.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Addins
{
    public class PhotoOptions
    {
        public string Mode = "interactive";
        public string Target = "file";
        public string FileName;
        /// <summary>
        /// Read from the registry once for each instance, at construction.
        /// </summary>
        public string Directory = (GS.RegistryHandler.Get("appdir") + @"\files\" + GS.RegistryHandler.Get("projectname"));
        public string Table;
        public string Field;
        public string IdField;
        public string RecordId;
        public int Width = 640;
        public int Height = 480;
        public string Flash = "on";
        /// <summary>
        /// Field initializers run before the constructor body, so FileName takes this jpg
        /// extension; changing Format later leaves FileName as it was.
        /// </summary>
        public string Format = "jpg";
        public string Quality = "medium";
        public bool ShowWarnings = false;
        public bool IsCasio = false;
        public string NoCameraErrorMessage = "Unfortunately this device" +
        " has no camera or it isn’t supported.";
        public string RegistryKey = "photo_result";
        public string FileKey = "photo_file"; 

        /// <summary>
        /// Creates new photooptions.
        /// </summary>
        public PhotoOptions()
        {
            //Default file name which could be set at later point
            FileName = "photo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + GS.RegistryHandler.Get("clientid") + "_" + GS.RegistryHandler.Get("userid") + "." + Format;
        }
    }
}
