/*
 * Shows a startup form where the user picks a configuration, language and skin and, when the
 * chosen configuration requires it, enters a user name and password. The constructor reads the
 * previous choices from a "name = value" text file in the core directory, fills the combo boxes
 * and preselects the saved entries. Changing the configuration goes through the
 * SelectedIndexChanged handler, which consults two static per-configuration caches (login
 * requirement and skin folders) and shows or hides the login fields and skin box. OnResize lays
 * the controls out in one column and stores each control's icon in its Tag for OnPaint to draw.
 * Closing with Enter writes all choices back to the file.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using LorleRen.MiriRex.Core.Config;
using Language = LorleRen.MiriRex.Core.Config.Translator.Language;

#endregion

namespace LorleRen.MiriRex.Core.UI
{
  internal class ConfigSelector : Form
  {
    /// <summary>
    /// File name of the saved choices, combined with LoginSettings.CoreDir in the constructor.
    /// </summary>
    private const string lastDataFileName = "LastLogin.txt";
    
    /// <summary>
    /// Static, so a configuration's appdef.xml is read at most once per process, even across
    /// several forms.
    /// </summary>
    private static Dictionary<string, bool> loginCache = new Dictionary<string, bool>();
    /// <summary>
    /// Static cache of each configuration's skin subfolder paths, filled by SkinDirs.
    /// </summary>
    private static Dictionary<string, string[]> skinsCache = new Dictionary<string, string[]>();
    
    /// <summary>
    /// Layout spacing derived from the password box height in OnResize; ShowLogin and HideLogin use
    /// it to move the skin box.
    /// </summary>
    private int marginWidth;
    private int iconWidth;
    private string lastDataFilePath;
    /// <summary>
    /// True while the user name field still needs typing: set when no user was saved or after the
    /// close prompt, cleared on any key press.
    /// </summary>
    private bool needFillUserName;
    private bool exit;

    private string savedConfigName;
    private string savedUserName;
    private string savedLanguageCode;
    /// <summary>
    /// Skin chosen per configuration name, loaded from "Skin.&lt;config&gt;" lines and written back
    /// on close.
    /// </summary>
    private Dictionary<string, string> savedSkinName = new Dictionary<string, string>();

    private Label ctrDeviceId = new Label();
    private ComboBox ctrConfigNames = new ComboBox();
    private TextBox ctrUserName = new TextBox();
    private TextBox ctrPassword = new TextBox();
    private ComboBox ctrLang = new ComboBox();
    private ComboBox ctrSkin = new ComboBox();
    
    public string ConfigName;
    
    public string UserName
    {
      get
      {
        // When the login fields are not on the form, the fixed string "p" is returned.
        return Controls.Contains(ctrUserName) ? ctrUserName.Text : "p";
      }
    }

    public bool NeedToShow
    {
      get
      { 
        // The form is worth showing when there is a login or a real choice to make, meaning more
        // than one configuration, skin or language.
        return this.NeedLogin || 
               this.configNames.Count > 1 ||
               this.ctrSkin.Items.Count > 1 || 
               this.ctrLang.Items.Count > 1;
      }
    }

    public string Password
    {
      get
      {
        return Controls.Contains(ctrUserName) ? ctrPassword.Text : "p";
      }
    }

    public Language Language
    {
      get
      {
        return ctrLang.SelectedItem as Language;
      }
    }

    public bool NeedLogin
    {
      get
      {
        return LoginNeeded(ctrConfigNames.Text);
      }
    }

    public string Skin
    {
      get
      {
        return ctrSkin.Text;
      }
    }

    public bool Exit
    {
      get
      {
        return exit;
      }
    }

    public string versionNumber = "3.1.0.19788";
    private ArrayList configNames;

    public ConfigSelector(ArrayList configNames)
    {
      this.configNames = configNames;
      Assembly assembly = Assembly.GetExecutingAssembly();
      AssemblyName an = assembly.GetName();

      // setup form style
      MinimizeBox = true;

      // setup lastData save path
      lastDataFilePath = LoginSettings.CoreDir + "\\" + lastDataFileName;

      // set default values
      ConfigName = null;

      if (File.Exists(lastDataFilePath))
      {
        StreamReader st = File.OpenText(lastDataFilePath);
        string str;
        char[] trimString = { ' ' };
        string varName;
        string varValue;

        while (!st.EndOfStream)
        {
          str = st.ReadLine();
          int pos = str.IndexOf('=');
          if (pos > 0)
          {
            // The saved format puts a space before '=', so the name ends at pos - 1; for "User =
            // bob", pos is 5 and the name is "User".
            varName = str.Substring(0, pos - 1).Trim(trimString);
            varValue = str.Substring(pos + 1).Trim(trimString);

            switch (varName)
            {
              case "User":
                savedUserName = varValue;
                break;
              case "Configuration":
                savedConfigName = varValue;
                break;
              case "Language":
                savedLanguageCode = varValue;
                break;
            }
            
            // Keys such as "Skin.Main" map the text after the 5-character prefix to that
            // configuration's skin; a repeated key would make Add throw.
            if (varName.Length > 5 && varName.Substring(0,5) == "Skin.")
            {
              savedSkinName.Add(varName.Substring(5), varValue);
            }
          }
        }
        st.Close();
      }
      SuspendLayout();

      this.Text = "miriRex";

      int ConfigIndex = 0;
      if (this.configNames.Count > 0)
      {
        this.ConfigName = this.configNames[0].ToString();
      }
      // Remembers the index of the saved configuration; ConfigIndex stays 0 when it is absent, so
      // the first entry is chosen.
      for (int i = 0; i < configNames.Count; i++)
      {
        this.ctrConfigNames.Items.Add(configNames[i]);
        if (configNames[i].ToString() == savedConfigName)
        {
          ConfigIndex = i;
        }
      }
      
      ctrConfigNames.SelectedIndexChanged += ctrConfigNames_SelectedIndexChanged;

      // A fixed configuration directory from the login settings locks the selection.
      if (!String.IsNullOrEmpty(LoginSettings.ConfigDir))
      {
        ctrConfigNames.Enabled = false;
      }
      
      Controls.Add(ctrConfigNames);

      int LangIndex = 0;
      Translator.CreateLanguages();
      for (int i = 0; i < Translator.Languages.Count; i++)
      {
        Language lang = Translator.Languages[i];
        this.ctrLang.Items.Add(lang);
        if (lang.Code == savedLanguageCode)
        {
          LangIndex = i;
        }
      }
      
      ctrLang.SelectedIndex = LangIndex;
      ctrLang.DropDownStyle = ComboBoxStyle.DropDownList;
      Controls.Add(ctrLang);

      // init ctrUserName & ctrPassword
      ctrUserName.Text = this.savedUserName;
      // With no saved user, closing will demand a user name before it proceeds.
      needFillUserName = (this.savedUserName == null);
      ctrUserName.KeyPress += ctrUserName_KeyPress;
      ctrPassword.PasswordChar = '*';
      ctrPassword.KeyUp += ctrPassword_KeyUp;
      // The login fields are added early so that the later visibility check and the skin offsets
      // start from a consistent state.
      if (!String.IsNullOrEmpty(savedConfigName) && LoginNeeded(savedConfigName))
      {
        ShowLogin();
      }
      if (ctrConfigNames.SelectedItem != null)
      {
        var SelectedConfig = ctrConfigNames.SelectedItem.ToString();
        var SkinDirsArr = SkinDirs(SelectedConfig);
        if (SkinDirsArr.Length < 1)
        {
          HideSkinBox();
        }
        else
        {
          foreach (string s in SkinDirsArr)
          {
            this.ctrSkin.Items.Add(Path.GetFileName(s));
          }

          if (this.savedSkinName.ContainsKey(SelectedConfig))
          {
            this.ctrSkin.SelectedItem = this.savedSkinName[SelectedConfig];
          }
          else
          {
            this.savedSkinName.Add(SelectedConfig, this.ctrSkin.SelectedItem.ToString());
          }
          ShowSkinBox();
        }
      }
      Controls.Add(ctrSkin);

      // show the previously selected configuration
      ctrConfigNames.SelectedIndex = ConfigIndex;

      // Device Id
      ctrDeviceId.Text = versionNumber;
      Controls.Add(ctrDeviceId);

      // setup menu items
      Menu = new System.Windows.Forms.MainMenu();
      {
        MenuItem _menu = new MenuItem();
        _menu.Text = "Exit";
        _menu.Click += ExitMenuItem_Click;
        Menu.MenuItems.Add(_menu);
        
        _menu = new MenuItem();
        _menu.Text = "Enter";
        _menu.Click += EnterMenuItem_Click;
        Menu.MenuItems.Add(_menu);
      }
      this.Activated += ConfigSelector_Activated;

      ResumeLayout();
      this.AutoScroll = true;
      // The icons are painted in OnPaint rather than by child controls, so a repaint is needed
      // after layout.
      Invalidate(); // need to redraw icons
    
      if (LoginNeeded(ctrConfigNames.SelectedItem.ToString()))
      {
        ShowLogin();
      }
      else
      {
        HideLogin();
      }
    }
    
    // Disables the input controls
    public void BanControls()
    {
      this.ctrConfigNames.Enabled = false;
      this.ctrUserName.Enabled = false;
      this.ctrLang.Enabled = false;
      this.ctrSkin.Enabled = false;
    }

    /// <summary>
    /// A missing appdef.xml means login is required; otherwise only a case-insensitive occurrence
    /// of need_login="false" in its text turns login off. The result is cached by configuration
    /// name.
    /// </summary>
    private static bool LoginNeeded(string configName)
    {
      if (loginCache.ContainsKey(configName))
      {
        return loginCache[configName];
      }
      else
      {
        string appDefName = String.Format("{0}\\{1}\\Config\\appdef.xml", LoginSettings.CoreDir, configName);
        if (!File.Exists(appDefName))
        {
          loginCache.Add(configName, true);
          return true;
        }
        else
        {
          StreamReader r = File.OpenText(appDefName);
          string data = r.ReadToEnd();
          r.Close();
          if (data.ToLower().IndexOf("need_login=\"false\"") > -1)
          {
            loginCache.Add(configName, false);
            return false;
          }
          else
          {
            loginCache.Add(configName, true);
            return true;
          }
        }
      }
    }

    /// <summary>
    /// Creates the Skins folder when it is missing so that GetDirectories has a folder to list; an
    /// empty result hides the skin box.
    /// </summary>
    private static string[] SkinDirs(string ConfigName)
    {
      if (skinsCache.ContainsKey(ConfigName))
      {
        return skinsCache[ConfigName];
      }
      else
      {
        string SkinDir = String.Format("{0}\\{1}\\Skins", LoginSettings.CoreDir, ConfigName);
        if (!Directory.Exists(SkinDir))
        {
          Directory.CreateDirectory(SkinDir);
        }
        string[] SkinDirsArr = Directory.GetDirectories(SkinDir);
        skinsCache.Add(ConfigName, SkinDirsArr);
        return SkinDirsArr;
      }
    }

    /// <summary>
    /// Each login field moves the skin box down by its height plus one margin, and the Contains
    /// checks keep that shift from being applied twice.
    /// </summary>
    private void ShowLogin()
    {
      if (!Controls.Contains(ctrPassword))
      {
        Controls.Add(ctrPassword);
        ctrSkin.Top += ctrPassword.Height + marginWidth;
      }
      if (!Controls.Contains(ctrUserName))
      {
        Controls.Add(ctrUserName);
        ctrSkin.Top += ctrUserName.Height + marginWidth;
      }
      this.Refresh();
    }

    /// <summary>
    /// Mirrors ShowLogin and moves the skin box back up by the same amounts.
    /// </summary>
    private void HideLogin()
    {
      if (Controls.Contains(ctrPassword))
      {
        Controls.Remove(ctrPassword);
        ctrSkin.Top -= ctrPassword.Height + marginWidth;
      }
      if (Controls.Contains(ctrUserName))
      {
        Controls.Remove(ctrUserName);
        ctrSkin.Top -= ctrUserName.Height + marginWidth;
      }
    }

    private void ShowSkinBox()
    {
      ctrSkin.Visible = true;
    }

    private void HideSkinBox()
    {
      ctrSkin.Visible = false;
    }

    private void ctrConfigNames_SelectedIndexChanged(object sender, EventArgs e)
    {
      string ConfigName = ctrConfigNames.SelectedItem.ToString();
      string[] SkinDirsArr = SkinDirs(ConfigName);
      if (SkinDirsArr.Length < 1)
      {
        HideSkinBox();
      }
      else
      {
        this.ctrSkin.Items.Clear();
        foreach (string s in SkinDirsArr)
        {
          this.ctrSkin.Items.Add(Path.GetFileName(s));
        }

        // A configuration without a remembered skin gets the first folder, and that choice is
        // recorded so it is written on close.
        if (savedSkinName.ContainsKey(ConfigName))
        {
          this.ctrSkin.SelectedItem = savedSkinName[ConfigName];
        }
        else
        {
          this.ctrSkin.SelectedIndex = 0;
          savedSkinName.Add(ConfigName, this.ctrSkin.SelectedItem.ToString());
        }
        ShowSkinBox();
      }
      if (LoginNeeded(ConfigName))
      {
        ShowLogin();
      }
      else
      {
        HideLogin();
      }
      
      this.Refresh();
    }

    private void ctrUserName_KeyPress(object sender, KeyPressEventArgs e)
    {
      this.needFillUserName = false;
    }

    /// <summary>
    /// Focus goes to the first empty login field: the user name if blank, otherwise the password.
    /// </summary>
    void ConfigSelector_Activated(object sender, EventArgs e)
    {
      if (ctrUserName.Text == "")
      {
        ctrUserName.Focus();
      }
      else
      {
        ctrPassword.Focus();
      }
    }

    void ExitMenuItem_Click(object sender, EventArgs e)
    {
      this.exit = true;
      this.Close();
    }

    void EnterMenuItem_Click(object sender, EventArgs e)
    {
      // Disabling a new InputPanel hides the soft keyboard once the form closes.
      this.Close();
      InputPanel panel = new InputPanel();
      panel.Enabled = false;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      if (!this.exit)
      {
        // If the login fields are shown and the name is untouched or empty, a translated prompt is
        // put in the box and selected, and the close is cancelled so the user must type over it.
        if (Controls.Contains(ctrUserName) && (this.needFillUserName || this.ctrUserName.Text == ""))
        {
          ctrUserName.Text = Translator.ToLanguage("Core.Login.Message.TypeUserName", "Type user name", null).ToString();
          ctrUserName.SelectAll();
          ctrUserName.Focus();
          this.needFillUserName = true;
          e.Cancel = true;
        }
        else
        {
          this.ConfigName = ctrConfigNames.Text;
          StreamWriter stW = File.CreateText(lastDataFilePath);
          stW.WriteLine("Configuration = " + this.ConfigName);
          stW.WriteLine("User = " + this.UserName);
          stW.WriteLine("Language = " + Language.Code);
          // The current configuration's skin is written from the combo box, and the loop below
          // skips that key so it is not written twice, which would make Add throw on the next
          // load.
          stW.WriteLine("Skin." + ctrConfigNames.Text + " = " + ctrSkin.Text);

          foreach (string key in savedSkinName.Keys)
          {
            if (key != ctrConfigNames.Text)
            {
              stW.WriteLine("Skin." + key + " = " + savedSkinName[key]);
            }
          }
          stW.Close();
        }
      }
      base.OnClosing(e);
    }

    protected override void OnResize(EventArgs e)
    {
      const int marginDivisor = 2;
      const int iconDivisor = 3;
      // Sizes scale with the password box height; with a height of 24, marginWidth = 16, iconWidth
      // = 38 and left = 36 + 16 = 52, leaving ClientSize.Width - 68 for the controls.
      marginWidth = marginDivisor * ctrPassword.Height / iconDivisor;
      iconWidth = ctrPassword.Height + marginWidth - 2;
      int left = 3 * ctrPassword.Height / 2 + marginWidth;
      int width = ClientSize.Width - left - marginWidth;
      Point p = new Point(left, ClientSize.Height - marginWidth);

      // ctrDeviceId
      ctrDeviceId.Height = ctrPassword.Height;
      ctrDeviceId.Width = width;
      p.Y = marginWidth;
      ctrConfigNames.Location = p;
      ctrConfigNames.Width = width;
      ctrConfigNames.Tag = Program.GetIcon("Home", iconWidth, "DefaultSkins");
      p.Y += ctrConfigNames.Height + marginWidth;

      ctrLang.Location = p;
      ctrLang.Width = width;
      p.Y += ctrLang.Height + marginWidth;
      ctrLang.Tag = Program.GetIcon("Regional Settings", iconWidth, "DefaultSkins");

      ctrUserName.Location = p;
      ctrUserName.Width = width;
      ctrUserName.Tag = Program.GetIcon("User", iconWidth, "DefaultSkins");
      p.Y += ctrUserName.Height + marginWidth;

      ctrPassword.Location = p;
      ctrPassword.Width = width;
      p.Y += ctrPassword.Height + marginWidth;
      ctrPassword.Tag = Program.GetIcon("Security", iconWidth, "DefaultSkins");

      // The skin box is placed below the password slot and pulled up past both login slots when
      // login is not needed, matching what HideLogin would do.
      ctrSkin.Location = p;
      if (!LoginNeeded(ctrConfigNames.Text))
      {
        ctrSkin.Top -= ctrPassword.Height + marginWidth + ctrUserName.Height + marginWidth;
      }
      ctrSkin.Width = width;
      p.Y += ctrSkin.Height + marginWidth;
      ctrSkin.Tag = Program.GetIcon("Skin", iconWidth, "DefaultSkins");
      p.Y += ctrDeviceId.Height + marginWidth;
      ctrDeviceId.Location = p;
      ctrDeviceId.Tag = Program.GetIcon("Device", iconWidth, "DefaultSkins");

      base.OnResize(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Centers each icon against a control of password-box height; with height 24 and iconWidth
      // 38, shift is -7, so the icon is drawn at x = 9 and 7 pixels above the control's top.
      int shift = (ctrPassword.Height - iconWidth) / 2;
      foreach (Control c in Controls)
      {
        if (c.Visible && c.Tag is Icon)
        {
          e.Graphics.DrawIcon((c.Tag as Icon), marginWidth + shift, c.Top + (shift < 0 ? shift : 0));
        }
      }
      base.OnPaint(e);
    }

    private void ctrPassword_KeyUp(object sender, KeyEventArgs e)
    {
      // Pressing Enter in the password box behaves like the Enter menu item.
      if (e.KeyCode == Keys.Enter) EnterMenuItem_Click(this, EventArgs.Empty);
      base.OnKeyUp(e);
    }

    private static string GetDeviceId()
    {
      // This method implements the IOCTL_HAL_GET_DEVICEID control code
      // but we don't check buffer lengths in order to trim rubbish bytes

      byte[] outBuffer = new byte[20];
      int byteOut;

      bool GotDeviceId = false;
      int bufferSize = outBuffer.Length;
      // The first 4 bytes of the output buffer carry the buffer size expected by the call.
      BitConverter.GetBytes(bufferSize).CopyTo(outBuffer, 0);
      byteOut = 0;

      while (!GotDeviceId)
      {
        if (KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, outBuffer, bufferSize, ref byteOut))
        {
          GotDeviceId = true;
        }
        else
        {
          int iError = Marshal.GetLastWin32Error();
          switch (iError)
          {
            case ERROR_NOT_SUPPORTED:
              throw new NotSupportedException(
                "IOCTL_HAL_GET_DEVICEID is not supported on this device",
                new Win32Exception(iError));
            // The call reports the required size in the first 4 bytes, so the buffer is
            // reallocated to that size and the loop retries.
            case ERROR_INSUFFICIENT_BUFFER:
              bufferSize = BitConverter.ToInt32(outBuffer, 0);
              outBuffer = new byte[bufferSize];
              BitConverter.GetBytes(bufferSize).CopyTo(outBuffer, 0);
              break;
            default:
              throw new Win32Exception(iError, "Unexpected error");
          }
        }
      }

      // The result holds offset and length pairs for two byte ranges, each printed as uppercase
      // hex pairs and joined by "-"; bytes 0x0A and 0xFF give "0AFF".
      int iPreset = BitConverter.ToInt32(outBuffer, 4);
      int iPresetSize = BitConverter.ToInt32(outBuffer, 8);
      int iPlatform = BitConverter.ToInt32(outBuffer, 12);
      int iPlatformSize = BitConverter.ToInt32(outBuffer, 16);
      StringBuilder sb = new StringBuilder();

      for (int i = iPreset; i < iPreset + iPresetSize; ++i)
      {
        sb.Append(String.Format("{0:X2}", outBuffer[i]));
      }
      sb.Append("-");
      for (int i = iPlatform; i < iPlatform + iPlatformSize; ++i)
      {
        sb.Append(String.Format("{0:X2}", outBuffer[i]));
      }

      return sb.ToString();
    }

    private const int METHOD_BUFFERED = 0;
    private const int FILE_ANY_ACCESS = 0;
    private const int FILE_DEVICE_HAL = 0x101;
    /// <summary>
    /// Built in the CTL_CODE layout: device type in the high 16 bits, access at bit 14, function
    /// number from bit 2 and the method in the low 2 bits.
    /// </summary>
    private static int IOCTL_HAL_GET_DEVICEID =
          (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) | (21 << 2) | METHOD_BUFFERED;

    private const int ERROR_NOT_SUPPORTED = 50;
    private const int ERROR_INSUFFICIENT_BUFFER = 122;
    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error return the failure code checked in GetDeviceId.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    private static extern bool KernelIoControl(
      int dwIoControlCode,
      IntPtr lpInBuf,
      int nInBufSize,
      byte[] lpOutBuf,
      int nOutBufSize,
      ref int lpBytesReturned
    );
  }
}
