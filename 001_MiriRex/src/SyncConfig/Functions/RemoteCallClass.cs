/*
 * Runs one remote call on the sync server over a binary stream protocol. ReadParameters fills
 * Parameters from the SyncRemoteCallParameters table merged with the caller's values, so it must
 * run before ExecuteRemoteCall. ExecuteRemoteCall shows a progress form, logs in, and sends the
 * request. In synchronous mode it then polls on the UI thread and downloads the result through a
 * SyncClient. In asynchronous mode it records the call in TMP_SYSTEM_REMOTECALLS and polls on a
 * new thread, which finally offers to run sync.remote_call_get_result. The static server, port,
 * user name and password are shared by all instances and must be set before Login runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.Types;
using System.Threading;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// ParameterType must be an IType with a public parameterless constructor. Otherwise the
	/// constructor lookup in SendRequest returns null and the call fails.
	/// </summary>
	public class RemoteCallParameter
	{
		public string Name;
		public Type ParameterType;
		public object value;
	}
	public class RemoteCallClass
	{
		#region Properties
		public string Name;
		public string Comment;
		/// <summary>
		/// Sent to the server as a Long in SendRequest.
		/// </summary>
		public int Timeout;
		public int Id;
		public List<RemoteCallParameter> Parameters = new List<RemoteCallParameter>();
		public ExecutionMode ExecutionMode;
		/// <summary>
		/// Set when the object is created. It is used by ToString and by the prompt that says a
		/// result is ready.
		/// </summary>
		public DateTime executionTime = DateTime.Now;
		/// <summary>
		/// Assigned from the server's reply to SendRequest, then sent with every poll and passed on
		/// to the result download.
		/// </summary>
		public int remoteCallResult;
		#endregion

		#region Class variables
		private TcpClient client;
		/// <summary>
		/// Opened by Login. Every later request and reply is written to and read from it strictly
		/// in order.
		/// </summary>
		private Stream loggedStream;
		public static string userName;
		public static string passWord;
		public static string server;
		public static ushort port;

		/// <summary>
		/// Seconds to wait between polls; it is multiplied by 1000 for Thread.Sleep.
		/// </summary>
		private static int PollInterval = 5;
		#endregion

		public override string ToString()
		{
			return Name + ";" + executionTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public void ExecuteRemoteCall()
		{
			RemoteCallSyncForm form = new RemoteCallSyncForm();
			form.Show();

			CreateConnection();
			form.loginLabel.Text = string.Format("Log in to {0}:{1}.", server, port);
			form.loginLabel.Visible = true;

			// The whole exchange runs on the UI thread, so DoEvents is what lets the form repaint
			// each label change.
			Application.DoEvents();

			try
			{
				Login();
				form.loginLabel.Text = "Logged in.";
			}
			catch (Exception)
			{
				// On a failed login the form stays open with the close item enabled, and a stream
				// opened before the failure is closed.
				form.loginLabel.Text = string.Format("Unable to connect to {0}:{1}.", server, port);

				form.closeMenuItem.Enabled = true;
				Application.DoEvents();
				if (loggedStream != null)
					loggedStream.Close();
				return;
			}
			Application.DoEvents();
			form.sendRequestLabel.Text = string.Format("Send remote call request ({0}).", Name);
			form.sendRequestLabel.Visible = true;
			Application.DoEvents();
			SendRequest();
			form.sendRequestLabel.Text = "Request sent.";
			Application.DoEvents();

			if (ExecutionMode == ExecutionMode.Asynchronous)
			{
				// From here on, the background thread is the only user of loggedStream.
				form.Close();
				form.Dispose();
				Thread pollThread = new Thread(new ThreadStart(AsyncPoll));
				pollThread.Start();
			}
			else
			{
				form.waitLabel.Visible = true;
				Application.DoEvents();
				try
				{
					// Blocks the UI thread, sleeping 5 s between polls until SyncPoll returns
					// true. A thrown error is shown in a message box, the close item is enabled
					// and the stream is closed.
					while (!SyncPoll())
						System.Threading.Thread.Sleep(PollInterval * 1000);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					form.closeMenuItem.Enabled = true;
					Application.DoEvents();
					loggedStream.Close();
					return;
				}
				form.answerLabel.Visible = true;
				form.answerLabel.Text = "Download server data";
				Application.DoEvents();


				// The polling connection is closed before a separate SyncClient, set to the
				// RemoteCallGetResult checkpoint and given this call, downloads the result.
				Logout();
				loggedStream.Close();

				Library.Status.CheckPoint = CheckPoints.RemoteCallGetResult;
				SyncClient client = new SyncClient(Library.Status, Library.Status.password, "");
				client.SetRemoteCall(this);
				client.Run();

				form.logoutLabel.Text = "Synchron finished. Logged out.";
				form.logoutLabel.Visible = true;

				form.closeMenuItem.Enabled = true;
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Runs on the background thread. Once polling ends, it asks the user whether to download
		/// now. On yes it runs sync.remote_call_get_result with the name, comment, call id and
		/// result id, the two ids passed as strings.
		/// </summary>
		private void AsyncPoll()
		{
			try
			{
				while (!SyncPoll())
					System.Threading.Thread.Sleep(PollInterval * 1000);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				loggedStream.Close();
				return;
			}

			if (DialogResult.Yes == MessageBox.Show(GS.Translator.Translate("Core.RemoteCalls.ResultIsReady", "The remote call named {0} result ({1}, {2}) is available. Would you like to download it now?",
				this.Name, this.Comment, this.executionTime.ToString("yyyy-MM-dd HH:mm:ss")).ToString(),
				"Result", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("name", this.Name);
				parameters.Add("comment", this.Comment);
				parameters.Add("remotecall_id", this.Id.ToString());
				parameters.Add("remotecall_result", this.remoteCallResult.ToString());

				GS.Executor.RunAction("sync.remote_call_get_result", parameters);
			}
		}

		private void Logout()
		{
			// Sends command byte 128 and reads a single reply byte, which is not checked.
			new RawByte((byte)128).Serialize(loggedStream);
			try
			{
				RawByte rawByte = new RawByte(loggedStream);
			}
			catch (OutOfMemoryException oomex)
			{
				throw oomex;
			}
		}

		private void CreateConnection()
		{
			SyncClient.WebRequest();
		}

		/// <summary>
		/// Opens an SSL stream or a plain TCP connection according to Library.Status.ssl. A
		/// SocketException becomes a generic exception, which ExecuteRemoteCall catches. It then
		/// writes a fixed 8-byte header, command byte 97, "clientId;userName", the password, an
		/// integer setting, the lowercased local code, an empty string, the number 1, the client
		/// name and a version string.
		/// </summary>
		private void Login()
		{
			Stream stream = null;
			try
			{
				if (Library.Status.ssl)
	                stream = new SSLStream(server, port);
				else
				{
					client = new System.Net.Sockets.TcpClient();
					client.Connect(server, port);
					stream = client.GetStream();
				}
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception("Failed to connect to server.");
			}
			loggedStream = stream;

			loggedStream.Write(new byte[] { 77, 78, 71, 0, 1, 1, 0xff, 0xff }, 0, 8);
			new RawByte((byte)97).Serialize(loggedStream);
			new LorleRen.MiriRex.Sync.Types.String(Library.Status.clientId + ";" + userName).Serialize(loggedStream);
			new LorleRen.MiriRex.Sync.Types.String(passWord).Serialize(loggedStream);
			new LorleRen.MiriRex.Sync.Types.Integer(15728640).Serialize(loggedStream);
			new LorleRen.MiriRex.Sync.Types.String(Program.globalState["localcode"].ToString().ToLower()).Serialize(loggedStream);
			new LorleRen.MiriRex.Sync.Types.String("").Serialize(loggedStream);
			RawInteger.Serialize(loggedStream, 1);
			Sync.Types.String.Serialize(loggedStream, "MIRIREX_CLIENT");
			Sync.Types.String.Serialize(loggedStream, "3.1.0");
			byte answerCmd = new RawByte(loggedStream).AsByte;

			// Reply 97 carries a count of entries: each is an integer, a string, a boolean, two
			// strings and a date. A final string follows. These are read only to consume the reply
			// and are discarded. Reply 255 becomes a SyncException read from the stream. Any other
			// reply returns without error.
			if (answerCmd == 97)
			{
				int count = 0;

				count = new RawInteger(loggedStream).ToInt;
				int tempId = 0; string tempName = ""; bool tempBool = false; string tempString = ""; DateTime tempDateTime;
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						tempId = new RawInteger(loggedStream).ToInt; tempName = new LorleRen.MiriRex.Sync.Types.String(loggedStream).AsString;
						Sync.Types.Boolean tempB = new Sync.Types.Boolean();
						tempB.DeSerialize(loggedStream);
						tempBool = tempB.AsBool;
						tempString = new LorleRen.MiriRex.Sync.Types.String(loggedStream).AsString;
						tempDateTime = new Sync.Types.Date(loggedStream).AsDateTime; tempString = new LorleRen.MiriRex.Sync.Types.String(loggedStream).AsString;
					}
				}
				tempString = new LorleRen.MiriRex.Sync.Types.String(loggedStream).AsString;
			}
			else if (answerCmd == 255)
			{
				throw new Sync.SyncException(loggedStream);
			}
		}


		/// <summary>
		/// Sends command byte 146 with the call id and result id. Reply 255 throws a SyncException.
		/// Any other reply is followed by a boolean, and the callers keep polling until this method
		/// returns true.
		/// </summary>
		private bool SyncPoll()
		{
			
			new RawByte((byte)146).Serialize(loggedStream);
			RawInteger.Serialize(loggedStream, this.Id);
			RawInteger.Serialize(loggedStream, this.remoteCallResult);
			byte answerCmd = new RawByte(loggedStream).AsByte;
			if (answerCmd != 255)
			{
				bool pollAnswer;
				return Sync.Types.Boolean.DeSerialize(loggedStream, out pollAnswer);
			}
			else if (answerCmd == 255)
			{
				throw new Sync.SyncException(loggedStream);
			}
			return false;
		}
		/// <summary>
		/// Sends command byte 145, the call id and the parameter count, then each parameter's name
		/// and typed value. After that it sends a 0, the timeout and the mode as a byte. Reply 145
		/// carries the result id; any other reply is read as a SyncException.
		/// </summary>
		private void SendRequest()
		{
			new RawByte((byte)145).Serialize(loggedStream);
			RawInteger.Serialize(loggedStream, Id);
			RawInteger.Serialize(loggedStream, this.Parameters.Count);
			foreach (RemoteCallParameter parameter in this.Parameters)
			{
				LorleRen.MiriRex.Sync.Types.String.Serialize(loggedStream, parameter.Name);
				// The value's wire form comes from a fresh instance of ParameterType, which holds
				// the stored value.
				IType paramVal = parameter.ParameterType.GetConstructor(new Type[] { }).Invoke(new object[] { }) as IType;
				paramVal.SetValue(parameter.value);
				paramVal.Serialize(loggedStream);
			}
			RawInteger.Serialize(loggedStream, 0);
			Sync.Types.Long.Serialize(loggedStream, this.Timeout);
			RawByte.Serialize(loggedStream, (int)this.ExecutionMode);

			byte answerCmd = new RawByte(loggedStream).AsByte;
			if (answerCmd == 145)
			{
				this.remoteCallResult = new RawInteger(loggedStream).ToInt;
				if (this.ExecutionMode == ExecutionMode.Asynchronous)
				{
					// Single quotes in the comment are doubled so the SQL literal stays intact. A
					// null comment is written as an empty string.
					string comment = this.Comment == null ? null : this.Comment.Replace("'", "''");
					GS.DatabaseConnection.ExecuteNonQuery(string.Format("INSERT INTO TMP_SYSTEM_REMOTECALLS(id, result, comment, [timestamp]) VALUES ({0}, {1}, '{2}', '{3}')", this.Id, this.remoteCallResult, comment, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
				}
			}
			else
			{
				throw new Sync.SyncException(loggedStream);
			}
		}

		/// <summary>
		/// Rebuilds Parameters from the table rows for Id. A caller value with the row's name wins.
		/// Otherwise a non-null default is used, and an optional parameter without a default is
		/// left out. A required parameter with neither is caught here as an error: it is logged and
		/// the method returns false. The reader is always closed.
		/// </summary>
		public bool ReadParameters(Dictionary<string, string> parameters)
		{
			this.Parameters.Clear();
			IDataReader dataReader = null;
			try
			{
				dataReader = GS.DatabaseConnection.ExecuteReader("select id, [name], [call], [defaultValue], [sqlType], [required] from SyncRemoteCallParameters WHERE [call] = " + Id);
				while (dataReader.Read())
				{
					string parameterName = dataReader["name"].ToString();
					object parameterDefaultValue = dataReader["defaultValue"];
					int parameterSqlType = Convert.ToInt32(dataReader["sqlType"]);
					// Only text equal to "true", ignoring case, counts as required. A stored
					// boolean true becomes "True" and qualifies, while a value such as 1 does not.
					bool parameterRequired = Convert.ToString(dataReader["required"]).ToLower() == "true";
					RemoteCallParameter rcp = new RemoteCallParameter();
					rcp.Name = parameterName;
					rcp.value = parameterDefaultValue;
					// The sqlType column holds a JDBC type code, which is mapped to the IType used
					// when the value is serialized.
					rcp.ParameterType = DataTable.GetTypeFromCode((Sync.Types.JDBC_Types)parameterSqlType);
					if (parameters != null && parameters.ContainsKey(parameterName))
					{
						rcp.value = parameters[parameterName];
						Parameters.Add(rcp);
					}
					else if (parameterDefaultValue == null || parameterDefaultValue == DBNull.Value)
					{
						if (parameterRequired)
							throw new Exception("Required parameter (" + parameterName + ") can't be null in remote call " + this.Name);
					}
					else
						Parameters.Add(rcp);
				}
			}
			catch (Exception ex)
			{
				(GS.Logger as Logger).AddException(ex);
				return false;
			}
			finally
			{
				if (dataReader != null) dataReader.Close();
			}
			return true;
		}
	}
}
