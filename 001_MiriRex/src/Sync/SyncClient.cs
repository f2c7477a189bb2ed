/*
 * Runs one client-side synchronization session with a sync server over a TCP or SSL stream, as a
 * checkpoint state machine in Run. Run loops on status.CheckPoint: Start logs in and creates an
 * empty local database from scripts if needed, ReadyToSend asks the server for a sync type through
 * StartSync and uploads either row changes (SendClientData) or an XML dump, PrepareNewDb downloads
 * server records (GetServerData, ReceiveRecord, then the Receive* helpers), and NewDbReady logs
 * out. Before each upload or download the work database is copied to a "tmp" database, and Run's
 * catch restores that copy if anything throws. Table and field metadata from GetSyncMetaInfo is
 * held in instance dictionaries, while per-record receive state sits in static fields that
 * ReceiveRecord must set before the helpers read them. Local changes are found by comparing each
 * table with its tmpCopy table and with a rowversion watermark kept in lastrowversions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data.SqlServerCe;
using System.IO;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Sync.Types;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.SyncConfig.Functions;
using LorleRen.MiriRex.Sync.UI;
using String = System.String;

namespace LorleRen.MiriRex.Sync
{
    public class SyncClient
    {
        #region variables
        /// <summary>
        /// Connection to the work database used by most methods. Run reassigns it around every copy
        /// and drop step, and ChangePassSyncUsers reassigns it too, so the receive helpers act on
        /// whatever connection was set last.
        /// </summary>
        private IConnection sqlDatabase;
        /// <summary>
        /// Shared session state: checkpoint, sync type, timestamps, credentials and paths. Run's
        /// finally saves it, so the next run starts from the stored lastSuccessfulStep.
        /// </summary>
        public SyncConfig.Status status;
        public string errorFile;
        /// <summary>
        /// Plain TCP client, created only when SSL is off. Run's finally closes it, and so does
        /// Login when the server asks for a new password.
        /// </summary>
        private System.Net.Sockets.TcpClient client;
        /// <summary>
        /// Protocol stream that carries every request and answer. Login assigns it only while it is
        /// null.
        /// </summary>
        public System.IO.Stream loggedStream;
        /// <summary>
        /// Table id to DataTable schema, built by GetSyncMetaInfo. Structure records received
        /// during a download add and remove entries, and Run sets it to null after each download
        /// stage.
        /// </summary>
        private Dictionary<long, DataTable> databaseMetaInfo;
        /// <summary>
        /// Field id to the id of the table that owns the field.
        /// </summary>
        private Dictionary<long, long> fieldTableIds;
        /// <summary>
        /// Field id to the field's current column name. ReceiveMetaUpdate renames entries here.
        /// </summary>
        private Dictionary<long, string> fieldNames;
        /// <summary>
        /// Table id to its key field names, in the order they were read.
        /// </summary>
        private Dictionary<long, List<string>> primaryKeys;
        /// <summary>
        /// Ids of the SyncTables and SyncFields tables and of their fields. SendClientData skips
        /// these tables, and ReceiveInsert builds no data INSERT for records that describe them.
        /// </summary>
        private List<long> metaTableIDs;
        private List<long> metaFieldIDs;
        /// <summary>
        /// Set by a "-" option in the constructor. The Start checkpoint then sends the new password
        /// to the server and ends the session.
        /// </summary>
        private bool isPassChange = false;
        /// <summary>
        /// Set by Login when the server demands a new password. Start then writes the password into
        /// SyncClients and runs Start again.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Set when the user declines the restore prompt in StartSync. ReadyToSend then does
        /// nothing further, and the checkpoint is already NewDbReady.
        /// </summary>
        private bool end = false;
        /// <summary>
        /// Filled by Login from the server's answer. Start shows the list in a dialog, and a
        /// blocking entry ends the session.
        /// </summary>
        public List<Announcement> announcementList = new List<Announcement>();
        /// <summary>
        /// Set in Run's finally when the run failed and the database check did not close the
        /// application.
        /// </summary>
        public bool IsError = false;

        private IDatabaseManager databaseManager;
        private RemoteCallClass remoteCall;
        /// <summary>
        /// Parameterized UPDATE of lastrowversions, created on first use by
        /// CreateRowVersionUpdateCommand and then reused.
        /// </summary>
        private SqlCeCommand rowVersionCommand;
        /// <summary>
        /// Server sync type code to type and stage. Every lookup uses the indexer, so a code the
        /// server sends that is not registered here throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, SyncType> syncTypes = new Dictionary<int, SyncType>();
	    /// <summary>
	    /// Makes sure the restore confirmation in StartSync is asked only once for each SyncClient.
	    /// </summary>
	    private bool first = true;
        /// <summary>
        /// While true, the next ReadyToSend pass skips StartSync. The initialize or restore upload
        /// branch clears it again.
        /// </summary>
        private bool isRestoreWithBackup = false;

        #endregion

        #region properties

        /// <summary>
        /// Name of the work database, read live from status.DatabaseName.
        /// </summary>
        private string workFileName { get { return status.DatabaseName; } }

        #endregion

        #region static
        /// <summary>
        /// Per-record receive state shared by ReceiveRecord and the Receive* helpers. These fields
        /// are static, so every SyncClient instance shares them.
        /// </summary>
        static ModificationType modType;
        static int tableId;
        static DataTable currentTable;
        static string recordKeyStr;
        static UInt64 bitMask;
        /// <summary>
        /// Key of the current record when it belongs to SyncTables or SyncFields respectively,
        /// otherwise 0. ReceiveRecord sets both for every record.
        /// </summary>
        static long syncTableKey;
        static long syncFieldKey;
        /// <summary>
        /// Names of tables announced by SyncTables inserts in the current download, stored without
        /// the "MAC_" prefix. ReceiveMetaInsert creates the table when its first field arrives.
        /// </summary>
        static Dictionary<long, string> newTableNames;
        /// <summary>
        /// SQL text for the current record. ReceiveRecord runs it when it is not empty; several
        /// helpers clear it, append to it or replace it.
        /// </summary>
        static StringBuilder sqlCommand;
        /// <summary>
        /// The same statement as sqlCommand, rewritten by text replacement so that it targets the
        /// tmpCopy table.
        /// </summary>
        static string tmpTableSqlCommand;
        /// <summary>
        /// Used to trim the quotes of SQL literal values returned by GetFieldSqlValue.
        /// </summary>
        static char[] apostrophe = new char[] { '\'' };
        /// <summary>
        /// Table id to the bitmask powers of every field seen in SyncFields inserts during this
        /// download. For sync type 51, GetServerData drops the fields and tables that are not
        /// listed here.
        /// </summary>
        static Dictionary<long, List<byte>> validFieldBitmasks;
        #endregion

        /// <summary>
        /// Registers the sync type codes and stores the password in status, then reads option. An
        /// empty option leaves status as it is. A leading '-' makes the text after the first three
        /// characters the new password, for example "-x=abc" gives "abc". Any other option forces a
        /// full download, and when no status file exists it also clears the server settings.
        /// </summary>
        public SyncClient(SyncConfig.Status status, string pass, string option)
        {
            // Codes that share a high nibble share a type, and the low nibble picks the stage: 0
            // NEXT, 1 UPLOAD, 2 DOWNLOAD, 3 STRUCTURE, 15 START. For example 66 (0x42) is
            // INITIALIZE_WITH_BACKUP DOWNLOAD.
            syncTypes.Add(17, new SyncType(SyncType.Types.INCREMENTAL, SyncType.Stages.UPLOAD));
            syncTypes.Add(18, new SyncType(SyncType.Types.INCREMENTAL, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(16, new SyncType(SyncType.Types.INCREMENTAL, SyncType.Stages.NEXT));
            syncTypes.Add(34, new SyncType(SyncType.Types.PRIORITY_INCREMENTAL, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(51, new SyncType(SyncType.Types.STRUCTURE_UPDATE, SyncType.Stages.STRUCTURE));
            syncTypes.Add(50, new SyncType(SyncType.Types.STRUCTURE_UPDATE, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(48, new SyncType(SyncType.Types.STRUCTURE_UPDATE, SyncType.Stages.NEXT));
            syncTypes.Add(65, new SyncType(SyncType.Types.INITIALIZE_WITH_BACKUP, SyncType.Stages.UPLOAD));
            syncTypes.Add(67, new SyncType(SyncType.Types.INITIALIZE_WITH_BACKUP, SyncType.Stages.STRUCTURE));
            syncTypes.Add(66, new SyncType(SyncType.Types.INITIALIZE_WITH_BACKUP, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(79, new SyncType(SyncType.Types.INITIALIZE_WITH_BACKUP, SyncType.Stages.START));
            syncTypes.Add(64, new SyncType(SyncType.Types.INITIALIZE_WITH_BACKUP, SyncType.Stages.NEXT));
            syncTypes.Add(81, new SyncType(SyncType.Types.RESTORE_WITH_BACKUP, SyncType.Stages.UPLOAD));
            syncTypes.Add(83, new SyncType(SyncType.Types.RESTORE_WITH_BACKUP, SyncType.Stages.STRUCTURE));
            syncTypes.Add(82, new SyncType(SyncType.Types.RESTORE_WITH_BACKUP, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(95, new SyncType(SyncType.Types.RESTORE_WITH_BACKUP, SyncType.Stages.START));
            syncTypes.Add(80, new SyncType(SyncType.Types.RESTORE_WITH_BACKUP, SyncType.Stages.NEXT));
            syncTypes.Add(112, new SyncType(SyncType.Types.SYNCVERSION_CHANGE, SyncType.Stages.NEXT));
            syncTypes.Add(113, new SyncType(SyncType.Types.SYNCVERSION_CHANGE, SyncType.Stages.UPLOAD));
            syncTypes.Add(114, new SyncType(SyncType.Types.SYNCVERSION_CHANGE, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(115, new SyncType(SyncType.Types.SYNCVERSION_CHANGE, SyncType.Stages.STRUCTURE));
	        syncTypes.Add(243, new SyncType(SyncType.Types.INITIALIZE_WITH_UPLOAD, SyncType.Stages.STRUCTURE));
            syncTypes.Add(241, new SyncType(SyncType.Types.INITIALIZE_WITH_UPLOAD, SyncType.Stages.UPLOAD));
            syncTypes.Add(242, new SyncType(SyncType.Types.INITIALIZE_WITH_UPLOAD, SyncType.Stages.DOWNLOAD));
            syncTypes.Add(240, new SyncType(SyncType.Types.INITIALIZE_WITH_UPLOAD, SyncType.Stages.NEXT));

            
            this.client = null;
            this.status = status;
            this.status.password = pass;
            if (option != "")
            {
                if ((option)[0] == '-')
                {
                    // Drops the first three characters of the option, the leading '-' among them,
                    // and keeps the rest as the new password.
                    option = option.Remove(0, 3);
                    this.status.newPassword = option;              

                    isPassChange = true;
                    // Run resets the checkpoint to Start anyway, but isPassChange is what sends
                    // the Start branch into ChangePassword.
                    this.status.CheckPoint = SyncConfig.CheckPoints.Start;
                }
                else if (!File.Exists(status.statusFileName))
                {
                    // With no status file there are no saved settings, so the connection fields
                    // are reset and a full download is requested.
                    this.status.server_address = "";
                    this.status.server_port = 1331;
                    this.status.userName = "";
                    this.status.syncType = (int)SyncConfig.SyncTypeCode.SyncDownAll;
                }
                else
                {
                    this.status.syncType = (int)SyncConfig.SyncTypeCode.SyncDownAll; //INITIALIZE_WITH_BACKUP

                }
            }

            // GetServerData deletes this file before it receives any records.
            this.errorFile = status.statusDir + "\\sync-errors.txt";
            databaseManager = GS.DatabaseManager;
            // FileData stores downloaded file contents in this directory. ReceiveInsert and
            // ReceiveUpdate look for FileData.tmp here.
            FileData.TempDirectory = status.databaseDir;
        }

        /// <summary>
        /// Keeps the object only when it is a RemoteCallClass and clears the field otherwise. With
        /// a null field, StartSync sends the normal sync options instead of the remote-call result
        /// option 111.
        /// </summary>
        public void SetRemoteCall(object remoteCall)
        {
            if (remoteCall is RemoteCallClass)
                this.remoteCall = remoteCall as RemoteCallClass;
            else
                this.remoteCall = null;
        }

        /// <summary>
        /// Closes only the protocol stream. The TCP client is closed in Run's finally.
        /// </summary>
        public void Dispose()
        {
            if (loggedStream != null)
            {
                loggedStream.Close();
            }
        }

        /// <summary>
        /// Creates the database and runs the table creation script and then the initial data
        /// script. The scripts come from a subfolder named after the database when that folder
        /// exists, otherwise straight from statusDir. A ScriptException from either script becomes
        /// a plain Exception, which Run's catch stores in status.Error.
        /// </summary>
        private void CreateEmptyDb(string databaseName)
        {
            string dbCreationFileName;
            string dbInitFileName;
            string dbFinalizationFileName;
            if (Directory.Exists(status.statusDir + "\\" + status.DatabaseName))
            {
                dbCreationFileName = status.statusDir + "\\" + status.DatabaseName + "\\CreateSyncTables.sql";
                dbInitFileName = status.statusDir + "\\" + status.DatabaseName + "\\FillNewDatabase.sql";
                dbFinalizationFileName = status.statusDir + "\\" + status.DatabaseName + "\\AfterSync.sql";
            }
            else
            {
                dbCreationFileName = status.statusDir + "\\CreateSyncTables.sql";
                dbInitFileName = status.statusDir + "\\FillNewDatabase.sql";
                dbFinalizationFileName = status.statusDir + "\\AfterSync.sql";
            }
            IConnection connection = GS.DatabaseManager.CreateDatabase(databaseName);
            try
            {
                connection.ExecuteScript(dbCreationFileName);
            }
            catch (ScriptException)
            {
                throw new Exception("Can't create new database in sync!");
            }
            try
            {
                connection.ExecuteScript(dbInitFileName);
            }
            catch (ScriptException)
            {
                throw new Exception("Can't fill initial sync data into new database!");
            }
            // Disconnecting here lets the later Connect, CopyDatabase and DropDatabase calls work
            // on a closed database file.
            GS.DatabaseManager.Disconnect(databaseName);
        }

        /// <summary>
        /// Loops until the checkpoint becomes None, and each case moves the checkpoint on. Any
        /// exception rolls the work database back to the tmp copy when one exists and is stored in
        /// status.Error rather than rethrown. The finally block saves status, copies progress
        /// messages to the log, checks after an error whether the database is usable, and closes
        /// the connection.
        /// </summary>
        public void Run()
        {
            try
            {
                Program.IsSyncRunning = true;
                WebRequest();
                // The remote-call checkpoints are kept so their cases run. Every other run starts
                // at Start.
                if (status.CheckPoint != SyncConfig.CheckPoints.RemoteCall && status.CheckPoint != SyncConfig.CheckPoints.RemoteCallGetResult)
                    status.CheckPoint = SyncConfig.CheckPoints.Start;
                do
                {
                    switch (status.CheckPoint)
                    {
                        // Logs in, then StartSync sends option 111 with the remote call result and
                        // the run continues with a download at PrepareNewDb. It goes on only if
                        // the checkpoint was not set to None while logging in.
                        case SyncConfig.CheckPoints.RemoteCallGetResult:
                            status.NextStep = "Login to Sync server";
                            Login();
                            if (status.CheckPoint != SyncConfig.CheckPoints.None)
                            {
                                status.CheckPoint = SyncConfig.CheckPoints.PrepareNewDb;
                                StartSync();
                            }
                            break;

                        case SyncConfig.CheckPoints.RemoteCall:
                            status.NextStep = "Login to Sync server";
                            Login();
                            if (status.CheckPoint != SyncConfig.CheckPoints.None)
                            {
                                // Remote call request 0x91: call id, parameter count, each
                                // parameter name with its value, a closing integer 0, the timeout
                                // and the execution mode. Each value is wrapped in a new instance
                                // of its declared IType, made with the parameterless constructor,
                                // so it is written in that type's wire format.
                                RawByte.Serialize(loggedStream, 0x91);
                                RawInteger.Serialize(loggedStream, this.remoteCall.Id);
                                RawInteger.Serialize(loggedStream, this.remoteCall.Parameters.Count);
                                foreach (RemoteCallParameter parameter in this.remoteCall.Parameters)
                                {
                                    Types.String.Serialize(loggedStream, parameter.Name);
                                    IType t = (parameter.ParameterType.GetConstructor(new Type[] { })).Invoke(new object[] { }) as IType;
                                    t.SetValue(parameter.value);
                                    t.Serialize(loggedStream);
                                }
                                RawInteger.Serialize(loggedStream, 0);
                                Types.Long.Serialize(loggedStream, this.remoteCall.Timeout);
                                RawByte.Serialize(loggedStream, (int)this.remoteCall.ExecutionMode);

                                // An answer of 0x91 carries a string that is read and discarded.
                                // Any other byte means the stream holds a server error.
                                byte answer = RawByte.StaticDeSerializer(loggedStream);
                                if (answer == 0x91)
                                {
                                    Types.String.StaticDeSerializer(loggedStream);
                                }
                                else
                                    throw new SyncException(loggedStream);

                                // A remote call needs no data exchange, so the run goes straight
                                // to logout.
                                status.CheckPoint = SyncConfig.CheckPoints.NewDbReady;
                            }
                            break;

                        case SyncConfig.CheckPoints.Start:
                            // Login and the later stages need the database directory and the work
                            // database to exist, so both are created first when missing.
                            if (!Directory.Exists(status.databaseDir))
                                Directory.CreateDirectory(status.databaseDir);
                            if (!databaseManager.IsDatabaseExists(workFileName))
                                CreateEmptyDb(workFileName);

                            status.NextStep = "Login to Sync server";
                            Login();

                            if (status.CheckPoint != SyncConfig.CheckPoints.None)
                            {
                                // After a server-demanded password change, Login closed the
                                // stream. The new password is written into the local SyncClients
                                // row and Start runs again, so Login reconnects.
                                if (changed)
                                {
                                    ChangePassSyncUsers();
                                    status.CheckPoint = SyncConfig.CheckPoints.Start;
                                    changed = false;
                                    break;
                                }
                                else
                                {
                                    // A password change sends the new password to the server,
                                    // stores it locally and then ends the session through
                                    // NewDbReady. A normal run moves on to ReadyToSend.
                                    if (isPassChange)
                                    {
                                        ChangePassword();
                                        ChangePassSyncUsers();
                                        status.CheckPoint = SyncConfig.CheckPoints.NewDbReady;
                                    }
                                    else
                                    {
                                        status.CheckPoint = SyncConfig.CheckPoints.ReadyToSend;
                                    }
                                    // A blocking announcement sends 128, the same code Logout
                                    // uses, reads the one-byte answer and sets the checkpoint to
                                    // None. The break leaves only the for loop, and the dialog
                                    // still shows every announcement.
                                    if (announcementList.Count > 0)
                                    {
                                        for (int i = 0; i < announcementList.Count; ++i)
                                        {
                                            if (announcementList[i].IsBlocking)
                                            {
                                                RawByte.Serialize(loggedStream, 128);
                                                byte block = RawByte.StaticDeSerializer(loggedStream);
                                                status.CheckPoint = SyncConfig.CheckPoints.None;
                                                break;
                                            }
                                        }
                                        new AnnouncementForm(announcementList).ShowDialog();
                                    }
                                    // A pending error.file is sent as byte 129, its UTF-8 text and
                                    // then the bytes 192 and 128. The file is deleted unless the
                                    // server answers 0xFF, in which case the answer is read as a
                                    // server error.
                                    if (File.Exists(status.statusDir + "\\error.file"))
                                    {
                                        loggedStream.WriteByte((byte)129);
                                        StreamReader sr = new StreamReader(status.statusDir + "\\error.file", Encoding.UTF8);
                                        string tmpString = sr.ReadToEnd();
                                        sr.Close();

                                        byte[] bytes = Encoding.UTF8.GetBytes(tmpString);
                                        MemoryStream tStream = new MemoryStream();
                                        tStream.Write(bytes, 0, bytes.Length);
                                        tStream.WriteByte((byte)192);
                                        tStream.WriteByte((byte)128);
                                        tStream.Position = 0;
                                        tStream.WriteTo(loggedStream);
                                        tStream.Close();
                                        int ans = loggedStream.ReadByte();
                                        if (ans != 0xFF)
                                            File.Delete(status.statusDir + "\\error.file");
                                        else
                                        {
                                            throw new SyncException(loggedStream);
                                        }
                                    }
                                }
                            }

                            break;

                        case SyncConfig.CheckPoints.ReadyToSend:
                            // StartSync reads the server's sync type and timestamp for this stage
                            // into status. If the user declined a restore, end is true and the
                            // checkpoint is already NewDbReady.
                            if(!isRestoreWithBackup)
                                StartSync();
                            if (!end)
                            {
                                // An UPLOAD stage sends incremental changes for INCREMENTAL and
                                // SYNCVERSION_CHANGE, and a whole-database XML dump for every
                                // other type. Every other stage is a download.
                                if (syncTypes[status.syncType].Stage == SyncType.Stages.UPLOAD)
                                {
                                    if (syncTypes[status.syncType].Type == SyncType.Types.INCREMENTAL || syncTypes[status.syncType].Type == SyncType.Types.SYNCVERSION_CHANGE)//INCREMENTAL || SYNCVERSION_CHANGE
                                    { //Send incremental modifications
                                        // Metadata is read first. All connections are then closed
                                        // so the file can be copied, and the tmp copy serves as
                                        // the rollback point for Run's catch. The copy is dropped
                                        // only after SendClientData succeeds.
                                        sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                                        status.NextStep = "Read sync meta-info from work";
                                        GetSyncMetaInfo(sqlDatabase);
                                        GS.DatabaseManager.DisconnectAll();
                                        GS.DatabaseManager.CopyDatabase(workFileName, "tmp" + workFileName);
                                        sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                                        SendClientData(sqlDatabase);
                                        GS.DatabaseManager.DropDatabase("tmp" + workFileName);
                                        // After the acknowledge, the last step and timestamp are
                                        // recorded so the next StartSync asks for the stage that
                                        // follows. The checkpoint stays ReadyToSend, which loops
                                        // back into StartSync.
                                        Acknowledge();
                                        status.lastSuccessfulStep = status.syncType;
                                        status.lastSyncTimeStamp = status.timeStamp;

                                        GS.DatabaseManager.Disconnect(workFileName);
                                        status.CheckPoint = SyncConfig.CheckPoints.ReadyToSend;
                                    }
                                    else
                                    {
                                        // Clearing remoteCall makes later StartSync calls send
                                        // normal sync options. The dump is built in memory, a
                                        // leading 14 followed by the XML, and written to the
                                        // stream in one call. An answer of 14 is followed by
                                        // server log messages.
                                        isRestoreWithBackup = false;
                                        //Send initial or restore request
                                        remoteCall = null;

                                        sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                                        MemoryStream tempStream = new MemoryStream();
                                        RawByte.Serialize(tempStream, 14);
                                        SyncConfig.SdfXmlSerializer xmlSerializer = new SyncConfig.SdfXmlSerializer();
                                        xmlSerializer.Process(sqlDatabase, tempStream, workFileName);
                                        byte[] b = new byte[tempStream.Length];
                                        tempStream.Position = 0;
                                        tempStream.Read(b, 0, (int)tempStream.Length);
                                        loggedStream.Write(b, 0, b.Length);
                                        byte answer = RawByte.StaticDeSerializer(loggedStream);
                                        if (answer == 14)
                                        {
                                            ReadLogTableMessage();
                                            Acknowledge();
                                            status.lastSuccessfulStep = status.syncType;
                                            status.lastSyncTimeStamp = status.timeStamp;
                                        }
                                        else
                                            throw new SyncException(loggedStream);

                                        // After a restore upload (81) the local database is
                                        // dropped and recreated empty, so the following download
                                        // fills it from scratch.
                                        if (status.syncType == 81)//RESTORE_WITH_BACKUP
                                        {
                                            GS.DatabaseManager.Disconnect(workFileName);
                                            databaseManager.DropDatabase(workFileName);
                                            CreateEmptyDb(workFileName);
                                        }
                                        status.CheckPoint = SyncConfig.CheckPoints.ReadyToSend;
                                        Program.Log.Add("Receive server answer: " + global::MiriRex.MvTimer.EllapsedTime.ToString(), MvInterface.LogLevel.Debug);
                                    }
                                }
                                else
                                {
                                    status.CheckPoint = SyncConfig.CheckPoints.PrepareNewDb;
                                }
                            }
                            break;

                        case SyncConfig.CheckPoints.DataSent:
                            status.CheckPoint = SyncConfig.CheckPoints.PrepareNewDb;
                            break;

                        case SyncConfig.CheckPoints.PrepareNewDb:
                            // Code 115 is the SYNCVERSION_CHANGE structure stage. It starts from
                            // an empty database built from the creation scripts.
                            if (status.syncType == 115)
                            {//Structure
                                GS.DatabaseManager.Disconnect(workFileName);
                                databaseManager.DropDatabase(workFileName);
                                CreateEmptyDb(workFileName);
                            }

                            sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                            status.NextStep = "Read sync meta-info from temp";
                            GetSyncMetaInfo(sqlDatabase);
                            // The first UpdateRowVersions clears inserted flags and raises the
                            // upload watermarks before the rollback copy is taken. The second one,
                            // after GetServerData, does the same for the rows the server applied,
                            // so SendClientData, which selects rows with rowversion above the
                            // watermark, does not upload them again as local changes.
                            UpdateRowVersions();

                            GS.DatabaseManager.DisconnectAll();
                            GS.DatabaseManager.CopyDatabase(workFileName, "tmp" + workFileName);
                            sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                            GetServerData(sqlDatabase);

                            GS.DatabaseManager.DropDatabase("tmp" + workFileName);
                            UpdateRowVersions();
                            status.NextStep = "Acknowledge";

                            Acknowledge();
                            status.lastSuccessfulStep = status.syncType;
                            status.lastSyncTimeStamp = status.timeStamp;
                            // After a full download (82 or 66), the optional AfterFullSync.sql
                            // script runs, then an index named table_field is created for each
                            // field marked isindexed. The first failing CREATE INDEX ends the loop
                            // without an error.
                            if (status.lastSuccessfulStep == 82 || status.lastSuccessfulStep == 66)
                            {
                                string afterFullSyncSqlScript = status.statusDir + "\\" + status.DatabaseName + "\\" + "AfterFullSync.sql";
                                if (File.Exists(afterFullSyncSqlScript))
                                    sqlDatabase.ExecuteScript(afterFullSyncSqlScript);

                                IDataReader indexReader = null;
                                indexReader = sqlDatabase.ExecuteReader("select st.name, sf.name from synctables st "
                                + "inner join syncfields sf on sf.tableid = st.id "
                                + "where sf.isindexed = 1");
                                try
                                {
                                    while (indexReader.Read())
                                    {
                                        String cmdstr = String.Format("create index {0}_{1} on {0} ({1})", indexReader[0], indexReader[1]);
                                        sqlDatabase.ExecuteNonQuery(cmdstr);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    if (indexReader != null)
                                    {
                                        indexReader.Close();
                                    }
                                }
                            }
                            // After full or structure downloads, a marker table TMP_WAS_PREV_SYNC
                            // is created. Run's finally looks for it after an error to decide
                            // whether the database is usable. The client id is taken from the
                            // first syncclients row. Any exception here, including an already
                            // existing marker table, skips the rest silently.
                            if (status.lastSuccessfulStep == 82 || status.lastSuccessfulStep == 66 || status.lastSuccessfulStep == 50)
                            {
                                try
                                {
                                    GS.DatabaseManager.Connect(workFileName).ExecuteNonQuery("Create table TMP_WAS_PREV_SYNC (ID int)");
                                    IDataReader clientReader = null;
                                    try
                                    {
                                        clientReader = GS.DatabaseManager.Connect(workFileName).ExecuteReader("SELECT * FROM syncclients");
                                        if (clientReader.Read())
                                        {
                                            Program.globalState["clientid"] = clientReader["id"].ToString();
                                        }
                                    }
                                    finally
                                    {
                                        if (clientReader != null)
                                        {
                                            clientReader.Close();
                                        }
                                    }
                                    GS.DatabaseManager.Disconnect(workFileName);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Clears the timestamp and metadata so the next stage reads them
                            // again. An INCREMENTAL download ends the session; for example type 18
                            // goes to NewDbReady while type 50 goes back to ReadyToSend for the
                            // next stage.
                            status.timeStamp = 0;
                            databaseMetaInfo = null;
                            status.CheckPoint = (this.syncTypes[status.syncType].Stage == SyncType.Stages.DOWNLOAD && syncTypes[status.syncType].Type == SyncType.Types.INCREMENTAL) ?
                                SyncConfig.CheckPoints.NewDbReady : SyncConfig.CheckPoints.ReadyToSend;
                            // A completed download stage of an initialize or restore type marks
                            // the local database as existing.
                            if (this.syncTypes[status.syncType].Stage == SyncType.Stages.DOWNLOAD && (this.syncTypes[status.syncType].Type == SyncType.Types.INITIALIZE_WITH_BACKUP || this.syncTypes[status.syncType].Type == SyncType.Types.RESTORE_WITH_BACKUP))
                                Program.databaseExists = true;

                            break;

                        case SyncConfig.CheckPoints.NewDbReady:
                            // Logs out, deletes database backups and ends the loop.
                            Logout();
                            status.NextStep = "Logout from sync server";
                            databaseManager.DeleteBackups();
                            status.NextStep = "Synchron procedure is ready.";
                            status.CheckPoint = SyncConfig.CheckPoints.None;
                            break;
                    }
                } while (status.CheckPoint != SyncConfig.CheckPoints.None);
            }
            catch (Exception ex)
            {
                // Rollback: when a tmp copy exists, the work database is dropped and replaced by
                // that copy, and then the copy is dropped.
                if (GS.DatabaseManager.IsDatabaseExists("tmp" + workFileName))
                {
                    GS.DatabaseManager.DisconnectAll();
                    GS.DatabaseManager.DropDatabase(workFileName);
                    GS.DatabaseManager.CopyDatabase("tmp" + workFileName, workFileName);
                    sqlDatabase = GS.DatabaseManager.Connect(workFileName);
                    GS.DatabaseManager.DropDatabase("tmp" + workFileName);
                }

                status.Error = ex;
            }
            finally
            {
                // Runs on success and on failure. The scenario is reset to 0 before status is
                // saved.
                Program.IsSyncRunning = false;
                status.scenario = 0;
                status.Save();
                bool next = true;
                WriteToLog();
                // After an error, the database is checked for the TMP_WAS_PREV_SYNC marker table.
                // A count below 1 means no full or structure download has ever finished, so the
                // user is told and the application exits. Otherwise the user id, name and client
                // id are reloaded from syncclients. Any exception during the check is swallowed
                // and leaves next true.
                if (status.Error != null)
                {
                    try
                    {
                        string sql;
                        sql = "SELECT count(table_name) FROM information_schema.columns WHERE table_name = 'TMP_WAS_PREV_SYNC'";
                        IDataReader prevSyncReader = null;
                        try
                        {
                            prevSyncReader = sqlDatabase.ExecuteReader(sql);
                            if (prevSyncReader.Read())
                            {
                                int isValidDatabase = Convert.ToInt32(prevSyncReader[0]);
                                if (isValidDatabase < 1)
                                {
                                    System.Windows.Forms.MessageBox.Show("There is no valid database. You must restart the application", "Error",
                                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                                    System.Windows.Forms.Application.Exit();
                                    System.Windows.Forms.Application.DoEvents();
                                    next = false;
                                }
                                else
                                {
                                    IDataReader clientReader = null;
                                    try
                                    {
                                        clientReader = GS.DatabaseConnection.ExecuteReader(
                                            String.Format("SELECT * FROM syncclients", workFileName));
                                        if (clientReader.Read())
                                        {
                                            Program.globalState["userid"] = clientReader["id"];
                                            Program.globalState["nameoftheuser"] = clientReader["name"] == null ? Program.globalState["nameoftheuser"] : clientReader["name"];
                                            Program.globalState["clientid"] = clientReader["id"].ToString();
                                        }
                                    }
                                    finally
                                    {
                                        if (clientReader != null)
                                        {
                                            clientReader.Close();
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (prevSyncReader != null)
                            {
                                prevSyncReader.Close();
                            }
                        }
                    
                    }
                    catch (Exception)
                    {
                    }
                    // Unless the application is exiting, the failure is flagged and every database
                    // connection is closed.
                    if (next)
                    {
                        IsError = true;
                        GS.DatabaseManager.DisconnectAll();
                    }
                }
                if (loggedStream != null)
                {
                    loggedStream.Close();
                    loggedStream = null;
                }
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Copies the progress form's collected messages into the logger. Entry i of msgCheckPoints
        /// names the checkpoint for the message dictionary at index i of messages.
        /// </summary>
        static void WriteToLog()
        {
            for (int i = 0; i < ProgressForm.msgCheckPoints.Count; i++)
            {
                SyncConfig.CheckPoints cp = ProgressForm.msgCheckPoints[i];
                (Program.globalState.Logger as Core.Config.Logger).AddInfo(SyncConfig.Status.CheckPointNames[cp]);
                foreach (int key in ProgressForm.messages[i].Keys)
                {
                    GS.Logger.Add(ProgressForm.messages[i][key], MvInterface.LogLevel.Info);
                }
            }
        }

        /// <summary>
        /// Rebuilds every metadata dictionary from SyncTables joined with SyncFields. Rows are
        /// ordered by table order, name and bitmask power, so each table's fields arrive together
        /// and a new DataTable starts whenever the name changes. A field is a key when KeyOrder is
        /// above 0, and a null KeyOrder counts as 0.
        /// </summary>
        private void GetSyncMetaInfo(MvInterface.Database.IConnection database)
        {
            this.databaseMetaInfo = new Dictionary<long, DataTable>(); metaTableIDs = new List<long>();
            metaFieldIDs = new List<long>();
            fieldTableIds = new Dictionary<long, long>();
            fieldNames = new Dictionary<long, string>();
            primaryKeys = new Dictionary<long, List<string>>();

            IDataReader reader = null;
            try
            {
                reader = database.ExecuteReader("SELECT\r\n t.Id as TableId,t.Name as TableName,f.Id as FieldId,f.Name as FieldName,f.sqlType as FieldType,f.KeyOrder,f.BitMaskPower\r\n FROM SyncTables t INNER JOIN SyncFields f on f.TableId=t.Id ORDER BY t.TableOrder,t.Name,f.BitMaskPower");
                DataTable t = null;
                string tName = "";
                while (reader.Read())
                {
                    int tableId = (int)reader[0];
                    int fieldId;
                    string tableName = (string)reader[1];
                    fieldId = (int)reader[2];
                    string fieldName = (string)reader[3];
                    int fieldType = (int)reader[4];
                    int keyOrder = (reader[5] == DBNull.Value) ? 0 : Convert.ToInt32(reader[5]);
                    byte bitMaskPower = Convert.ToByte(reader[6]);
                    // Table names lose a "MAC_" prefix, for example "MAC_Orders" becomes "Orders".
                    // That name is the DataTable name used in every later SQL statement.
                    tableName = tableName.StartsWith("MAC_") ? tableName.Remove(0, 4) : tableName;
                    if (tableName != tName)
                    {
                        t = new DataTable(tableName);
                        this.databaseMetaInfo.Add(tableId, t);
                        // The SyncTables and SyncFields tables are recorded by id so that their
                        // fields can be marked as meta fields below.
                        if (tableName.ToUpper() == "SYNCTABLES" || tableName.ToUpper() == "SYNCFIELDS")
                            this.metaTableIDs.Add(tableId);
                        tName = tableName;
                    }
                    t.AddField(fieldName, (JDBC_Types)fieldType, bitMaskPower, keyOrder);
                    // A field id that appears twice makes Dictionary.Add throw, which ends the
                    // read.
                    fieldTableIds.Add(fieldId, tableId);
                    fieldNames.Add(fieldId, fieldName);
                    if (this.metaTableIDs.Contains(tableId))
                        this.metaFieldIDs.Add(fieldId);
                    if (keyOrder > 0)
                    {
                        t.KeyFieldNames.Add(fieldName, "");
                        if (!this.primaryKeys.ContainsKey(tableId))
                        {
                            this.primaryKeys.Add(tableId, new List<string>());
                            this.primaryKeys[tableId].Add(fieldName);
                        }
                        else
                            this.primaryKeys[tableId].Add(fieldName);
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Sends 125 with the new password. Only an answer of 0xFF is treated as an error; any
        /// other byte makes the new password the current one in status.
        /// </summary>
        public void ChangePassword()
        {
            RawByte.Serialize(loggedStream, 125);
            Types.String.Serialize(loggedStream, status.newPassword);
            if (RawByte.StaticDeSerializer(loggedStream) == 0xFF)
                throw new SyncException(loggedStream);
            status.password = status.newPassword;
        }
        /// <summary>
        /// Writes status.password into the SyncClients row whose login is status.userName, with
        /// single quotes doubled and null treated as empty. SQL errors are logged and not thrown.
        /// Also reassigns sqlDatabase.
        /// </summary>
        public void ChangePassSyncUsers()
        {
            sqlDatabase = GS.DatabaseManager.Connect(workFileName);
            StringBuilder strCommand = new StringBuilder();
            string errFile = status.statusDir + "\\sync-errors.txt";
            strCommand.Append(String.Format("UPDATE SyncClients SET password='{0}' WHERE login='{1}'", (status.password ?? "").Replace("'", "''"), (status.userName ?? "").Replace("'", "''")));
            try
            {
                sqlDatabase.ExecuteNonQuery(strCommand.ToString());
            }
            catch (OutOfMemoryException ex)
            {
                throw ex;
            }
            catch (SqlCommandException ex)
            {
                (Program.globalState.Logger as Core.Config.Logger).AddException(ex);
            }

        }
        /// <summary>
        /// Opens an SSL stream or a TCP stream wrapped in LoggedStream, sends a fixed 8-byte header
        /// and then login request 97. The request holds "clientId;userName", the password, the
        /// integer 1048576, the lower-cased local code, an empty string, the integer 1, a client
        /// name and a version string. An answer of 97 carries announcements and the session id.
        /// </summary>
        private void Login()
        {
            (Program.globalState.Logger as Core.Config.Logger).AddInfo("The very beginning of the login");
            Stream currentStream = null;
            try
            {
                if (status.ssl)
                    currentStream = new LoggedStream(new SSLStream(status.server_address, status.server_port), null);
                else
                {
                    client = new System.Net.Sockets.TcpClient();
                    client.Connect(status.server_address, status.server_port);
                    currentStream = new LoggedStream(client.GetStream(), null);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                throw new NetworkException("Failed to connect to server.", ex);
            }
            // When a stream already exists it stays in use, and the stream opened here is not
            // assigned to the field.
            if (loggedStream == null)
                loggedStream = currentStream;

            loggedStream.Write(new byte[] { 0x4D, 0x4E, 0x47, 0x00, 0x01, 0x01, 0xFF, 0xFF }, 0, 8);

            RawByte.Serialize(loggedStream, 97);
            Types.String.Serialize(loggedStream, String.Format("{0};{1}", status.clientId, status.userName));
            Types.String.Serialize(loggedStream, status.password);
            Integer.Serialize(loggedStream, 1048576);
            Types.String.Serialize(loggedStream, Program.globalState["localcode"].ToString().ToLower());
            Types.String.Serialize(loggedStream, "");
            RawInteger.Serialize(loggedStream, 1);
            Types.String.Serialize(loggedStream, "MIRIREX_CLIENT");
            Types.String.Serialize(loggedStream, "3.1.0");


            byte answer = RawByte.StaticDeSerializer(loggedStream);
            if (answer == 97)
            {
                // Each announcement is read in order: id, text, blocking flag, link, date and an
                // extra string.
                int announcementCount = 0;
                announcementCount = RawInteger.StaticDeSerializer(loggedStream);
                if (announcementCount > 0)
                {
                    int id; string text; bool block; string link;
                    DateTime date;
                    string extra;
                    for (int i = 0; i < announcementCount; ++i)
                    {
                        id = 0; block = false;
                        id = RawInteger.StaticDeSerializer(loggedStream);
                        text = Types.String.StaticDeSerializer(loggedStream);
                        block = Types.Boolean.StaticDeSerialize(loggedStream);
                        link = Types.String.StaticDeSerializer(loggedStream);
                        date = Date.StaticDeSerializer(loggedStream);
                        extra = Types.String.StaticDeSerializer(loggedStream);
                        announcementList.Add(new Announcement(id, text, block, link, date, extra));
                    }
                }
                status.sessionId = Types.String.StaticDeSerializer(loggedStream);
                Program.Log.Add("Receive server answer: " + global::MiriRex.MvTimer.EllapsedTime.ToString(), MvInterface.LogLevel.Debug);
            }
            else
            {
                // Any other answer is read as a server error. When it asks for a new password, the
                // form is shown, the stream and client are closed and set to null so the next
                // Login reconnects, and changed tells Run to update SyncClients. Every other error
                // is thrown.
                SyncException ex = new SyncException(loggedStream);
                if (ex.IsNewPasswordException())
                {
                    changed = true;
                    PassChangedForm fr = new PassChangedForm(this);
                    fr.ShowDialog();
                    System.Windows.Forms.Application.DoEvents();
                    if (loggedStream != null)
                    {
                        loggedStream.Close();
                        loggedStream = null;
                    }
                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }
                    return;
                }
                else
                    throw ex;
            }
        }

        /// <summary>
        /// Sends 5 followed by the End marker, starts the timer whose elapsed time Run logs, and
        /// expects 5 back.
        /// </summary>
        private void Acknowledge()
        {
            RawByte.Serialize(loggedStream, 5);
            RawByte.Serialize(loggedStream, ModificationType.End);
            global::MiriRex.MvTimer.Start();
            byte answer = RawByte.StaticDeSerializer(loggedStream);
            if (answer != 5)
                throw new SyncException(loggedStream);
        }

        /// <summary>
        /// Sends 128 and expects 128 back; any other answer is read as a server error.
        /// </summary>
        private void Logout()
        {
            RawByte.Serialize(loggedStream, 128);
            try
            {
                byte answer = RawByte.StaticDeSerializer(loggedStream);
                if (answer != 128)
                    throw new SyncException(loggedStream);
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Sends 2, then an option byte array and the last sync timestamp, with 0 sent as null. The
        /// option is the high-nibble base code of lastSuccessfulStep's type; for example a last
        /// step of 66 gives 64 and 18 gives 16. A last step of 0, or a full-download request, gives
        /// 79. A nonzero scenario adds 4 bytes. An answer of 2 carries the new sync type and
        /// timestamp.
        /// </summary>
        private void StartSync()
        {
            RawByte.Serialize(loggedStream, 2);
            List<byte> opts = new List<byte>();
            if (remoteCall == null)
            {
                if (status.syncType != (int)SyncConfig.SyncTypeCode.SyncDownAll)
                {
                    if ((status.lastSuccessfulStep == 65) || (status.lastSuccessfulStep == 66)
                        || (status.lastSuccessfulStep == 67))
                        opts.Add((byte)64);
                    else if ((status.lastSuccessfulStep == 81) || (status.lastSuccessfulStep == 83)
                        || (status.lastSuccessfulStep == 82))
                    {
                        opts.Add((byte)80);
                        // Restore requests and full downloads reset the scenario, so no scenario
                        // bytes are added for them.
                        status.scenario = 0;
                    }
                    else if ((status.lastSuccessfulStep == 51) || (status.lastSuccessfulStep == 50))
                        opts.Add((byte)48);
                    else if ((status.lastSuccessfulStep == 17) || (status.lastSuccessfulStep == 18) || (status.lastSuccessfulStep == 16))
                        opts.Add((byte)16);
                    else if (status.lastSuccessfulStep == 34)
                        opts.Add((byte)32);
                    else if ((status.lastSuccessfulStep == 113) || (status.lastSuccessfulStep == 114)
                        || (status.lastSuccessfulStep == 115))
                        opts.Add((byte)112);
                    else if (status.lastSuccessfulStep == 0)
                        opts.Add((byte)79);
                    else
                        throw new ProtocolException("Unknown sync request: " + status.lastSuccessfulStep.ToString());
                }
                else
                {
                    opts.Add((byte)79);
                    status.scenario = 0;
                }

                if (status.scenario != 0)
                {
                    byte[] bytes = BitConverter.GetBytes(status.scenario);
                    for (int i = 0; i < 4; i++)
                        opts.Add(bytes[i]);
                }
            }
            else
            {
                // With a remote call set, option 111 is followed by 4 bytes of the remote call
                // result instead of the normal options.
                opts.Add((byte)111);
                byte[] bytes = BitConverter.GetBytes(this.remoteCall.remoteCallResult);
                for (int i = 0; i < 4; i++)
                    opts.Add(bytes[i]);
            }
            ByteArray.Serialize(loggedStream, opts.ToArray());
            // A full download sends a null timestamp, so it does not depend on the previous sync.
            if (status.syncType == (int)SyncConfig.SyncTypeCode.SyncDownAll)
                status.lastSyncTimeStamp = 0;
            Types.Long.Serialize(loggedStream, status.lastSyncTimeStamp == 0 ? DBNull.Value : (object)status.lastSyncTimeStamp);
            try
            {
                byte answer = RawByte.StaticDeSerializer(loggedStream);
                if ( answer == 2)
                {
                    status.syncType = RawByte.StaticDeSerializer(loggedStream);
                    // The server chose restore (81) although the client did not ask for it. The
                    // user is asked once. No ends the session through NewDbReady; Yes marks the
                    // restore and stays at ReadyToSend.
                    if (Convert.ToByte(status.syncType) == 81 && !opts.Contains((byte)80) && first)
                    {
                        first = false;
                        if (System.Windows.Forms.MessageBox.Show("Start sync type is Restore_With_Backup. Do you want to continue? ", "Restore_With_Backup",
                            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2)
                            == System.Windows.Forms.DialogResult.No)
                        {
                            end = true;
                            status.CheckPoint = SyncConfig.CheckPoints.NewDbReady;
                        }
                        else
                        {
                            status.CheckPoint = SyncConfig.CheckPoints.ReadyToSend;
                            isRestoreWithBackup = true;
                        }
                    }
                    status.timeStamp = new RawLong(loggedStream).AsLong;
                    status.NextStep = "Start sync, type is " + syncTypes[status.syncType].Type + " " + syncTypes[status.syncType].Stage;
                }
                else
                    throw new SyncException(loggedStream);
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Compares by a's runtime type only: strings case-insensitively and Int32 values
        /// numerically. Every other type returns 0.
        /// </summary>
        private int compare(object a, object b)
        {
            switch (a.GetType().ToString())
            {
                case "System.String":
                    return String.Compare(a.ToString(), b.ToString(), true);

                case "System.Int32":
                    if (Convert.ToDouble(a) == Convert.ToDouble(b))
                        return 0;
                    else if (Convert.ToDouble(a) < Convert.ToDouble(b))
                        return -1;
                    else
                        return 1;
            }
            return 0;
        }

        /// <summary>
        /// Sends 3 and then, table by table, every local change found against the tmpCopy snapshot
        /// tables. Meta tables are skipped, and so are tables outside the scenario list when that
        /// list loaded. Deleted rows, inserted rows and changed columns are sent as records and
        /// also applied to tmpCopy so the snapshot follows. The record list ends with End, the
        /// watermarks are raised, and an answer of 3 with log messages is expected.
        /// </summary>
        private void SendClientData(IConnection database)
        {
            RawByte.Serialize(loggedStream, 3);

            StringBuilder correctTableList = new StringBuilder();
            status.NextStep = "Select differences";
            bool orderedTables = false;

            List<long> tableIds = new List<long>();
            tableIds.Add(5000);//syncclients
            // In scenario mode only the tables listed for the scenario, plus table 5000, are sent.
            // Without a scenario, orderedTables stays false, so every table in databaseMetaInfo is
            // processed.
            if (status.scenario != 0)
            {
                IDataReader ids = null;
                try
                {
                    ids = database.ExecuteReader(String.Format("SELECT * FROM SyncTablesToScenario WHERE scenarioID={0}", status.scenario));
                    while (ids.Read())
                    {
                        tableIds.Add(Convert.ToInt64(ids["tableID"]));
                    }
                    // Set only after the scenario query succeeded. A failure is logged and leaves
                    // every table included.
                    orderedTables = true;
                }
                catch (OutOfMemoryException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    (Program.globalState.Logger as Core.Config.Logger).AddException(e);
                    orderedTables = false;
                }
                finally
                {
                    if (ids != null)
                    {
                        ids.Close();
                    }
                }
            }
            else
            {
                IDataReader reader = null;
                try
                {
                    tableIds.Clear();
                    reader = database.ExecuteReader(String.Format("SELECT * FROM SyncTables", status.scenario));
                    while (reader.Read())
                    {
                        tableIds.Add(Convert.ToInt64(reader["ID"]));
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }

            }

            try
            {
                foreach (long key in databaseMetaInfo.Keys)
                {
                    if (orderedTables)
                    {
                        if (!tableIds.Contains(key))
                            continue;
                    }
                    try
                    {
                        if (metaTableIDs.Contains(key))
                        {
                            continue;
                        }
                        DataTable currentTable;
                        currentTable = databaseMetaInfo[key];
                        status.Step = String.Format("Checking [{0}]", currentTable.Name);
                        using (MemoryStream tempStream = new MemoryStream())
                        {
                            Dictionary<byte, object> values = new Dictionary<byte, object>();
                            // Rows deleted locally are the first-key values that exist in tmpCopy
                            // but are no longer in the table. Each one sends a Delete byte, then a
                            // length-prefixed body of table id and key string, and is removed from
                            // tmpCopy.
                            IDataReader deletedRows = database.ExecuteReader(String.Format("select t.{1} from [tmpCopy{0}] t left outer join [{0}] u on u.{1} = t.{1} where u.{1} is null", currentTable.Name, currentTable.KeyFieldNames.Keys[0]));
                            string tempStrQuery = String.Format("DELETE FROM [tmpCopy{0}] WHERE [{1}] = ", currentTable.Name, currentTable.KeyFieldNames.Keys[0]);
                            try
                            {
                                while (deletedRows.Read())
                                {
                                    RawByte.Serialize(loggedStream, ModificationType.Delete);
                                    RawInteger.Serialize(tempStream, key);
                                    Types.String.Serialize(tempStream, deletedRows[0].ToString());
                                    SendModificationToServer(tempStream);
                                    database.ExecuteNonQuery(tempStrQuery + "'" + deletedRows[0].ToString().Replace("'", "''") + "'");
                                }
                            }
                            finally
                            {
                                if (deletedRows != null)
                                {
                                    deletedRows.Close();
                                }
                            }
                        }
                        using (MemoryStream tempStream = new MemoryStream())
                        {
                            Dictionary<byte, object> values = new Dictionary<byte, object>();
                            IDataReader lastRowVersions = database.ExecuteReader(String.Format("SELECT * FROM lastrowversions where tableid = '{0}'", key));
                            try
                            {
                                if (lastRowVersions.Read())
                                {
                                    object upload = lastRowVersions["upload"];
                                    // Without a stored watermark an 8-byte zero value is used, so
                                    // every row whose rowversion is above it counts as changed. A
                                    // table with no lastrowversions row sends no inserts or
                                    // updates.
                                    if (upload == null || upload == DBNull.Value)
                                        upload = new byte[8];
                                    
                                    string tmpCmdStr = "[inserted]";
                                    string updateCmdStr = "";
                                    foreach (string n in currentTable.FieldNames.Values)
                                    {
                                        // The select list puts each current value beside its
                                        // snapshot value; for fields Id and Name it reads
                                        // "[inserted], a.[Id], b.[Id] as tmpId, a.[Name], b.[Name]
                                        // as tmpName".
                                        tmpCmdStr = String.Format("{0}, a.[{1}], b.[{1}] as tmp{1}", tmpCmdStr, n);
                                    }
                                    // Runs directly on the SqlCeConnection behind sqlDatabase so
                                    // the watermark can be bound as an 8-byte binary parameter.
                                    // The join on the first key field returns nulls in the tmp
                                    // columns for rows that have no snapshot.
                                    SqlCeCommand command = new SqlCeCommand(String.Format("SELECT {2} FROM [{0}] a left outer join [tmpCopy{0}] b on a.{1} = b.{1} WHERE [rowversion] > @upload", currentTable.Name, currentTable.KeyFieldNames.Keys[0], tmpCmdStr), (sqlDatabase as Core.SqlMobileServer.Connection).SqlCeConnection);
                                   
                                    SqlCeParameter parameter = new SqlCeParameter("@upload", System.Data.SqlDbType.Binary, 8);
                                    parameter.Value = upload;
                                    command.Parameters.Add(parameter);
                                    SqlCeDataReader rows = command.ExecuteReader();
                                    bool needUpdateMessage = false;
                                    try
                                    {
                                        while (rows.Read())
                                        {
                                            bool addNewRow = false;
                                            UInt64 bitMask = 0;
                                            values.Clear();
                                            updateCmdStr = "";
                                            needUpdateMessage = false;
                                            // A row with inserted set is sent as a full Insert
                                            // with every field value and no bitmask, and is copied
                                            // into tmpCopy as quoted string literals.
                                            if ((bool)rows["inserted"])
                                            {//insert
                                                addNewRow = true;
                                                needUpdateMessage = true;
                                                RawByte.Serialize(loggedStream, ModificationType.Insert);
                                                string vals = "";
                                                foreach (byte f in currentTable.FieldNames.Keys)
                                                {
                                                    bitMask += (ulong)1 << f;
                                                    values.Add(f, rows[currentTable.FieldNames[f]]);
                                                    updateCmdStr += String.Format(", [{0}]", currentTable.FieldNames[f]);
                                                    vals += String.Format(", '{0}'", rows[currentTable.FieldNames[f]].ToString().Replace("'", "''"));
                                                }
                                                updateCmdStr = updateCmdStr.Substring(2);
                                                vals = vals.Substring(2);
                                                database.ExecuteNonQuery(String.Format("INSERT INTO [tmpCopy{0}] ({1}) VALUES ({2})", currentTable.Name, updateCmdStr, vals));
                                            }
                                            else
                                            {//update
                                                // For an existing row each column is compared with
                                                // its snapshot. Byte arrays are compared element by
                                                // element, and a missing or different-length
                                                // snapshot counts as changed. Other values use
                                                // Equals, so a DBNull on one side against a value on
                                                // the other counts as changed.
                                                foreach (byte f in currentTable.FieldNames.Keys)
                                                {
                                                    object val = rows[currentTable.FieldNames[f]];
                                                    bool isValueChanged;
                                                    if (val is byte[])
                                                    {
                                                        isValueChanged = false;
                                                        byte[] byteVal = val as byte[];
                                                        byte[] byteValObject = rows["tmp" + currentTable.FieldNames[f]] as byte[];
                                                        if (byteValObject == null || byteValObject.Length != byteVal.Length)
                                                            isValueChanged = true;
                                                        else
                                                            for (int i = 0; i < byteVal.Length; i++)
                                                            {
                                                                if (byteVal[i] != byteValObject[i])
                                                                {
                                                                    isValueChanged = true;
                                                                    break;
                                                                }
                                                            }
                                                    }
                                                    else
                                                        isValueChanged = !val.Equals(rows["tmp" + currentTable.FieldNames[f]]);
                                                    if (isValueChanged)
                                                    {
                                                        needUpdateMessage = true;
                                                        // A changed key field still makes the record go out,
                                                        // but only non-key fields add bit f to the mask and
                                                        // a value to the record. For example, changes at
                                                        // powers 2 and 5 give mask 4 + 32 = 36.
                                                        if (!currentTable.KeyFieldNames.Keys.Contains(currentTable.FieldNames[f]))
                                                        {
                                                            values.Add(f, val);
                                                            bitMask += (ulong)1 << f;
                                                            updateCmdStr += String.Format(", [{0}] = '{1}'", currentTable.FieldNames[f], val.ToString().Replace("'", "''"));
                                                        }
                                                    }
                                                }
                                                updateCmdStr = updateCmdStr.Length > 0 ? updateCmdStr.Substring(2) : updateCmdStr;

                                                if (needUpdateMessage)
                                                    RawByte.Serialize(loggedStream, ModificationType.Update);
                                                // The snapshot row is found by the value of the
                                                // column that keyFields[1] names.
                                                if (updateCmdStr.Length > 0)
                                                    database.ExecuteNonQuery(String.Format("UPDATE [tmpCopy{0}] set {1} WHERE [{2}] = '{3}'", currentTable.Name, updateCmdStr, currentTable.KeyFieldNames.Keys[0], rows[currentTable.FieldNames[currentTable.keyFields[1]]].ToString().Replace("'", "''")));
                                            }
                                            // Record body: table id, key value, the 8-byte mask
                                            // from BitConverter for updates only, and the values
                                            // serialized by the table, all sent as one
                                            // length-prefixed block.
                                            if (needUpdateMessage)
                                            {
                                                RawInteger.Serialize(tempStream, key);
                                                Types.String.Serialize(tempStream, rows[currentTable.FieldNames[currentTable.keyFields[1]]]);
                                                if (!addNewRow)
                                                {
                                                    byte[] bM = new byte[8];
                                                    BitConverter.GetBytes(bitMask).CopyTo(bM, 0);
                                                    ByteArray.Serialize(tempStream, bM);
                                                }
                                                currentTable.Serialize(tempStream, values);
                                                SendModificationToServer(tempStream);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (rows != null)
                                        {
                                            rows.Close();
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (lastRowVersions != null)
                                {
                                    lastRowVersions.Close();
                                }
                            }
                        }
                    }
                    catch (OutOfMemoryException e)
                    {
                        throw e;
                    }
                }
            }
            catch (Exception e)
            {
                Program.Log.Add(e, MvInterface.LogLevel.Debug);
                throw;
            }
            // End closes the change list. The watermarks are raised before the answer is read, so
            // the rows sent here are not selected again next time.
            RawByte.Serialize(loggedStream, ModificationType.End);
            global::MiriRex.MvTimer.Start();
            UpdateRowVersions();
            if (RawByte.StaticDeSerializer(loggedStream) == 3)
            {
                ReadLogTableMessage();
            }
            else
                throw new SyncException(loggedStream);
        }
        /// <summary>
        /// Reads server log records until the End marker. Each record holds an ignored integer, a
        /// table id that must be 0, an ignored string, a date, a type byte, a code and the message
        /// text. Each one is written to the logger.
        /// </summary>
        private void ReadLogTableMessage()
        {
            while (true)
            {
                ModificationType mod = (ModificationType)RawByte.StaticDeSerializer(loggedStream);
                if (mod == ModificationType.End)
                    break;
                RawInteger.StaticDeSerializer(loggedStream);
                int tableId = RawInteger.StaticDeSerializer(loggedStream);
                if (tableId != 0)
                    throw new ProtocolException("Invalid table id");
                Types.String.StaticDeSerializer(loggedStream);
                string date = Date.StaticDeSerializer(loggedStream).ToString();
                byte? type = Types.Byte.StaticDeSerializer(loggedStream);
                int? code = Integer.StaticDeSerializer(loggedStream);
                string logMsg = Types.String.StaticDeSerializer(loggedStream);
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Syncserver message");
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Table id:" + tableId.ToString());
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Date:" + date.ToString());
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Type:" + type.ToString());
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Code:" + code.ToString());
                (Program.globalState.Logger as Core.Config.Logger).AddInfo("Message:" + logMsg);
            }
        }

        /// <summary>
        /// For each table, in scenario order when the scenario list loaded, clears the inserted
        /// flags and stores the table's highest rowversion as its upload watermark in
        /// lastrowversions. Any error for a table is swallowed and the loop moves on to the next
        /// table.
        /// </summary>
        private void UpdateRowVersions()
        {
            bool orderedTables = false;
            List<long> tableIds = new List<long>();
            tableIds.Add(5000);//syncclients

            if (status.scenario != 0)
            {
                IDataReader ids = null;
                try
                {
                    ids = sqlDatabase.ExecuteReader(String.Format("SELECT * FROM SyncTablesToScenario WHERE scenarioID={0}", status.scenario));
                    while (ids.Read())
                    {
                        tableIds.Add(Convert.ToInt64(ids["tableID"]));
                    }

                    orderedTables = true;
                }
                catch (Exception e)
                {
                    (Program.globalState.Logger as Core.Config.Logger).AddException(e);
                    orderedTables = false;
                }
                finally
                {
                    if (ids != null)
                    {
                        ids.Close();
                    }
                }
            }

            DataTable currentTable;
            foreach (long key in databaseMetaInfo.Keys)
            {
                if (orderedTables)
                {
                    if (!tableIds.Contains(key))
                        continue;
                }
                try
                {
                    currentTable = databaseMetaInfo[key];
                    sqlDatabase.ExecuteNonQuery(String.Format("update [{0}] set [inserted] = 0 WHERE [inserted] <> 0", currentTable.Name));

                    if (rowVersionCommand == null)
                        CreateRowVersionUpdateCommand();
                    rowVersionCommand.Parameters[0].Value = key;
                    rowVersionCommand.Parameters[1].Value = sqlDatabase.ExecuteScalar("select max(rowversion) from [" + currentTable.Name + "]");
                    rowVersionCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Parameters are added as tableid first and rowversion second, which is the order
        /// UpdateRowVersions relies on with Parameters[0] and Parameters[1]. The command stays
        /// bound to the SqlCe connection that was current when it was created.
        /// </summary>
        private void CreateRowVersionUpdateCommand()
        {
            rowVersionCommand = new SqlCeCommand("UPDATE [lastrowversions] set [upload] = @rowversion where tableid = @tableid", (sqlDatabase as Core.SqlMobileServer.Connection).SqlCeConnection);
            SqlCeParameter rowVersion = new SqlCeParameter("@rowversion", System.Data.SqlDbType.Binary, 8);
            SqlCeParameter tableId = new SqlCeParameter("@tableid", System.Data.SqlDbType.NVarChar);
            rowVersionCommand.Parameters.Add(tableId);
            rowVersionCommand.Parameters.Add(rowVersion);
        }
        /// <summary>
        /// Writes the buffer length and then the buffer to the server, then empties the buffer so
        /// the caller can reuse the same MemoryStream for the next record.
        /// </summary>
        private void SendModificationToServer(MemoryStream tempStream)
        {
            RawInteger.Serialize(loggedStream, tempStream.Length);
            tempStream.Position = 0;
            tempStream.WriteTo(loggedStream);
            tempStream.SetLength(0);
        }

        #region Receive from server

        /// <summary>
        /// Keeps ASCII letters, digits, '_' and '.', and writes every other character as "#code;";
        /// for example "a b.txt" becomes "a#32;b.txt". Downloaded files are stored under this name.
        /// </summary>
        public static string MakeFileName(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char chr in str.ToCharArray())
            {
                if ((chr >= '0' && chr <= '9') || (chr >= 'A' && chr <= 'Z') || (chr >= 'a' && chr <= 'z') || (chr == '_') || (chr == '.'))
                {
                    sb.Append(chr);
                }
                else
                {
                    sb.Append("#" + (int)chr + ";");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sets up the GPRS connection with a fixed http URL before Run starts the session.
        /// </summary>
        public static void WebRequest()
        {
            string urlServer = "www.msn.com";
            GPRSConnection.Setup("http://" + urlServer + "/");
        }
        /// <summary>
        /// Handles an update of a known SyncFields record as a column rename. It reads the field
        /// definition from syncfields, adds the new column to the table and to tmpCopy, copies the
        /// old column's values across, drops the old column in both tables and updates the
        /// metadata. It reuses the shared sqlCommand buffer, which ends up empty, so ReceiveRecord
        /// then runs nothing for this record.
        /// </summary>
        private void ReceiveMetaUpdate()
        {
            if (fieldTableIds.ContainsKey(syncFieldKey))
            {
                try
                {
                    String newFieldName;
                    int length;
                    int fracdigits;
                    int sqlType;
                    int tableId;
                    string type = "";
                    int keyOrder;
                    int bitMaskPower;
                    sqlCommand.Length = 0;
                    sqlCommand.Append(String.Format(
                        "SELECT name, length, fracdigits, sqltype, tableid, keyorder, bitmaskpower FROM syncfields WHERE id = {0} order by bitmaskpower",
                        syncFieldKey));
                
                    IDataReader reader = null; 
                    try
                    {
                        reader = sqlDatabase.ExecuteReader(sqlCommand.ToString());
                        reader.Read();
                        newFieldName = (string)(reader[0]);
                        length = (int)(reader[1]);
                        fracdigits = (int)(reader[2]);
                        sqlType = (int)(reader[3]);
                        tableId = (int)(reader[4]);
                        JDBC_Types jdbcType = (JDBC_Types)sqlType;
                        // The SQL type name comes through reflection: the type class for the JDBC
                        // code must have a static GetSQLTypeName(int, int) taking length and
                        // fraction digits.
                        type = DataTable.GetTypeFromCode(jdbcType).GetMethod("GetSQLTypeName", new Type[] { typeof(int), typeof(int) }).Invoke(null, new object[] { length, fracdigits }) as string;
                        keyOrder = (int)(reader[5]);
                        bitMaskPower = (int)(reader[6]);
                        
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }

                    }
                    if (keyOrder > 0)
                    {
                        if (!this.primaryKeys.ContainsKey(tableId))
                        {
                            this.primaryKeys.Add(tableId, new List<string>());
                            this.primaryKeys[tableId].Add(newFieldName);
                        }
                        else
                            this.primaryKeys[tableId].Add(newFieldName);
                    }

                    sqlCommand.Length = 0;
                    // A key field gets NOT NULL DEFAULT 0 unless its name starts with "SyncCheat",
                    // so existing rows have a value for the new column.
                    sqlCommand.Append(String.Format(
                        "ALTER TABLE [{0}] ADD [{1}] {2}",
                        databaseMetaInfo[fieldTableIds[syncFieldKey]].Name,
                        newFieldName,
                        type + (keyOrder > 0 && !newFieldName.StartsWith("SyncCheat") ? " NOT NULL DEFAULT 0" : "")));
                    
                    sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                    try
                    {
                        sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);
                    }

                    try
                    {
                        sqlDatabase.ExecuteNonQuery(String.Format(
                            "ALTER TABLE [tmpCopy{0}] ADD [{1}] {2}",
                            databaseMetaInfo[fieldTableIds[syncFieldKey]].Name,
                            newFieldName,
                            type + (keyOrder > 0 && !newFieldName.StartsWith("SyncCheat") ? " NOT NULL DEFAULT 0" : "")));
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);
                    }

                    // Copies every row's old column value into the new column before the old
                    // column is dropped.
                    sqlCommand.Length = 0;
                    sqlCommand.Append(String.Format("UPDATE [{0}] SET [{1}]={2}",
                        databaseMetaInfo[fieldTableIds[syncFieldKey]].Name,
                        newFieldName,
                        fieldNames[syncFieldKey]));
                    try
                    {
                        sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);
                    }

                    sqlCommand.Length = 0;
                    sqlCommand.Append(String.Format(
                        "ALTER TABLE [{0}] DROP COLUMN [{1}]",
                        databaseMetaInfo[fieldTableIds[syncFieldKey]].Name,
                        fieldNames[syncFieldKey]));
                    try
                    {
                        sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                        
                    }

                    try
                    {
                        sqlDatabase.ExecuteNonQuery(String.Format(
                            "ALTER TABLE [tmpCopy{0}] DROP COLUMN [{1}]",
                            databaseMetaInfo[fieldTableIds[syncFieldKey]].Name,
                            fieldNames[syncFieldKey]));
                    }
                    catch (Exception exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                        
                    }

                    sqlCommand.Length = 0;
                    // The field is removed by its old name and added again under the new name at
                    // the same bitmask power, and the name map is updated to match.
                    databaseMetaInfo[fieldTableIds[syncFieldKey]].RemoveField(fieldNames[syncFieldKey]);
                    databaseMetaInfo[fieldTableIds[syncFieldKey]].AddField(newFieldName, (JDBC_Types)sqlType, (byte)bitMaskPower, keyOrder);
                    fieldNames[syncFieldKey] = newFieldName;

                }
                catch (OutOfMemoryException e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Reads an 8-byte bitmask and then the values of the fields whose bit is set; for example
        /// mask 5 carries the fields at powers 0 and 2. It builds an UPDATE of those fields,
        /// matched on every key field, and a copy of it for tmpCopy. For a FileData field the
        /// downloaded temp file is moved into the project's files folder under the escaped file
        /// name.
        /// </summary>
        private void ReceiveUpdate()
        {
            bitMask = ByteArray.ConvertToUInt64(ByteArray.StaticDeSerializer(loggedStream));
            currentTable.DeSerialize(loggedStream, bitMask);

            {
                foreach (byte f in currentTable.FieldNames.Keys)
                    if ((bitMask & ((UInt64)1 << f)) != 0)
                    {
                        sqlCommand.Append(String.Format(",[{0}]={1}", currentTable.FieldNames[f], currentTable.FieldSqlValues[f]));
                        if (currentTable.FieldTypes[f] is FileData)
                        {
                            // The SQL value is a quoted literal, so Substring strips the first and
                            // last characters before the name is escaped.
                            string fileName = Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"] + "\\" + MakeFileName(currentTable.FieldSqlValues[f].Substring(1, currentTable.FieldSqlValues[f].Length - 2));
                            File.Delete(fileName);
                            string fn = status.databaseDir + "\\FileData.tmp";
                            if (!Directory.Exists(Program.globalState["appdir"] + "\\files"))
                                Directory.CreateDirectory(Program.globalState["appdir"] + "\\files");
                            if (!Directory.Exists(Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"]))
                                Directory.CreateDirectory(Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"]);
                            if (File.Exists(fn))
                                File.Move(fn, fileName);
                        }
                    }
                // Removes the leading comma of the first SET item.
                if (sqlCommand.Length != 0)
                    sqlCommand.Remove(0, 1);

                sqlCommand.Insert(0, String.Format("UPDATE [{0}] SET ", currentTable.Name));
                sqlCommand.Append(" WHERE ");
                string strWhere = "";
                // Each key condition starts with "AND", and Remove(0, 3) strips the first one; one
                // key gives " [Id]='7'".
                foreach (int f in currentTable.keyFields.Keys)
                    strWhere += String.Format("AND [{0}]={1}", currentTable.FieldNames[currentTable.keyFields[f]], currentTable.FieldSqlValues[currentTable.keyFields[f]]);
                strWhere = strWhere.Remove(0, 3);
                sqlCommand.Append(strWhere);
                tmpTableSqlCommand = sqlCommand.ToString().Replace("UPDATE [" + currentTable.Name + "]", "UPDATE [tmpCopy" + currentTable.Name + "]");
                // An update to a SyncFields record also renames the column in the real tables.
                if (syncFieldKey > 0)
                {
                    this.ReceiveMetaUpdate();
                }
            }
        }

        /// <summary>
        /// Handles a SyncFields insert. Length, fracdigits and sqltype must parse as integers, or a
        /// ProtocolException is thrown, and a "NULL" keyorder counts as 0. An unknown table is
        /// created only if a SyncTables insert earlier in this download named it, so that insert
        /// must come before its first field. A missing field is added. Its bitmask power is
        /// recorded in validFieldBitmasks either way.
        /// </summary>
        private void ReceiveMetaInsert()
        {
            string fieldName = currentTable.GetFieldSqlValue("name").Trim(apostrophe);
            string type = "";
            int length = 0;
            try
            {
                length = int.Parse(currentTable.GetFieldSqlValue("length"));
            }
            catch (Exception)
            {
                throw new ProtocolException("The lentgth of the field can't be null. Please check the syncfields table.");
            }
            int fracdigits = 0;
            try
            {
                fracdigits = int.Parse(currentTable.GetFieldSqlValue("fracdigits"));
            }
            catch (Exception)
            {
                throw new ProtocolException("The fracdigits of the field can't be null. Please check the syncfields table.");
            }
            JDBC_Types sqlType = JDBC_Types.VARCHAR;
            try
            {
                sqlType = (JDBC_Types)int.Parse(currentTable.GetFieldSqlValue("sqltype"));
            }
            catch (Exception)
            {
                throw new ProtocolException("The sqltype of the field can't be null. Please check the syncfields table.");
            }
            type = DataTable.GetTypeFromCode(sqlType).GetMethod("GetSQLTypeName", new Type[] { typeof(int), typeof(int) }).Invoke(null, new object[] { length, fracdigits }) as string;
            int tableId = int.Parse(currentTable.GetFieldSqlValue("tableid"));
            bool isNewField = false;
            int keyOrder;
            try
            {
                keyOrder = currentTable.GetFieldSqlValue("keyorder") == "NULL" ? 0 : Convert.ToInt32(currentTable.GetFieldSqlValue("keyorder"));
            }
            catch (FormatException)
            {
                keyOrder = 0;
            }
            if (keyOrder > 0)
            {
                if (!this.primaryKeys.ContainsKey(tableId))
                {
                    this.primaryKeys.Add(tableId, new List<string>());
                    this.primaryKeys[tableId].Add(fieldName);
                }
                else
                    this.primaryKeys[tableId].Add(fieldName);
            }

            if (!this.databaseMetaInfo.ContainsKey(tableId))
            {
                if (!newTableNames.ContainsKey(tableId))
                    throw new ProtocolException(String.Format("unknown table id {0}", tableId));
                // The real table gets extra rowversion and inserted columns, with inserted
                // defaulting to 1, while tmpCopy holds only the data field. A lastrowversions row
                // is added so SendClientData and UpdateRowVersions find a watermark for the table.
                sqlCommand.Append(String.Format("CREATE TABLE [{0}] ([{1}] {2}, [rowversion] rowversion, [inserted] bit NULL DEFAULT (1))",
                    newTableNames[tableId],
                    fieldName,
                    type + (keyOrder > 0 ? " PRIMARY KEY NOT NULL" : "")));

                this.databaseMetaInfo.Add(tableId, new DataTable(newTableNames[tableId]));
                isNewField = true;
                sqlDatabase.ExecuteNonQuery(String.Format("CREATE TABLE [tmpCopy{0}] ([{1}] {2})", newTableNames[tableId],
                    fieldName, type + (keyOrder > 0 ? " PRIMARY KEY NOT NULL" : "")));

                sqlDatabase.ExecuteNonQuery("insert into lastrowversions (tableid) values(" + tableId + ")");
            }    
            else if (!this.databaseMetaInfo[tableId].ContainsField(fieldName))
            {
                // For a key field the column is added as PRIMARY KEY NOT NULL DEFAULT 0, unless
                // its name starts with "SyncCheat".
                sqlCommand.Append(String.Format(
                    "ALTER TABLE [{0}] ADD [{1}] {2}",
                    this.databaseMetaInfo[tableId].Name,
                    fieldName,
                    type + (keyOrder > 0 && !fieldName.StartsWith("SyncCheat") ? " PRIMARY KEY NOT NULL DEFAULT 0" : "")));
                isNewField = true;
                sqlDatabase.ExecuteNonQuery(String.Format(
                    "ALTER TABLE [tmpCopy{0}] ADD [{1}] {2}",
                    this.databaseMetaInfo[tableId].Name,
                    fieldName,
                    type + (keyOrder > 0 && !fieldName.StartsWith("SyncCheat") ? " PRIMARY KEY NOT NULL DEFAULT 0" : "")));
            }
            byte bitMaskPower = byte.Parse(currentTable.GetFieldSqlValue("bitmaskpower"));
            if (!validFieldBitmasks.ContainsKey(tableId))
                validFieldBitmasks.Add(tableId, new List<byte>());
            validFieldBitmasks[tableId].Add(bitMaskPower);
            // Only a newly created field enters the metadata, so a field that is already known
            // keeps its definition.
            if (isNewField)
            {
                this.databaseMetaInfo[tableId].AddField(fieldName, (JDBC_Types)int.Parse(currentTable.GetFieldSqlValue("sqltype")), bitMaskPower, keyOrder);
                this.fieldNames[syncFieldKey] = fieldName;

                if (keyOrder > 0)
                {
                    this.databaseMetaInfo[tableId].KeyFieldNames.Add(fieldName, "");
                }
            }
            // The CREATE TABLE or ALTER TABLE built above runs here. ReceiveInsert clears
            // sqlCommand afterwards and builds the data INSERT.
            if (sqlCommand.Length > 0)
            {
                try
                {
                    sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                }
                catch (SqlCommandException exception)
                {
                    (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                    
                }
            }
        }
        /// <summary>
        /// Reads a full record and builds an INSERT of every field for the table, plus a copy for
        /// tmpCopy. Tables whose names start with "maccf_", in any case, are skipped. SyncTables
        /// inserts for unknown tables store the new name without "MAC_", and SyncFields inserts
        /// change the schema first. Records that describe the meta tables produce no INSERT.
        /// FileData temp files replace any older file of the same name.
        /// </summary>
        private void ReceiveInsert()
        {
            currentTable.DeSerialize(loggedStream);
            if (currentTable.Name.ToLower().StartsWith("maccf_"))
                return;
            if (syncTableKey > 0 && !this.databaseMetaInfo.ContainsKey(syncTableKey) && !newTableNames.ContainsKey(syncTableKey))
                newTableNames.Add(syncTableKey, currentTable.GetFieldSqlValue("name").Trim(apostrophe).StartsWith("MAC_") ? currentTable.GetFieldSqlValue("name").Trim(apostrophe).Remove(0, 4) : currentTable.GetFieldSqlValue("name").Trim(apostrophe));
            if (syncFieldKey > 0)
            {
                this.ReceiveMetaInsert();
            }
            // Records about the SyncTables and SyncFields tables themselves end here, with
            // sqlCommand still holding only what ReceiveMetaInsert left.
            if (this.metaFieldIDs.Contains(syncFieldKey) || this.metaTableIDs.Contains(syncTableKey))
            {
                return;
            }
            sqlCommand.Length = 0;
            string firstPart = "INSERT INTO [" + currentTable.Name + "] (";
            string secondPart = "";
            foreach (string n in currentTable.FieldNames.Values)
                secondPart += ",[" + n + "]";
            secondPart = secondPart.Remove(0, 1);
            secondPart += ") VALUES (";
            string thirdPart = "";
            foreach (byte f in currentTable.FieldNames.Keys)
            {
                thirdPart += "," + currentTable.FieldSqlValues[f];
                if (currentTable.FieldTypes[f] is FileData)
                {
                    string fn = status.databaseDir + "\\FileData.tmp";
                    if (File.Exists(fn))
                    {
                        string s = Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"] + "\\" + MakeFileName(currentTable.FieldSqlValues[f].Substring(1, currentTable.FieldSqlValues[f].Length - 2));
                        if (File.Exists(s))
                            File.Delete(s);
                        if (!Directory.Exists(Program.globalState["appdir"] + "\\files"))
                            Directory.CreateDirectory(Program.globalState["appdir"] + "\\files");
                        if (!Directory.Exists(Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"]))
                            Directory.CreateDirectory(Program.globalState["appdir"] + "\\files\\" + Program.globalState["projectname"]);
                        File.Move(fn, s);
                    }
                }
            }
            thirdPart = thirdPart.Remove(0, 1);
            thirdPart += ")";
            // Replaces the shared builder; for table T with fields A and B the text reads "INSERT
            // INTO [T] ([A],[B]) VALUES (...)" with the SQL literals in bitmask order.
            sqlCommand = new StringBuilder(firstPart + secondPart + thirdPart);
            tmpTableSqlCommand = sqlCommand.ToString().Replace("INSERT INTO [" + currentTable.Name + "]", "INSERT INTO [tmpCopy" + currentTable.Name + "]");
        }

        /// <summary>
        /// Drops the table and its tmpCopy, logging failures instead of throwing, then removes the
        /// table from the metadata and key maps.
        /// </summary>
        private void DeleteTable(long id)
        {
            sqlCommand.Length = 0;
            sqlCommand.Append(String.Format(" DROP TABLE [{0}]", this.databaseMetaInfo[id].Name));
            try
            {
                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
            }
            catch (SqlCommandException exception)
            {
                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                    
            }

            try
            {
                sqlDatabase.ExecuteNonQuery(String.Format("DROP TABLE [tmpCopy{0}]", this.databaseMetaInfo[id].Name));
            }
            catch (Exception exception)
            {
                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                
            }

            this.databaseMetaInfo.Remove(id);
            this.primaryKeys.Remove(id);
        }
        /// <summary>
        /// Acts only on a known field id. It drops the column in the table and in tmpCopy, then
        /// removes the field from the key list, the table metadata and the name map.
        /// </summary>
        private void DeleteField(long id)
        {
            if (this.fieldTableIds.ContainsKey(id))
            {
                sqlCommand.Length = 0;
                sqlCommand.Append(String.Format(
                    "ALTER TABLE [{0}] DROP COLUMN [{1}]",
                    this.databaseMetaInfo[fieldTableIds[id]].Name,
                    fieldNames[id]));
                try
                {
                    sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                }
                catch (SqlCommandException exception)
                {
                    (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                        
                }
                try
                {
                    sqlDatabase.ExecuteNonQuery(String.Format(
                        "ALTER TABLE [tmpCopy{0}] DROP COLUMN [{1}]",
                    this.databaseMetaInfo[fieldTableIds[id]].Name,
                    fieldNames[id]));
                }
                catch (Exception e)
                {
                    GS.Logger.Add(e, MvInterface.LogLevel.Debug);
                }

                this.primaryKeys[fieldTableIds[id]].Remove(fieldNames[id]);
                this.databaseMetaInfo[fieldTableIds[id]].RemoveField(fieldNames[id]);
                this.fieldNames.Remove(id);
            }
        }

        /// <summary>
        /// A deleted SyncTables or SyncFields record first removes the table or column itself. Then
        /// the record is deleted by all its key fields, both from the table and from tmpCopy.
        /// </summary>
        private void ReceiveDelete()
        {
            if (syncTableKey > 0)
                this.DeleteTable(syncTableKey);
            if (syncFieldKey > 0)
                this.DeleteField(syncFieldKey);
            sqlCommand.Length = 0;
            sqlCommand.Append(String.Format("DELETE FROM [{0}] WHERE ", currentTable.Name));
            string strWhere = "";
            foreach (int f in currentTable.keyFields.Keys)
                strWhere += String.Format("AND [{0}]={1}", currentTable.FieldNames[currentTable.keyFields[f]], currentTable.FieldSqlValues[currentTable.keyFields[f]]);
            strWhere = strWhere.Remove(0, 3);
            sqlCommand.Append(strWhere);
            tmpTableSqlCommand = sqlCommand.ToString().Replace("DELETE FROM [" + currentTable.Name + "]", "DELETE FROM [tmpCopy" + currentTable.Name + "]");
        }

        /// <summary>
        /// Reads one record from the stream and applies it, returning false at the End marker. The
        /// layout is a modification byte, an ignored integer, a table id that must be known, and
        /// the key string. Then the handler for the modification type runs, and any SQL it leaves
        /// is executed on the table and then on tmpCopy, with SQL errors logged only.
        /// </summary>
        private bool ReceiveRecord()
        {
            try
            {
                modType = (ModificationType)RawByte.StaticDeSerializer(loggedStream);
                if (modType == ModificationType.End)
                    return false;
                RawInteger.StaticDeSerializer(loggedStream);
                tableId = RawInteger.StaticDeSerializer(loggedStream);
                if (!databaseMetaInfo.ContainsKey(tableId))
                    throw new ProtocolException("Invalid table id:" + tableId);
                currentTable = databaseMetaInfo[tableId];
                string recordKeyData = Types.String.StaticDeSerializer(loggedStream);
                // The key is quoted with single quotes doubled, then the outer quotes are removed,
                // so "O'Brien" becomes "O''Brien" before DeSerializeKey.
                recordKeyStr = recordKeyData == null ? "NULL" : "'" + recordKeyData.Replace("'", "''") + "'";
				recordKeyStr = recordKeyStr.Remove(0, 1);
				recordKeyStr = recordKeyStr.Remove(recordKeyStr.Length - 1, 1);
                currentTable.DeSerializeKey(recordKeyStr);

                // Keys of SyncFields and SyncTables records are field and table ids, for example
                // "42" becomes 42. Every other table sets both fields to 0.
                syncFieldKey = currentTable.Name.ToLower() == "syncfields" ? Convert.ToInt32(recordKeyStr) : 0;
                syncTableKey = currentTable.Name.ToLower() == "synctables" ? Convert.ToInt32(recordKeyStr) : 0;
                sqlCommand.Length = 0;
                switch (modType)
                {
                    case ModificationType.Update:
                        this.ReceiveUpdate();
                        break;

                    case ModificationType.Insert:
                        this.ReceiveInsert();
                        break;

                    case ModificationType.Delete:
                        this.ReceiveDelete();
                        break;
                }
                if (sqlCommand.Length > 0)
                {
                    try
                    {
                        sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());                      
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                                            
                    }
                    try
                    {
                        sqlDatabase.ExecuteNonQuery(tmpTableSqlCommand.ToString());
                    }
                    catch (SqlCommandException exception)
                    {
                        (Program.globalState.Logger as Core.Config.Logger).AddException(exception);
                    }
                }
                return true;
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Clears the per-download static state, sends 4 and expects 4, then applies records until
        /// ReceiveRecord returns false. For sync type 51 it afterwards removes every column whose
        /// bitmask power no SyncFields insert listed and every table that got no SyncFields insert,
        /// together with their SyncFields and SyncTables rows.
        /// </summary>
        private void GetServerData(IConnection sqlDatabase)
        {
            newTableNames = new Dictionary<long, string>();
            sqlCommand = new StringBuilder();
            validFieldBitmasks = new Dictionary<long, List<byte>>();
            int count = 0;
            RawByte.Serialize(loggedStream, 4);
            try
            {
                if (RawByte.StaticDeSerializer(loggedStream) != 4)
                {
                    throw new SyncException(loggedStream);
                }
                File.Delete(errorFile);
                status.NextStep = "Receive records";
                do
                {
                    // The counter goes up before each call, including the final call that reads
                    // End, so it ends one too high; with 25 records there are 26 calls and the
                    // count is decreased to 25.
                    count++;
                    if (count % 10 == 0)
                        status.Step = String.Format("Received {0} records", count);
                } while (ReceiveRecord());
                count--;
                status.Step = String.Format("Received {0} records", count);
                // The FieldNames keys are bitmask powers, so any power missing from
                // validFieldBitmasks for a table is a column that the structure update no longer
                // contains.
                if (status.syncType == 51)
                {//structureupdate
                    List<String> deleteFields;
                    foreach (long key in validFieldBitmasks.Keys)
                    {
                        deleteFields = new List<string>();
                        foreach (byte n in databaseMetaInfo[key].FieldNames.Keys)
                        {
                            if (!validFieldBitmasks[key].Contains(n))
                                deleteFields.Add(databaseMetaInfo[key].FieldNames[n]);
                        }
                        foreach (string n in deleteFields)
                        {
                            sqlCommand.Length = 0;
                            sqlCommand.Append(String.Format(
                            "ALTER TABLE [{0}] DROP COLUMN [{1}]",
                            this.databaseMetaInfo[key].Name,
                            n));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                                                   
                            }
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(String.Format(
                                    "ALTER TABLE [tmpCopy{0}] DROP COLUMN [{1}]",
                                    this.databaseMetaInfo[key].Name,
                                    n));
                            }
                            catch (Exception exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                
                            }

                            this.primaryKeys[key].Remove(n);
                            this.fieldNames.Remove(key);
                            sqlCommand.Length = 0;
                            sqlCommand.Append(
                            String.Format(@"DELETE FROM SyncFields WHERE tableID={0} AND name='{1}'", key, n));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                                                   
                            }
                            this.databaseMetaInfo[key].RemoveField(n);
                        }
                    }
                    // Only tables that got at least one SyncFields insert appear in
                    // validFieldBitmasks, so every other table is dropped with its metadata rows.
                    List<long> deleteTables = new List<long>();
                    foreach (long key in databaseMetaInfo.Keys)
                        if (!validFieldBitmasks.ContainsKey(key))
                        {
                            sqlCommand.Length = 0;
                            sqlCommand.Append(String.Format(
                                " DROP TABLE [{0}]", this.databaseMetaInfo[key].Name));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                
                            }
                            sqlCommand.Length = 0;
                            sqlCommand.Append(String.Format(" DROP TABLE [tmpCopy{0}]", this.databaseMetaInfo[key].Name));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                
                            }
                            sqlCommand.Length = 0;
                            sqlCommand.Append(String.Format(@"DELETE FROM SyncTables WHERE id={0}", key));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);                                
                            }
                            sqlCommand.Length = 0;
                            sqlCommand.Append(String.Format("DELETE FROM SyncFields WHERE tableID={0}", key));
                            try
                            {
                                sqlDatabase.ExecuteNonQuery(sqlCommand.ToString());
                            }
                            catch (SqlCommandException exception)
                            {
                                (Program.globalState.Logger as Core.Config.Logger).AddException(exception);
                            }

                            deleteTables.Add(key);
                            this.primaryKeys.Remove(key);
                        }
                    // Entries are removed after the loop because removing them from
                    // databaseMetaInfo while enumerating its keys would throw.
                    foreach(long k in deleteTables)
                        this.databaseMetaInfo.Remove(k);
                }
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
        }
        #endregion
    }
}
