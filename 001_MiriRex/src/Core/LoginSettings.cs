/*
 * Static fields hold process-wide login and window state: whether a login is needed, the window
 * geometry, the UI language, directory paths, the user credentials, the skin name and an exit
 * flag. They also hold the current top-level form. Nothing here loads or checks these values, so
 * any code can read or overwrite them at any time.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.Win32;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using static LorleRen.MiriRex.Core.Config.Translator;

namespace LorleRen.MiriRex.Core {
    public static class LoginSettings {
        public static bool NeedLogin;
        public static Size Resolution;
        public static System.Drawing.Point Location;
        public static Size Size;
        public static Language Language = new Language("EN", "English", "English");
        public static string versionNumber = "debug version";
        public static string CoreDir = @"";
        public static string ConfigName = "InventorIX";
        public static string ConfigDir = @"";
        public static string ConfigCoreDir = @"";
        public static string SkinDir = @"";
        public static string DataBaseDir = @"";
        public static string UserName = @"p";
        public static string Password = @"p";
        public static string Skin = "";
        public static bool Exit = false;
        /// <summary>
        /// Backing field for TopForm. It starts null until some code assigns a form, and the
        /// property adds no checks in either direction.
        /// </summary>
        private static System.Windows.Forms.Form topForm = null;

        public static System.Windows.Forms.Form TopForm {
            get { return topForm; }
            set { topForm = value; }
        }
    }
}
