/*
 * Static entry points of the sync configuration module. It keeps the global state, a Status object
 * built lazily from LoginSettings.CoreDir, and the SyncClient and ProgressForm of the latest run.
 * Init stores the global state, fills a missing localcode and reads server address, port and
 * client ID from the database's .cfg file. The StartSyncClient methods build a client from Status
 * and show its progress dialog.
 */
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.UI;
using LorleRen.MiriRex.StdLib.Functions;

namespace LorleRen.MiriRex.SyncConfig
{
	public static class Library
	{
    public static IGlobalState GlobalState;
    /// <summary>
    /// Built on first read of Status; StatusLoad replaces it with a fresh one.
    /// </summary>
    private static Status status;
    public static ProgressForm progressForm;
    public static SyncClient syncClient;

    public static Status Status
    {
      get
      {
        if (status == null)
        {
          status = new Status(LoginSettings.CoreDir);
        }
        return status;
      }
    }

    public static void StatusLoad()
    {
      status = new Status(LoginSettings.CoreDir);
    }

    public static void StartSyncClient(object param)
    {
      // An Invalid checkpoint is moved to Setup before the client is built from Status.
      if (Status.CheckPoint == CheckPoints.Invalid)
        Status.CheckPoint = CheckPoints.Setup;

      // Reading Status just above guarantees the field is set before status.password is used.
      syncClient = new SyncClient(Status, status.password, "");
      if (param != null)
      {
        syncClient.SetRemoteCall(param);
      }
      progressForm = new ProgressForm(syncClient);
      if (progressForm.Result != DialogResult.Cancel)/* Initialize form returned cancel-> ignore this. */
      {
        progressForm.ShowDialog();
      }

    }

    public static void StartSyncClientPass(string pass)
    {
      if (Status.CheckPoint == CheckPoints.Invalid)
        Status.CheckPoint = CheckPoints.Setup;

      // The pass is sent as "-p:" followed by it, so "abc" becomes "-p:abc". After the dialog
      // closes, Status.password is copied to sync.pass.
      syncClient = new SyncClient(Status, status.password, "-p:" + pass);
      progressForm = new ProgressForm(syncClient);
      progressForm.ShowDialog();
      Program.globalState["sync.pass"] = Status.password;
    }

    #region Init

    public static bool OnLoad()
    {
      return true;
    }

    public static void Init(MvInterface.IGlobalState global)
    {
      GlobalState = global;
      // localcode is only filled when absent, so a value already in global state wins.
      if (global["localcode"] == null)
        global["localcode"] = LoginSettings.Language.Code;
      // Load login
      string lastLogin = LoginSettings.CoreDir + @"\LastLogin.txt";
      StreamReader login = File.Exists(lastLogin) ? new StreamReader(lastLogin) : null;
      if (login != null) login.Close();
      // The file is named ".cfg" inside a folder named after the database, for example
      // <statusDir>\Main\.cfg.
      lastLogin = Status.statusDir + "\\" + Status.DatabaseName + "\\.cfg";
      if (File.Exists(lastLogin))
      {
        login = new StreamReader(lastLogin);
        // Lines are read in a fixed order: address, port, client ID. ushort.Parse throws on a
        // non-numeric port or one above 65535, and the checkpoint becomes None only after all
        // three lines are read.
        Status.server_address = login.ReadLine();
        Status.server_port = ushort.Parse(login.ReadLine());
        Status.clientId = login.ReadLine();
        login.Close();
        Status.CheckPoint = CheckPoints.None;
      }
    }
    #endregion
	}
}
