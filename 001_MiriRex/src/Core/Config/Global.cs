/*
 * Central application state that the rest of the program reaches through IGlobalState. Its
 * constructor creates the executor, registry handler, image manager and database server,
 * XOR-decodes the XML config files, runs the readers that fill the action, data type, menu, table
 * and panel dictionaries, creates the window manager, and then encodes the files again. A registry
 * with lowercased keys is exposed through the indexer, whose getter also computes date and time
 * values and formats stored values for text, integer or SQL use based on key suffixes. It also
 * resolves skin pictures and icons and paints backgrounds cut from a screen-sized bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.UI;
using System.Windows.Forms;
using System.Drawing;
using LorleRen.MiriRex.MvInterface.Database;
using System.Runtime.InteropServices;

// Available version strings:
// pda, ostype, osversion

namespace LorleRen.MiriRex.Core.Config
{
    public class Global : IGlobalState
    {
        /// <summary>
        /// Stored through the indexer, so the real registry key is its lowercased form; its
        /// appearance. prefix also keeps a failed lookup out of the error log.
        /// </summary>
        private const string REGKEY_SKIN = "Appearance.Skin";

        /// <summary>
        /// Native call from coredll.dll; the SYSTEM_INFO struct below has to keep its field order
        /// so it matches the native layout.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

        private ImageManager imageManager;
        private Executor executor;
        private WindowManager windowManager;
        private RegistryHandler registryHandler;
        /// <summary>
        /// These dictionaries start empty and are filled by the readers called in the constructor.
        /// </summary>
        internal Dictionary<string, IAction> Actions = new Dictionary<string, IAction>();
        internal Dictionary<string, IDataTypeFactory> DataTypes = new Dictionary<string, IDataTypeFactory>();
        internal Dictionary<string, MenuDescriptor> Menus = new Dictionary<string, MenuDescriptor>();
        internal Dictionary<string, TableDescriptor> Tables = new Dictionary<string, TableDescriptor>();
        internal Dictionary<string, PanelDescriptor> Panels = new Dictionary<string, PanelDescriptor>();

        internal IConnection connection = null;
        /// <summary>
        /// Built by AppDefReader from this instance and passed to the WindowManager as its start
        /// context.
        /// </summary>
        internal Context AppDef = null;
        internal string dbName;

        /// <summary>
        /// Backing store for the indexer; every key is stored lowercased.
        /// </summary>
        Dictionary<string, object> registry = new Dictionary<string, object>();
        /// <summary>
        /// XOR keys for EncodeXmls; both hold 16 bytes, so wrapping the index at key1.Length fits
        /// either one.
        /// </summary>
        static byte[] key1 = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10 };
        static byte[] key2 = new byte[] { 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };

        /// <summary>
        /// Read by the window manager's system menu popup to enable items that need one selected
        /// row or allow several.
        /// </summary>
        internal int SelectedRowCount = 0;

        AbstractServer databaseServer = null;

        public struct SYSTEM_INFO
        {
            public uint dwOemId;
            public uint dwPageSize;
            public uint lpMinimumApplicationAddress;
            public uint lpMaximumApplicationAddress;
            public uint dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public uint dwProcessorLevel;
            public uint dwProcessorRevision;
        };

        #region IGlobalState Members

        public IRegistryHandler RegistryHandler
        {
            get { return registryHandler; }
        }

        public IWindowManager WindowManager
        {
            get { return windowManager; }
        }

        public IExecutor Executor
        {
            get { return executor; }
        }

        public ITranslator Translator
        {
            get { return Program.translator; }
        }

        public ILogger Logger
        {
            get { return Program.Log; }
        }

        public IDatabaseManager DatabaseManager
        {
            get { return DatabaseServer; }
        }

        public IConnection DatabaseConnection
        {
            get
            {
                return connection;
            }
        }

        public IImageManager ImageManager
        {
            get { return imageManager; }
        }

        #endregion

        public IDatabaseManager DatabaseServer
        {
            get
            {
                return databaseServer;
            }
        }

        /// <summary>
        /// Maps each XML file path decoded at startup to the key used, so the encode pass applies
        /// the same key again and leaves files that were plain to begin with untouched.
        /// </summary>
        private static Dictionary<string, byte[]> xmlKeys = new Dictionary<string, byte[]>();

        public object this[string key]
        {
            get
            {
                bool isdb = false;
                bool isAsText = false;
                bool isAsInt32 = false;

                // Suffixes are stripped in the order _db, _text, _asint, so they combine only when
                // written in reverse: "amount_asint_db" becomes "amount" with both flags set,
                // while "amount_db_text" only loses _text and looks up "amount_db". Each check
                // requires at least two characters before the suffix.
                if (key.Length > 4 && key.LastIndexOf("_db") == key.Length - 3)
                {
                    key = key.Remove(key.Length - 3, 3);
                    isdb = true;
                }
                if (key.Length > 6 && key.LastIndexOf("_text")==key.Length-5)
                {
                    key = key.Remove(key.Length - 5, 5);
                    isAsText = true;
                }
                if (key.Length > 7 && key.LastIndexOf("_asint") == key.Length - 6)
                {
                    key = key.Remove(key.Length - 6, 6);
                    isAsInt32 = true;
                }

                string lookupKey = key.ToLower();
                // Computed keys answer before the registry and ignore _text and _asint. With _db,
                // date comes back as yyyy-MM-dd in single quotes; without it, the format uses the
                // full month name (yyyy-MMMM-dd).
                if (lookupKey == "todaysqlstring" || lookupKey == "date")
                {
                    if (isdb)
                    {
                        return "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                    }
                    else
                        return DateTime.Now.ToString("yyyy-MMMM-dd");
                }
                else if (lookupKey == "datetime")
                {
                    if (isdb)
                    {
                        return "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }
                    else
                        return DateTime.Now.ToString("yyyy-MMMM-dd HH:mm:ss");
                }
                else if (lookupKey == "time")
                {
                    // With _db, time returns the full quoted date and time rather than only the
                    // time of day.
                    if (isdb)
                    {
                        return "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }
                    else
                        return DateTime.Now.ToString("HH:mm:ss");
                }
                else if (lookupKey == "current_ticks") // milliseconds since the system started
                {
                    if (isdb)
                    {
                        return "'" + System.Environment.TickCount.ToString() + "'";
                    }
                    else
                        return System.Environment.TickCount.ToString();
                }

                object returnValue = null;
                if (registry.TryGetValue(lookupKey, out returnValue))
                {
                    // _text turns null or DBNull into an empty string and removes one pair of
                    // enclosing single quotes.
                    if (isAsText)
                    {
                        if (returnValue == null || returnValue == DBNull.Value)
                            returnValue = string.Empty;
                        else
                        {
                            string retStr = returnValue.ToString();
                            if (retStr.IndexOf("'") == 0 && retStr.LastIndexOf("'") == retStr.Length - 1)
                                retStr = retStr.Remove(retStr.Length - 1, 1).Remove(0, 1);
                            returnValue = retStr;
                        }
                    }
                    // _asint goes through double and truncates toward zero, so "12.7" gives 12; a
                    // value that cannot be converted is kept unchanged.
                    if (isAsInt32)
                    {
                        try
                        {
                            double retdouble = Convert.ToDouble(returnValue);
                            returnValue = (int)retdouble;
                        }
                        catch (Exception) { }
                    }

                    // _db gives the bare word NULL for null, DBNull or the text null in any case.
                    // Anything else has one enclosing pair of quotes removed, inner quotes doubled
                    // and is wrapped in single quotes: O'Brien becomes 'O''Brien', and 42 from
                    // _asint becomes '42'.
                    if (isdb)
                    {
                        if (returnValue == null || returnValue == DBNull.Value)
                            returnValue = "NULL";
                        else
                        {
                            // Everything passed to the database as string should be quoted
                            string retStr = returnValue.ToString();
                            if (retStr.IndexOf("'") == 0 && retStr.LastIndexOf("'") == retStr.Length - 1)
                                retStr = retStr.Remove(retStr.Length - 1, 1).Remove(0, 1);
                            if (retStr.ToLower() == "null")
                                returnValue = "NULL";
                            else
                            {
                                retStr = retStr.Replace("'", "''");
                                returnValue = "'" + retStr + "'"; 
                            }
                        }
                    }
                    return returnValue;
                }
                else
                {
                    // A missing key is logged by its suffix-stripped name unless it starts with
                    // appearance., then falls back to NULL for _db, an empty string for _text and
                    // null otherwise.
                    if (!lookupKey.StartsWith("appearance."))
                        Logger.Add(string.Format("Registry key {0} not found", key), LogLevel.Error);
                    if (isdb) return "NULL";
                    if (isAsText) return string.Empty;
                    return null;
                }
            }
            set
            {
                string lookupKey = key.ToLower();
                if (registry.ContainsKey(lookupKey))
                {
                    // The statuspanel entry holds a Control. The first assignment stores the value
                    // itself, and later ones only change that control's Text, repaint it and pump
                    // messages so the new text is drawn before the caller continues.
                    if (lookupKey == "statuspanel")
                    {
                        (registry[lookupKey] as Control).Text = value as string;
                        (registry[lookupKey] as Control).Invalidate();
                        Application.DoEvents();
                    }
                    else
                    {
                        registry[lookupKey] = value;
                    }
                }
                else
                {
                    registry.Add(lookupKey, value);
                }
            }
        }

        /// <summary>
        /// Falls back to defaultValue only when the indexer returns null, so a key with the _db or
        /// _text suffix never uses the default.
        /// </summary>
        public object GetRegValue(string key, object defaultValue)
        {
            object retValue = this[key];
            if (retValue == null)
                retValue = defaultValue;
            return retValue;
        }

        private string skinName;
        public string Skin
        {
            get { return skinName; }
            // Clears the picture cache so images are loaded again from the new skin. The registry
            // receives Default when the name is empty, while the field keeps the empty value.
            set 
            {
                skinName = value;
                Program.ClearPictureCache();
                this[REGKEY_SKIN] = string.IsNullOrEmpty(skinName) ? "Default" : skinName;
            }
        }

        public System.Drawing.Icon GetIcon(string name)
        {
            // Looks in the skin folder under the config name first, then falls back to Program's
            // lookup without a folder; GetPicture below follows the same order.
            Icon img = Program.GetIcon(name, LoginSettings.ConfigName + @"\Skins\" + Skin);
            if (img == null)
                img = Program.GetIcon(name);
            return img;
        }

        public System.Drawing.Bitmap GetPicture(string name)
        {
            Bitmap img = Program.GetPicture(name, LoginSettings.ConfigName + @"\Skins\" + Skin);
            if (img == null)
                img = Program.GetPicture(name);
            return img;
        }

        /// <summary>
        /// Treats the bitmap as stretched over the whole primary screen and draws only the part
        /// behind clipRect, so neighbouring controls line up into one picture. Example: a
        /// 480-pixel-wide bitmap on a 240-pixel screen with the clip at screen x 60 and width 120
        /// gives source x 120 and width 240. Integer division truncates each value.
        /// </summary>
        internal void PaintControlBackground(Control window, Rectangle clipRect, Graphics g, Bitmap bitmap)
        {
            if (bitmap != null)
            {
                Rectangle screenRect = window.RectangleToScreen(clipRect);
                Rectangle rSource = new Rectangle(
                    bitmap.Width * screenRect.Left / Screen.PrimaryScreen.Bounds.Width,
                    bitmap.Height * screenRect.Top / Screen.PrimaryScreen.Bounds.Height,
                    bitmap.Width * screenRect.Width / Screen.PrimaryScreen.Bounds.Width,
                    bitmap.Height * screenRect.Height / Screen.PrimaryScreen.Bounds.Height);
                g.DrawImage(bitmap, clipRect,
                            rSource,
                            GraphicsUnit.Pixel);
            }
        }

        public void PaintBackground(string name, Control window, Rectangle clipRect, Graphics g, bool l)
        {
            Bitmap bitmap = GetPicture(name);
            if (bitmap != null)
                PaintControlBackground(window, clipRect, g, bitmap);
        }

        public void PaintBackground(string type, Control window, Rectangle clipRect, Graphics g)
        {
            Bitmap bitmap = null;
            if (bitmap != null)
                PaintControlBackground(window, clipRect, g, bitmap);
        }

        /// <summary>
        /// Passes straight through to the Enabled flag of Program's input panel.
        /// </summary>
        public bool InputPanel
        {
            get
            {
                return Program.InputPanel.Enabled;
            }
            set
            {
                Program.InputPanel.Enabled = value;
            }
        }

        /// <summary>
        /// XOR-codes every .xml file in path in place. A file whose first byte is '&lt;' or 0xEF
        /// counts as plain: only such files are encoded, and only files not starting that way are
        /// decoded, so each pass skips files that are already in the wanted state.
        /// </summary>
        private void EncodeXmls(bool IsEncrypt, string path)
        {
            string[] files = Directory.GetFiles(path, "*.xml");
            foreach (string f in files)
            {
                FileStream reader = File.OpenRead(f);
                int keyIndex = 0;
                int b = reader.ReadByte();
                byte writeByte = (byte)b;
                byte[] key = null;
                if (((writeByte == '<' || writeByte == 0xEF) && IsEncrypt)
                || (writeByte != '<' && writeByte != 0xEF && !IsEncrypt))
                {
                    if (IsEncrypt)
                        xmlKeys.TryGetValue(f, out key);
                    else
                    {
                        // On decode, a first byte of 0x64 selects key2 and any other byte selects
                        // key1. The choice is recorded in xmlKeys, and a path that is already
                        // recorded makes Add throw.
                        if (writeByte == 0x64)
                            key = key2;
                        else
                            key = key1;
                        xmlKeys.Add(f, key);
                    }

                    // On encode, key stays null for files that were not decoded in this run, so
                    // those files are left as they are.
                    if (key != null)
                    {
                        // The whole file is XORed into memory first, because the original is
                        // deleted and recreated before the result is written. An empty file reads
                        // -1 at once and, on decode, is rewritten empty.
                        MemoryStream writer = new MemoryStream();
                        while (b >= 0)
                        {
                            writeByte = (byte)((byte)b ^ key[keyIndex]);
                            keyIndex++;
                            if (keyIndex >= key1.Length)
                                keyIndex = 0;
                            writer.WriteByte(writeByte);
                            b = reader.ReadByte();
                        }
                        reader.Close();
                        File.Delete(f);

                        FileStream writer2 = File.Create(f);
                        writer.WriteTo(writer2);
                        writer2.Close();
                        writer.Close();
                    }
                }
                reader.Close();
            }
        }

        public Global(string configName)
        {
            // Removes any file named registry from the working directory, so each run starts
            // without one.
            if (File.Exists("registry"))
                File.Delete("registry");

            // Culture-independent format used by ConvertToDouble, with "." as the separator. It is
            // static but only set here, so ConvertToDouble called before the first Global parses
            // with the current culture.
            numberFormat = new System.Globalization.NumberFormatInfo();
            numberFormat.CurrencyDecimalSeparator = ".";

            #region Initialize Objects
            executor = new Executor();
            registryHandler = new RegistryHandler();
            imageManager = new ImageManager();

            // The database lives in a Database folder under the config name inside the core
            // directory.
            string dbPath = LoginSettings.CoreDir + @"\" + LoginSettings.ConfigName + @"\Database";
            databaseServer = new SqlMobileServer(dbPath);

            #endregion

            #region Load config files
            Program.Log.AddInfo("Load config files from " + LoginSettings.ConfigDir);
            // decode xml's
            EncodeXmls(false, LoginSettings.ConfigDir);
            EncodeXmls(false, LoginSettings.CoreDir);
            
            // Readers run in this order because MenuReader receives the Actions that LibReader
            // fills, and the table and panel readers and the window manager use this instance and
            // AppDef. All of it happens between decoding and encoding, while the XML files are
            // plain.
            LibReader.ReadLibXmls(ref Actions, ref DataTypes);
            AppDef = AppDefReader.CreateAppdef(this);
            MenuReader.ReadMenus(ref Menus, Actions);
            TableReader.ReadTables(ref Tables, this);
            PanelReader.ReadPanel(ref Panels, this);
            windowManager = new WindowManager(AppDef);
            #endregion

            // Read current skin
            // the last skin is restored at application startup
            Skin = GetRegValue(REGKEY_SKIN, "Default") as string;

            // encode it again:
            EncodeXmls(true, LoginSettings.ConfigDir);
            EncodeXmls(true, LoginSettings.CoreDir);

            #region Set Platform dependent strings
            SYSTEM_INFO sys_info = new SYSTEM_INFO();
            // A failing native call is ignored, and the device strings below do not depend on its
            // result.
            try
            {
                sys_info = new SYSTEM_INFO();
                GetSystemInfo(ref sys_info);
            }
            catch (Exception)
            {
            }
            // PDA Variables
            this["deviceinfo_platform"] = "pda";
            this["deviceinfo_ostype"] = "pda";
            OperatingSystem os = System.Environment.OSVersion;
            // OS major version 4 gives ppc2003, 5.0 and 5.1 give wm5, and anything else, 5.2
            // included, gives wm6.
            this["deviceinfo_osversion"] = 
                (os.Version.Major == 4 ? "ppc2003" :
                    (os.Version.Major == 5 && os.Version.Minor < 2 ? "wm5" : "wm6"));

            #endregion
        }

        public string Translate(string text, string defaultValue, string[] parameters)
        {
            return Translator.Translate(text, defaultValue, parameters);
        }

        static System.Globalization.NumberFormatInfo numberFormat = null;

        public static double ConvertToDouble(string value)
        {
            // Null or empty input gives 0; malformed text makes double.Parse throw.
            if (string.IsNullOrEmpty(value))
                return 0;
            return double.Parse(value, numberFormat);
        }
    }
}
