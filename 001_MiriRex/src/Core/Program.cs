using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.Core.UI;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core
{
    /// <summary>
    /// MiriRex: loads the configuration chosen in the ConfigSelector and starts the application it defines.
    /// </summary>
    public class Program : GS
    {
        internal static Global globalState = null;
        internal static Logger Log = null;
        internal static Translator translator = null;
        internal static InputPanel InputPanel = new InputPanel();
        internal static bool databaseExists = true;
        internal static bool IsSyncRunning = false;
        internal static int oneCharWidth = 8;
        internal static Point LastMousePosition = Point.Empty;

        private static Dictionary<string, object> pictureCache = new Dictionary<string, object>();
        private static Form loadForm = null;

        [STAThread]
        static void Main()
        {
            if (!LoadConfiguration(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                return;
            if (CheckLicense())
                Start();
            Exit();
        }

        /// <summary>
        /// Loads the configuration in coreDir\ConfigName\Config: log, configuration selector, translator,
        /// load screen, then Global (libraries, appdef, menus, tables and database, panels).
        /// Returns false when there is nothing to start.
        /// </summary>
        internal static bool LoadConfiguration(string coreDir)
        {
            LoginSettings.CoreDir = coreDir;
            Log = new Logger(LogLevel.WARNING, coreDir);

            ArrayList configNames = new ArrayList();
            foreach (string dir in Directory.GetDirectories(coreDir))
                if (File.Exists(Path.Combine(Path.Combine(dir, "Config"), "appdef.xml")))
                    configNames.Add(Path.GetFileName(dir));
            if (configNames.Count == 0)
            {
                Log.Add("No configuration in " + coreDir, LogLevel.Error);
                MessageBox.Show(Config.Translator.ToLanguage("Core.Config.Exception.NoConfig", "No configuration in '{0}'", coreDir).ToString(), "MiriRex");
                return false;
            }
            configNames.Sort();

            ConfigSelector selector = new ConfigSelector(configNames);
            if (selector.NeedToShow)
            {
                selector.Size = Screen.PrimaryScreen.WorkingArea.Size;
                selector.ShowDialog();
            }
            if (selector.Exit)
                return false;
            LoginSettings.ConfigName = selector.ConfigName;
            LoginSettings.UserName = selector.UserName;
            LoginSettings.Password = selector.Password;
            LoginSettings.Language = selector.Language;
            LoginSettings.Skin = selector.Skin;
            LoginSettings.NeedLogin = selector.NeedLogin;
            LoginSettings.ConfigDir = coreDir + @"\" + LoginSettings.ConfigName + @"\Config";
            LoginSettings.SkinDir = coreDir + @"\" + LoginSettings.ConfigName + @"\Skins";
            LoginSettings.DataBaseDir = coreDir + @"\" + LoginSettings.ConfigName + @"\Database";
            LoginSettings.ConfigCoreDir = coreDir + @"\" + LoginSettings.ConfigName + @"\";
            translator = new Translator(LoginSettings.Language);

            LoadScreen loadScreen = new LoadScreen(null, null);
            loadScreen.Dock = DockStyle.Fill;
            loadForm = new Form();
            loadForm.Text = "MiriRex";
            loadForm.Controls.Add(loadScreen);
            loadForm.Show();
            LoadScreen.SetStatus(translator.Translate("Core.Load.Configuration", "Load configuration {0}", LoginSettings.ConfigName));
            Application.DoEvents();

            globalState = new Global(LoginSettings.ConfigName);
            if (!string.IsNullOrEmpty(LoginSettings.Skin))
                globalState.Skin = LoginSettings.Skin;
            if (!databaseExists)
                CreateDatabase();
            SyncConfig.Library.Init(globalState);
            return true;
        }

        /// <summary>
        /// The licence check, once configuration, database and translator are up. While the application is
        /// blocked its start event does not run: only the sync module is offered, its settings and then a sync
        /// (none while the sync is blocked too), and the program ends. True when the application may start.
        /// </summary>
        internal static bool CheckLicense()
        {
            SetGlobalSate(globalState);
            License.Validation.Validate();
            if (!License.Validation.IsMiriRexBlocked)
                return true;
            loadForm.Close();
            if (!License.Validation.IsMobiSyncBlocked)
            {
                if (new SyncConfig.Functions.SetupForm().ShowDialog() == DialogResult.OK)
                    SyncConfig.Library.StartSyncClient(null);
            }
            return false;
        }

        /// <summary>
        /// The application's own start, once configuration, database and translator are up:
        /// the loaded configuration becomes the program's state and the appdef's start event
        /// (std.on_start) runs; it usually shows the main menu and returns when that is closed.
        /// </summary>
        internal static void Start()
        {
            SetGlobalSate(globalState);
            if (globalState["appdir"] == null)
                globalState["appdir"] = LoginSettings.CoreDir;
            oneCharWidth = Math.Max(1, TextRenderer.MeasureText("0", Control.DefaultFont, Size.Empty, TextFormatFlags.NoPadding).Width);
            loadForm.Close();
            globalState.Executor.HandleEvent("std.on_start");
        }

        private static void Exit()
        {
            globalState.DatabaseManager.DisconnectAll();
            Log.Close();
        }

        // A new, empty database is filled by the SQL script shipped with the configuration: Database\<name>.sql
        private static void CreateDatabase()
        {
            string script = LoginSettings.DataBaseDir + @"\" + globalState.dbName + ".sql";
            if (globalState.connection == null || !File.Exists(script))
                return;
            LoadScreen.SetStatus(translator.Translate("Core.Load.Database", "Create database {0}", globalState.dbName));
            Application.DoEvents();
            globalState.connection.ExecuteScript(script);
            // the sync's own tables, as SyncClient makes them in a new database: the first sync fills this one
            globalState.connection.ExecuteScript(LoginSettings.CoreDir + @"\Sync\CreateSyncTables.sql");
            globalState.connection.ExecuteScript(LoginSettings.CoreDir + @"\Sync\FillNewDatabase.sql");
            databaseExists = true;
        }

        #region Pictures and icons: CoreDir\<dir>\<name>.<ext>, by default from DefaultSkins; null when there is none

        internal static Icon GetIcon(string name)
        {
            return GetIcon(name, "DefaultSkins");
        }

        internal static Icon GetIcon(string name, string dir)
        {
            return GetIcon(name, 0, dir);
        }

        internal static Icon GetIcon(string name, int size, string dir)
        {
            string file = FindFile(name, dir, ".ico");
            if (file == null)
                return null;
            if (!pictureCache.ContainsKey(file + "|" + size))
                pictureCache[file + "|" + size] = size > 0 ? new Icon(file, size, size) : new Icon(file);
            return pictureCache[file + "|" + size] as Icon;
        }

        internal static Bitmap GetPicture(string name)
        {
            return GetPicture(name, "DefaultSkins");
        }

        internal static Bitmap GetPicture(string name, string dir)
        {
            string file = FindFile(name, dir, ".png", ".bmp", ".jpg", ".gif");
            if (file == null)
                return null;
            if (!pictureCache.ContainsKey(file))
                pictureCache[file] = new Bitmap(file);
            return pictureCache[file] as Bitmap;
        }

        internal static void ClearPictureCache()
        {
            pictureCache.Clear();
        }

        private static string FindFile(string name, string dir, params string[] extensions)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (string extension in extensions)
            {
                // GDI+ opens the file itself: the path in this system's form
                string file = Path.Combine(LoginSettings.CoreDir, dir.Replace('\\', Path.DirectorySeparatorChar), name + extension);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        #endregion

        // Sent with WM_PAINT (0x0F) after Invalidate: the control repaints now.
        internal static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control != null && msg == 0x0F)
                control.Update();
            return 0;
        }
    }
}
