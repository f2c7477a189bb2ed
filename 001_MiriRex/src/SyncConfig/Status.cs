/*
 * Keeps the state of a sync run in an XML status file, so a later run can pick up at the saved
 * checkpoint. The constructor recovers from an unfinished save, reads the file, and sets the
 * checkpoint and sync type according to whether the database directory and file exist. Setting
 * CheckPoint or Error writes the file at once through Save, which writes a .new file and renames
 * it while keeping the previous file as .old. Step and NextStep record progress messages for each
 * checkpoint and raise StatusChanged, while Error raises ErrorOccured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.Sync;
using System.Runtime.CompilerServices;


namespace LorleRen.MiriRex.SyncConfig
{
    public class Status
    {
        private static string dbFileExt = "sdf";

        /// <summary>
        /// This dictionary contains check point names, and other details
        /// in the sync process.
        /// Add anything you see as relevant, and insert a reference to the name when saving the
        /// status.
        /// </summary>
        public static Dictionary<CheckPoints, string> CheckPointNames;
        public Functions.ExecutionMode executionMode;

        public string statusDir;
        public string statusFileName;		// Full path'ed filename
        public string sessionId;			// sessionid of transmission, provided by server,
        // used to determine whether we're in the middle of a session
        public string server_address;
        /// <summary>
        /// Defaults to 1331 in the constructor until a server element in the status file supplies
        /// another port.
        /// </summary>
        public UInt16 server_port;
        public bool ssl;
        public string userName;
        public string password;
        public int syncType;
        public string syncTypeCaption;
        public int scenario;
        public string scenarioCaption;
        public int startSync;
        public string clientId;
        public string newPassword;
        public string databaseDir;


        /// <summary>
        /// This event will be fired when a step of the current check point changes
        /// </summary>
        public event StatusChangeEventHandler StatusChanged;
        public event StatusChangeEventHandler ErrorOccured;

        public string DatabaseName
        {
            get
            {
                return databaseName;
            }
        }
        private string databaseName;
        // timestamp contains creation time of this dataset - file times may be too volatile to use
        public long timeStamp;
        // lastSyncTimeStap contains highest time stamp on the stuff we've got.
        // So if we take the lastSyncTimeStamp and get it in next time,
        // we may get it again, so.
        public long lastSyncTimeStamp;

        public int lastSuccessfulStep; /* Using the checkpoint reports we can see in which step the sync was terminated, but we got to know if the 
										* db is reusable. Even if db isn't reusable, it's interesting to know whether data was sent or not. */

        public CheckPoints CheckPoint
        {
            get
            {
                return checkPoint;
            }
            set
            {
                // Changing the checkpoint clears any recorded error and message, so an error must
                // be set again after the move. Save runs at the end of every assignment, including
                // the ones made from the constructor.
                this.checkPoint = value;
                this.errorMessage = null;
                this.errorDetails = null;
                this.error = null;


                /* If we are starting from zero point, we treat the sync as a new one */
                if ( value == CheckPoints.None || value == CheckPoints.Start )
                {
                    // Returning to None or Start drops the session id and empties every
                    // checkpoint's message list, so nothing from the old run is saved.
                    sessionId = null;
                    foreach ( CheckPoints checkPoint in this.checkPointReports.Keys )
                    {
                        checkPointReports[ checkPoint ].Clear();
                    }
                }

                Save();
            }
        }

        /// <summary>
        /// Replaces the text of the latest step of the current check point.
        /// </summary>
        public string Step
        {
            set {
                // Needs at least one step added by NextStep at the current checkpoint; with an
                // empty list the index is -1 and the List indexer throws. The event reports step +
                // 1, the same 1-based number NextStep gave that step.
                int step = checkPointReports[ CheckPoint ].Count - 1;
                this.checkPointReports[ CheckPoint ][ step ] = value;
                if (StatusChanged != null)
                    StatusChanged( CheckPoint, step + 1, value );
            }
        }

        /// <summary>
        /// adds a new step to the report.
        /// </summary>
        public string NextStep
        {
            set
            {
                checkPointReports[ CheckPoint ].Add( value );
                // Step numbers are 1-based: after two messages, adding a third reports step 3.
                int step = checkPointReports[ CheckPoint ].Count;
                if (StatusChanged != null)
                    StatusChanged( CheckPoint, step, value );
            }
        }

        private Dictionary<CheckPoints, List<string>> checkPointReports;

        private Exception error;

        public Exception Error
        {
            get { return error; }
            set
            {
                // Each assignment overwrites error.file in the status directory with the message
                // and stack trace, so the value must not be null.
                StreamWriter writer = new StreamWriter(statusDir + "\\error.file");
                writer.Write(value.Message);
                writer.Write(writer.NewLine);
                writer.Write("Stack trace: ");
                writer.Write(writer.NewLine);
                writer.Write(value.StackTrace);
                writer.Close();
                error = value;
                errorMessage = value.Message;
                errorDetails = value.ToString();
                // The error is tied to the current count of steps, which is the number of the
                // latest step, before the status is saved.
                int step = this.checkPointReports[ CheckPoint ].Count;
                if (ErrorOccured != null)
                    ErrorOccured( CheckPoint, step, errorDetails );
                Save();
            }
        }
        public string errorMessage;
        public string errorDetails;

        private CheckPoints checkPoint;

        public Status(string dirName)
        {
            userName = LoginSettings.UserName;
            password = LoginSettings.Password;
            databaseName = Program.globalState.dbName;
            databaseDir = dirName + "\\" + LoginSettings.ConfigName + "\\Database";
            this.server_port = 1331;
            this.errorMessage = null;
            errorDetails = null;
            statusDir = dirName + "\\Sync";
            if (!Directory.Exists(statusDir))
            {
                Directory.CreateDirectory(statusDir);
            }
            statusFileName = statusDir + "\\" + LoginSettings.ConfigName + "_" + userName +
                "_status.xml";

            /* Prepare the checkpoint status */
            if ( CheckPointNames == null )
            {
                // The first Status created fills these names once per process. Their keys also
                // decide which checkpoints Save writes reports for.
                CheckPointNames = new Dictionary<CheckPoints, string>();
                CheckPointNames.Add( CheckPoints.None, "No sync in progress" );
                CheckPointNames.Add( CheckPoints.Start, "Start sync" );
                CheckPointNames.Add( CheckPoints.ReadyToSend, "Upload client data" );
                CheckPointNames.Add( CheckPoints.DataSent, "Client data sent" );
                CheckPointNames.Add( CheckPoints.PrepareNewDb, "Download server data" );
                CheckPointNames.Add( CheckPoints.NewDbReady, "Server data received" );
                CheckPointNames.Add( CheckPoints.RemoteCall, "Remote call" );
                CheckPointNames.Add( CheckPoints.RemoteCallGetResult, "Remote call get result" );
            }
            checkPointReports = new Dictionary<CheckPoints, List<string>>();
            // One message list is created for each integer from 0 through ApplyChangesInMaster,
            // cast to a checkpoint.
            for ( int i = 0; i <= (int)CheckPoints.ApplyChangesInMaster; ++i )
                checkPointReports.Add( (CheckPoints)i, new List<string>() );

            int reportCheckPoint = 0;
            // A leftover .new is always discarded; File.Delete does nothing when the file is
            // absent.
            File.Delete(statusFileName + ".new");
            // A leftover .old means a Save did not reach its final cleanup, so that copy replaces
            // the main file before reading.
            if (File.Exists(statusFileName + ".old"))
            {
                File.Delete(statusFileName);
                File.Move(statusFileName + ".old", statusFileName);
            }

            if (!File.Exists(statusFileName)) {
                // With no status file, the run starts at None, which also writes a fresh file;
                // syncType and startSync then keep their default of 0.
                CheckPoint = CheckPoints.None; return;
            }

            int statusFileCP = 0;
            string errorMessage = null;
            XmlTextReader reader = new XmlTextReader(statusFileName);
            reader.XmlResolver = null;
            // Nodes are dispatched by name, and the IsStartElement checks skip end tags so each
            // element is handled once.
            while (reader.Read())
            {
                switch (reader.Name)
                {
                    default:
                        break;
                    case "sync":
                        if (!reader.IsStartElement())
                            break;
                        {
                            int cp = 0;
                            string s = reader.GetAttribute("checkpoint");
                            if (s != null)
                                cp = Convert.ToInt16(s);
                            // The checkpoint number is kept aside and applied only after the
                            // database directory check below.
                            statusFileCP = cp;
                            // A session id is restored only for checkpoints past RemoteCall; for
                            // earlier ones it stays null.
                            if (cp > (int) CheckPoints.RemoteCall )
                                sessionId = reader.GetAttribute("session_id");
                            s = reader.GetAttribute("timestamp");
                            timeStamp = s == null ? 0 : Convert.ToInt64(s);
                            s = reader.GetAttribute("lastsync-timestamp");
                            lastSyncTimeStamp = s == null ? 0 : Convert.ToInt64(s);
                            s = reader.GetAttribute("lastsuccessfulstep");
                            lastSuccessfulStep = s == null ? 0 : Convert.ToInt32( s );
                        }
                        break;
                    case "database":
                        if (!reader.IsStartElement())
                            break;
                        databaseDir = reader.GetAttribute("directory");
                        // The name attribute written by Save is not read back; the name always
                        // comes from the global state.
                        databaseName = Program.globalState.dbName;
                        break;
                    case "server":
                        if (!reader.IsStartElement())
                            break;
                        server_address = reader.GetAttribute("address");
                        // The port attribute is required here, because a missing one makes
                        // UInt16.Parse throw. A missing or empty ssl attribute means false.
                        server_port = UInt16.Parse(reader.GetAttribute("port"));
                        if (string.IsNullOrEmpty(reader.GetAttribute("ssl")))
                            ssl = false;
                        else
                            ssl = bool.Parse(reader.GetAttribute("ssl"));
                        break;
                    case "username":
                        if (!reader.IsStartElement())
                            break;
                        clientId = reader.GetAttribute("client_id");
                        break;
                    case "sync_type":
                        if (!reader.IsStartElement())
                            break;
                        syncType = int.Parse(reader.GetAttribute("value"));
                        syncTypeCaption = reader.GetAttribute("caption");
                        break;
                    case "scenario":
                        if (!reader.IsStartElement())
                            break;
                        scenario = int.Parse(reader.GetAttribute("value"));
                        scenarioCaption = reader.GetAttribute("caption");
                        break;
                    case "report":
                        if ( !reader.IsStartElement() )
                            break;
                        // A report element sets the checkpoint that the following message elements
                        // are added to, matching the nesting that Save writes.
                        reportCheckPoint = int.Parse( reader.GetAttribute( "checkpoint" ) );
                        break;
                    case "error":
                        if ( !reader.IsStartElement() )
                            break;
                        // Only the message attribute is read back; the details text inside the
                        // error element is not.
                        errorMessage = reader.GetAttribute( "message" );
                        break;
                    case "message":
                        if ( reader.IsStartElement() )
                            checkPointReports[ (CheckPoints) reportCheckPoint ].Add( reader.GetAttribute( "brief" ) );
                        break;
                }
            }
            reader.Close();

            // A missing database directory is created, and a full download is started from Start,
            // which also clears the restored reports and session id.
            if (!Directory.Exists(databaseDir))
            {
                Directory.CreateDirectory( databaseDir );
                /* If the database and the sync status don't match, start full sync again */
                CheckPoint = CheckPoints.Start;
                this.syncType = (int) SyncTypeCode.SyncDownAll;
                this.syncTypeCaption = "New database";
            }
            else
            {
                // The error message is restored after the checkpoint because the CheckPoint setter
                // clears it. The setter's Save has already run without it.
                CheckPoint = (CheckPoints) statusFileCP;
                this.errorMessage = errorMessage;
            }

            // This overrides any sync_type read from the file. An existing databaseDir\main.sdf
            // for a database named main selects SyncUpDown, and its absence selects SyncDownAll.
            // The caption is left as it was.
            if (File.Exists(databaseDir + "\\" + databaseName + "." + dbFileExt))
                syncType = ((int) SyncTypeCode.SyncUpDown);
            else
                syncType = (int) SyncTypeCode.SyncDownAll;
            this.startSync = syncType;

        }

        /// <summary>
        /// Saves the status file.
        /// </summary>
        public void Save()
        {
            // The previous status is moved to .old before writing, so the final rename of .new
            // finds no file in its way.
            if (File.Exists(statusFileName + ".old"))
                File.Delete(statusFileName + ".old");
            if (File.Exists(statusFileName))
                File.Move(statusFileName, statusFileName + ".old");

            StreamWriter writer = File.CreateText(statusFileName + ".new");
            try
            {
                // Attributes whose value is 0 or null are omitted; on reading, a missing attribute
                // becomes 0 or null again.
                writer.Write("<sync", checkPoint);
                if (checkPoint != 0)
                    writer.Write(" checkpoint='{0}'", (int)checkPoint);
                if (sessionId != null)
  					writer.Write(" session_id='{0}'", System.Security.SecurityElement.Escape(sessionId));
                if (timeStamp != 0)
                    writer.Write(" timestamp='{0}'", timeStamp);
                if (lastSyncTimeStamp != 0)
                    writer.Write(" lastsync-timestamp='{0}'", lastSyncTimeStamp);
                if ( lastSuccessfulStep != 0 )
                    writer.Write(" lastsuccessfulstep='{0}'", lastSuccessfulStep);
                writer.Write(">", checkPoint);
                // Values are escaped with SecurityElement.Escape so quotes, ampersands and angle
                // brackets in them do not break the markup.
                writer.Write("<database directory='{0}' name='{1}'/>", System.Security.SecurityElement.Escape(databaseDir), System.Security.SecurityElement.Escape(databaseName));

                if (this.errorMessage != null)
                {
                    writer.Write("<error message=\"{0}\">", System.Security.SecurityElement.Escape(errorMessage));
                    if (errorDetails != null)
                        writer.Write(System.Security.SecurityElement.Escape(this.errorDetails));
                    writer.Write("</error>");
                }

                writer.Write("<config>");
                writer.Write(String.Format("<server address='{0}' port='{1}' ssl='{2}'/>", 
                    System.Security.SecurityElement.Escape(server_address), server_port, ssl));
                writer.Write(String.Format("<username client_id='{0}'/>", 
                    System.Security.SecurityElement.Escape(this.clientId)));
                writer.Write(String.Format("<sync_type value='{0}' caption='{1}'/>",
                    syncType, System.Security.SecurityElement.Escape(syncTypeCaption)));
                if (scenario != 0)
                    writer.Write(String.Format("<scenario value='{0}' caption='{1}'/>",
                        scenario, System.Security.SecurityElement.Escape(scenarioCaption)));
                writer.Write( "</config>" );

                // Reports are written only for checkpoints that have a name; the lists of other
                // checkpoints are not saved.
                foreach ( CheckPoints point in CheckPointNames.Keys )
                {
                    writer.Write( String.Format( "<report checkpoint='{0}'>", (int) point ) );
                    foreach ( string brief in checkPointReports[ point ] )
                    {
                        writer.Write( String.Format( "<message brief='{0}'/>", System.Security.SecurityElement.Escape( brief ) ) );
                    }
                    writer.Write( "</report>" );
                }
                writer.Write( "</sync>" );
            }
            catch (Exception e)
            {
                ((Logger)Program.globalState.Logger).AddException( e );
                // On a write failure the error is logged and the method returns, leaving the main
                // file renamed to .old; the next Status construction restores that copy.
                return;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
            // The new file takes the main name only after it has been fully written and closed.
            File.Move(statusFileName + ".new", statusFileName);
            try
            {
                // A failure to remove the backup is only logged.
                if (File.Exists(statusFileName + ".old"))
                    File.Delete(statusFileName + ".old");
            }
            catch (Exception e)
            {
                ((Logger)Program.globalState.Logger).AddException( e );
            }
        }
    }
}
