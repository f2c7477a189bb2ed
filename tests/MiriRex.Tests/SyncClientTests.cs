/*
 * Runs the sync jobs end to end against a separate server process that listens on loopback with
 * one plain and one TLS port, filled from the sync table scripts and sample data. Each test gets a
 * fresh server, an emptied Sync folder and a backup of the client database, which Dispose puts
 * back after killing the server. Sync writes address, port, TLS flag and client id into the shared
 * Status before running SyncClient. Client and Server each read a single value from their side, so
 * the tests can compare rows on both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.UI;
using LorleRen.MiriRex.SyncConfig;
using LorleRen.MiriRex.SyncConfig.Functions;
using Xunit;

namespace MiriRex.Tests
{
	/// <summary>
	/// The sync jobs through SyncClient, on the sample configuration loaded by Program, against the sync server
	/// stand-in started on free loopback ports (plain and TLS) with its sample data.
	/// </summary>
	[Collection("Program")]
	public class SyncClientTests : IDisposable
	{
		private readonly string coreDir;
		/// <summary>
		/// A unique folder per test instance under the temp directory holds the server's database
		/// file and is deleted in Dispose.
		/// </summary>
		private readonly string serverDir = Path.Combine(Path.GetTempPath(), "mirirex-syncserver-" + Guid.NewGuid().ToString("N"));
		private readonly Process server;
		/// <summary>
		/// Both ports start at 0 and are set from the server's output; the constructor waits until
		/// both are non-zero.
		/// </summary>
		private readonly int port, tlsPort;

		/// <summary>
		/// The program's state is set once a process (Sample.Start). Each test starts with no sync status and a
		/// new server, and leaves the sample's database as it was.
		/// </summary>
		public SyncClientTests()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			Sample.Start();
			coreDir = LoginSettings.CoreDir;
			// Copy keeps files already present; the loop then deletes every file in Sync except
			// the .sql scripts, which removes files such as error.file left by an earlier test
			// before StatusLoad reads the status.
			Copy(Path.Combine(bin, "Sync"), Path.Combine(coreDir, "Sync"));
			foreach (string file in Directory.GetFiles(Path.Combine(coreDir, "Sync"), "*.*"))
				if (!file.EndsWith(".sql"))
					File.Delete(file);
			Library.StatusLoad();
			// Connections are closed first so the database file can be copied; the .keep copy is
			// what Dispose restores.
			GS.DatabaseManager.DisconnectAll();
			File.Copy(DatabaseFile, DatabaseFile + ".keep", true);

			// Walks up from the output folder to the one holding the solution file, from which the
			// server project and the sync scripts are found.
			string root = bin;
			while (!File.Exists(Path.Combine(root, "Security.sln")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			string stub = Path.Combine(root, "stubs", "SyncServer");
			Directory.CreateDirectory(serverDir);
			// The server gets its executable, its database file, 0 for the plain port and --tls 0,
			// meaning it chooses the ports and prints them, then three scripts: the sync tables,
			// the data of a new database and the sample data.
			ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" 0 --tls 0 \"{2}\" \"{3}\" \"{4}\"",
				Path.Combine(stub, "bin", "Debug", "net48", "SyncServer.exe"), ServerFile,
				Path.Combine(root, "001_MiriRex", "Sync", "CreateSyncTables.sql"), Path.Combine(root, "001_MiriRex", "Sync", "FillNewDatabase.sql"), Path.Combine(stub, "sample.sql")));
			// Shell execution must be off for standard output to be redirected, which the port
			// loop below reads.
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			server = Process.Start(start);
			while (port == 0 || tlsPort == 0)
			{
				// Lines look like "listening plain:PORT" or "listening tls:PORT" and other lines
				// are skipped; if the server exits before printing both, ReadLine returns null and
				// Split throws, failing the test.
				string[] line = server.StandardOutput.ReadLine().Split(':');
				if (line[0].StartsWith("listening plain"))
					port = int.Parse(line[1]);
				else if (line[0].StartsWith("listening tls"))
					tlsPort = int.Parse(line[1]);
			}
		}

		public void Dispose()
		{
			// WaitForExit lets the process end before its folder is deleted in the last step, and
			// DisconnectAll releases the client database before the .keep copy overwrites it.
			server.Kill();
			server.WaitForExit();
			GS.DatabaseManager.DisconnectAll();
			File.Copy(DatabaseFile + ".keep", DatabaseFile, true);
			File.Delete(DatabaseFile + ".keep");
			Directory.Delete(serverDir, true);
		}

		/// <summary>
		/// The server's database file, read by Server through a SqlCeConnection.
		/// </summary>
		private string ServerFile { get { return Path.Combine(serverDir, "server.sqlite"); } }

		/// <summary>The sample's database, put back after each test for the other tests of the run.</summary>
		private string DatabaseFile { get { return Path.Combine(coreDir, "InventorIX", "Database", Program.globalState.dbName + ".sdf"); } }

		/// <summary>
		/// Recursive copy that leaves any file already at the target untouched.
		/// </summary>
		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				if (!File.Exists(Path.Combine(to, Path.GetFileName(file))))
					File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		/// <summary>A sync with the settings SetupForm saves: this machine, the stand-in's port, client 1.</summary>
		private Status Sync(bool ssl, string password, string newPassword)
		{
			// Library.Status is the shared status object, so these settings remain set for later
			// calls in the same test.
			Status status = Library.Status;
			status.server_address = "127.0.0.1";
			status.server_port = (ushort)(ssl ? tlsPort : port);
			status.ssl = ssl;
			status.clientId = "1";
			// A null password falls back to the saved one. A non-null newPassword is sent as "-p:"
			// followed by the new password, so an empty string still sends "-p:" with nothing
			// after it, while null sends no option.
			SyncClient client = new SyncClient(status, password ?? status.password, newPassword == null ? "" : "-p:" + newPassword);
			client.Run();
			return status;
		}

		private Status Sync()
		{
			Status status = Sync(false, null, null);
			// errorDetails is the assertion's message, so a failed sync shows its details.
			Assert.True(status.errorDetails == null, status.errorDetails);
			return status;
		}

		private static string Client(string sql)
		{
			// Returns the first column of the first row as text; a NULL result becomes the empty
			// string.
			return Convert.ToString(GS.DatabaseManager.Connect(Program.globalState.dbName).ExecuteScalar(sql));
		}

		private string Server(string sql)
		{
			// A new connection is opened for each query and closed afterwards, so none stays open
			// on the server's file between calls.
			SqlCeConnection connection = new SqlCeConnection("Data Source=" + ServerFile);
			connection.Open();
			string value = Convert.ToString(new SqlCeCommand(sql, connection).ExecuteScalar());
			connection.Close();
			return value;
		}

		private static string Items(Func<string, string> database)
		{
			// Lists the items ordered by id as id:name:quantity joined by commas, e.g. rows 1
			// Hammer 3 and 2 Screwdriver 5 give "1:Hammer:3,2:Screwdriver:5"; equal text from both
			// sides means the tables match.
			return database("SELECT group_concat(id || ':' || name || ':' || quantity, ',') FROM (SELECT * FROM items ORDER BY id)");
		}

		/// <summary>The sample database gone: the first sync makes it from the scripts and fills it from the server.</summary>
		private Status InitialSync()
		{
			// The database must be disconnected before it can be dropped; the sync then has to
			// create it again.
			GS.DatabaseManager.DisconnectAll();
			GS.DatabaseManager.DropDatabase(Program.globalState.dbName);
			return Sync();
		}

		[Fact]
		public void InitialSyncCreatesTheTablesOfTheServerAndFillsThem()
		{
			Status status = InitialSync();
			Assert.Contains("1:Hammer:3,2:Screwdriver:5", Items(Client));
			Assert.Equal(Items(Server), Items(Client));
			Assert.Equal(Server("SELECT Id FROM SyncTables WHERE Name = 'items'"), Client("SELECT Id FROM SyncTables WHERE Name = 'items'"));
			Assert.Equal("p", Client("SELECT login FROM SyncClients"));
			Assert.Equal(18, status.lastSuccessfulStep);
			// A Status read anew from coreDir shows what was saved: no checkpoint is left after a
			// successful first sync.
			Assert.Equal(CheckPoints.None, new Status(coreDir).CheckPoint);
		}

		/// <summary>A new database as the start makes it (Program.CreateDatabase): its first sync brings the server's rows.</summary>
		[Fact]
		public void FirstSyncOfANewSampleDatabaseTakesTheServersRows()
		{
			GS.DatabaseManager.DropDatabase(Program.globalState.dbName);
			// CreateDatabase is private and static, so it is invoked through reflection with no
			// arguments.
			typeof(Program).GetMethod("CreateDatabase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			// The server row changes only after the new client database exists, so only a sync
			// that downloads server rows can bring the 7.
			Server("UPDATE items SET quantity = 7 WHERE id = 1");
			Sync();
			Assert.Equal("7", Client("SELECT quantity FROM items WHERE id = 1"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void IncrementalSyncCarriesChangesBothWays(bool ssl)
		{
			InitialSync();
			IConnection db = GS.DatabaseManager.Connect(Program.globalState.dbName);
			// The doubled apostrophes store the name Saw 'XL', which checks that quoting survives
			// the upload.
			db.ExecuteNonQuery("INSERT INTO items (id, name, quantity) VALUES (100, 'Saw ''XL''', 1)");
			db.ExecuteNonQuery("UPDATE items SET name = 'Claw hammer', quantity = 9 WHERE id = 1");
			db.ExecuteNonQuery("DELETE FROM items WHERE id = 2");
			// A server-side insert in the same round checks the download direction.
			Server("INSERT INTO items (id, name, quantity) VALUES (7, 'Drill', 2)");

			Status status = Sync(ssl, null, null);

			Assert.Null(status.errorMessage);
			// Id 2 is gone from the server after the client's delete, and the server's own row 7
			// remains.
			Assert.Equal("1:Claw hammer:9,7:Drill:2,100:Saw 'XL':1", Server("SELECT group_concat(id || ':' || name || ':' || quantity, ',') FROM items WHERE id IN (1, 2, 7, 100)"));
			Assert.Equal(Items(Server), Items(Client));
			// A second round checks that a server change to a row the client created comes back
			// down.
			Server("UPDATE items SET quantity = 0 WHERE id = 100");
			Sync();
			Assert.Equal("0", Client("SELECT quantity FROM items WHERE id = 100"));
		}

		/// <summary>A table keyed by text: a row changed and a row deleted on the client.</summary>
		[Fact]
		public void ChangesInATableKeyedByTextReachTheServer()
		{
			// The table is created and registered by hand on the server: a SyncTables row and one
			// SyncFields row per column, with code as the key field (KeyOrder 1).
			Server("CREATE TABLE notes ([code] nvarchar(20) PRIMARY KEY, [text] nvarchar(100))");
			Server("INSERT INTO SyncTables (Id, Name, TableOrder) VALUES (11, 'notes', 11)");
			Server("INSERT INTO SyncFields (Id, TableId, Name, sqlType, length, fracdigits, KeyOrder, BitMaskPower, isindexed) VALUES (43, 11, 'code', 5002, 20, 0, 1, 0, 0), (44, 11, 'text', 5002, 100, 0, 0, 1, 0)");
			Server("INSERT INTO notes VALUES ('a', 'first'), ('b', 'second')");
			// The initial sync runs afterwards, so the client builds notes from the server's
			// definitions.
			InitialSync();
			IConnection db = GS.DatabaseManager.Connect(Program.globalState.dbName);
			db.ExecuteNonQuery("UPDATE notes SET text = 'changed' WHERE code = 'a'");
			db.ExecuteNonQuery("DELETE FROM notes WHERE code = 'b'");
			Sync();
			// Only row a is left on the server, holding the client's new text.
			Assert.Equal("a:changed", Server("SELECT group_concat(code || ':' || text) FROM notes"));
		}

		/// <summary>A structure update (51) from a server that no longer syncs SyncTablesToScenario.</summary>
		[Fact]
		public void StructureUpdateKeepsTheServersTablesAndDropsTheOthers()
		{
			InitialSync();
			// Table 4's fields and entry are removed from the server's definitions, and a
			// SyncStructureUpdates row requests a structure update; the client must drop table 4's
			// fields while items keeps its rows.
			Server("DELETE FROM SyncFields WHERE TableId = 4");
			Server("DELETE FROM SyncTables WHERE Id = 4");
			Server("INSERT INTO SyncStructureUpdates (clientid) VALUES (2)");
			Sync();
			Assert.Equal(Items(Server), Items(Client));
			Assert.Equal("0", Client("SELECT count(*) FROM SyncFields WHERE TableId = 4"));
		}

		/// <summary>The server's delete of a SyncTables row, as its log carries it to the client.</summary>
		[Fact]
		public void TableTheServerDeletesLeavesTheClientsSyncTables()
		{
			InitialSync();
			Server("DELETE FROM SyncTables WHERE Id = 4");
			// The delete is also written to ServerLog by hand so that the client receives it in
			// the next sync.
			Server("INSERT INTO ServerLog (tableid, key, modtype, bitmask) VALUES (1, '4', 2, 0)");
			Sync();
			Assert.Equal("0", Client("SELECT count(*) FROM SyncTables WHERE Id = 4"));
			// A second sync must still succeed once the client no longer has that SyncTables row.
			Sync();
		}

		[Fact]
		public void SyncActionShowsItsProgressUntilClosed()
		{
			InitialSync();
			Server("INSERT INTO items (id, name, quantity) VALUES (8, 'Level', 1)");
			List<string> shown = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 100;
			// Every 100 ms this looks for a ProgressForm whose first menu item is enabled, copies
			// the list box lines, and clicks that item to close the form, which lets RunAction
			// return.
			timer.Tick += delegate
			{
				Form done = null;
				foreach (Form form in Application.OpenForms)
					if (form is ProgressForm && form.Menu.MenuItems[0].Enabled)
						done = form;
				if (done == null)
					return;
				timer.Stop();
				foreach (object line in ((ListBox)done.Controls[0]).Items)
					shown.Add(line.ToString());
				done.Menu.MenuItems[0].PerformClick();
			};
			timer.Start();
			// RunAction blocks while the progress window is shown; the timer's ticks run in that
			// window's message loop.
			GS.Executor.RunAction("sync.start", new Dictionary<string, object>());
			timer.Dispose();
			Assert.Equal("Synchron finished.", shown[shown.Count - 1]);
			Assert.Contains("Server data received", shown);
			Assert.Equal("Level", Client("SELECT name FROM items WHERE id = 8"));
		}

		[Fact]
		public void SettingsAreSavedInTheStatusFile()
		{
			InitialSync();
			using (SetupForm form = new SetupForm())
			{
				// Controls are reached by index, so this depends on the order SetupForm adds them:
				// 1 address, 3 port, 7 client id, 11 scenario list, 13 TLS box; menu item 1 saves.
				form.Controls[1].Text = "127.0.0.1";
				form.Controls[3].Text = "1444";
				form.Controls[7].Text = "42";
				((ComboBox)form.Controls[11]).SelectedIndex = 1;
				((CheckBox)form.Controls[13]).Checked = true;
				form.Menu.MenuItems[1].PerformClick();
			}
			Status saved = new Status(coreDir);
			Assert.Equal("127.0.0.1", saved.server_address);
			Assert.Equal(1444, saved.server_port);
			Assert.Equal("42", saved.clientId);
			Assert.Equal(1, saved.scenario);
			Assert.True(saved.ssl);
			// A new form reads the saved scenario 1 back and shows it as Everything.
			using (SetupForm form = new SetupForm())
				Assert.Equal("Everything", form.Controls[11].Text);
		}

		[Fact]
		public void StatusTextsWithApostrophesAreReadBack()
		{
			Status status = new Status(coreDir);
			// A path and a step text containing apostrophes are saved and read back; the status
			// file is deleted afterwards so later tests start without it.
			status.databaseDir = Path.Combine(serverDir, "Tom's");
			status.NextStep = "Checking [Tom's items]";
			status.Save();
			Assert.Equal(status.databaseDir, new Status(coreDir).databaseDir);
			File.Delete(status.statusFileName);
		}

		/// <summary>The stand-in refuses an empty new password; then a change to n3w.</summary>
		[Fact]
		public void PasswordChangeReachesTheServerAndTheNextLogin()
		{
			InitialSync();
			// An empty new password is refused with a SyncException, and the stored password stays
			// p.
			Assert.IsType<SyncException>(Sync(false, null, "").Error);
			Assert.Equal("p", Client("SELECT password FROM SyncClients WHERE login = 'p'"));
			// After the change both sides hold n3w; the next login works with it and the old
			// password is refused.
			Status status = Sync(false, null, "n3w");
			Assert.Null(status.errorMessage);
			Assert.Equal("n3w", Server("SELECT password FROM SyncClients WHERE login = 'p'"));
			Assert.Equal("n3w", Client("SELECT password FROM SyncClients WHERE login = 'p'"));
			Assert.Null(Sync(false, "n3w", null).errorMessage);
			Assert.IsType<SyncException>(Sync(false, "p", null).Error);
		}

		[Fact]
		public void WrongPasswordIsRefusedAndReportedAtTheNextSync()
		{
			InitialSync();
			Status status = Sync(false, "wrong", null);
			SyncException error = Assert.IsType<SyncException>(status.Error);
			Assert.Equal("Invalid user name or password.", error.Message);
			Assert.False(error.IsNewPasswordException());
			// A failed login leaves error.file in the Sync folder, and the next successful sync
			// removes it.
			Assert.True(File.Exists(Path.Combine(coreDir, "Sync", "error.file")));
			Assert.True(Sync(false, "p", null).errorDetails == null);
			Assert.False(File.Exists(Path.Combine(coreDir, "Sync", "error.file")));
		}

		[Fact]
		public void UnreachableServerIsANetworkError()
		{
			Status status = Library.Status;
			status.server_address = "127.0.0.1";
			// Nothing is expected to listen on loopback port 1; the error must be a
			// NetworkException, and its message is also saved, as the freshly read Status shows.
			status.server_port = 1;
			new SyncClient(status, status.password, "").Run();
			Assert.IsType<NetworkException>(status.Error);
			Assert.Equal("Failed to connect to server.", new Status(coreDir).errorMessage);
		}

		[Fact]
		public void NextKeyComesFromTheKeyRangesOfTheServer()
		{
			InitialSync();
			List<object> keys = new List<object>();
			for (int i = 0; i < 3; i++)
			{
				GS.Executor.RunAction("sync.select_next_key", new Dictionary<string, object> { { "table", "items" } });
				keys.Add(Program.globalState["NextKey.items"]);
			}
			// Three calls give 100, 101 and then 200: the client takes keys from its first range
			// until it is used up, moves to the next, and marks range 1 as used up.
			Assert.Equal(new object[] { 100, 101, 200 }, keys.ToArray());
			Assert.Equal("1", Client("SELECT count(*) FROM SyncTableIDs WHERE usedup = 1 AND id = 1"));
		}

		/// <summary>The active range used up and the other one not active yet.</summary>
		[Fact]
		public void NextKeyTakesARangeNotUsedUpWhenNoneIsActive()
		{
			InitialSync();
			// Client runs this UPDATE too, and its scalar result is ignored.
			Client("UPDATE SyncTableIDs SET usedup = 1 WHERE id = 1");
			GS.Executor.RunAction("sync.select_next_key", new Dictionary<string, object> { { "table", "items" } });
			// With range 1 marked used up, the first key comes from the start of the next range,
			// 200.
			Assert.Equal(200, Program.globalState["NextKey.items"]);
		}

		[Fact]
		public void RemoteCallRunsOnTheServerAndItsResultIsDownloaded()
		{
			InitialSync();
			// The sum minus 10 per row before the call must equal the sum minus 20 per row after
			// it, which holds exactly when the call, with amount 10, adds 10 to every row's
			// quantity.
			int before = int.Parse(Server("SELECT sum(quantity) - 10 * count(*) FROM items"));
			GS.Executor.RunAction("sync.remote_call", new Dictionary<string, object> { { "id", 1 }, { "name", "Restock" }, { "amount", 10 } });
			Assert.Equal(before, int.Parse(Server("SELECT sum(quantity) - 20 * count(*) FROM items")));
			Assert.Equal(Items(Server), Items(Client));
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
				if (form is RemoteCallSyncForm)
					forms.Add(form);
			// Exactly one RemoteCallSyncForm stays open after the call, showing the finished and
			// logged-out text; the test then closes it.
			Assert.Equal("Synchron finished. Logged out.", ((RemoteCallSyncForm)Assert.Single(forms)).logoutLabel.Text);
			forms[0].Close();
		}

		private static void CloseRemoteCallForms()
		{
			// Forms are collected first and closed afterwards, since closing a form changes
			// Application.OpenForms while it is being enumerated.
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
				if (form is RemoteCallSyncForm)
					forms.Add(form);
			forms.ForEach(form => form.Close());
		}

		/// <summary>The call's required parameter amount not given: refused while it has no default, then sent with its default 10.</summary>
		[Fact]
		public void RemoteCallTakesTheDefaultOfAParameterNotGiven()
		{
			InitialSync();
			// Without amount and with no default, RunAction throws; once the client's parameter
			// row gets default 10, the call runs and item 1's quantity 3 rises to 13.
			Assert.Throws<Exception>(() => GS.Executor.RunAction("sync.remote_call", new Dictionary<string, object> { { "id", 1 } }));
			Client("UPDATE SyncRemoteCallParameters SET defaultValue = '10' WHERE id = 1");
			GS.Executor.RunAction("sync.remote_call", new Dictionary<string, object> { { "id", 1 } });
			CloseRemoteCallForms();
			Assert.Equal("13", Server("SELECT quantity FROM items WHERE id = 1"));
		}

		/// <summary>A server that has lost the call's result answers the poll with an error: the user sees it and the call ends.</summary>
		[Fact]
		public void RemoteCallWhosePollFailsEndsAfterItsMessage()
		{
			InitialSync();
			// The trigger deletes each result as soon as the server stores it, so the client's
			// poll finds no result and gets an error.
			Server("CREATE TRIGGER lost AFTER INSERT ON RemoteCallResults BEGIN DELETE FROM RemoteCallResults WHERE id = NEW.id; END");
			List<Form> shown = new List<Form>();
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// Every 100 ms each visible modal window is recorded and dismissed with OK, so the
				// error message cannot block RunAction.
				List<Form> dialogs = new List<Form>();
				foreach (Form form in Application.OpenForms)
					if (form.Modal && form.Visible)
						dialogs.Add(form);
				shown.AddRange(dialogs);
				dialogs.ForEach(form => form.DialogResult = DialogResult.OK);
			};
			timer.Start();
			try
			{
				GS.Executor.RunAction("sync.remote_call", new Dictionary<string, object> { { "id", 1 }, { "amount", 10 } });
			}
			finally
			{
				// The timer is disposed and the remote call window closed in finally, so both
				// happen even when RunAction throws.
				timer.Dispose();
				CloseRemoteCallForms();
			}
			Assert.NotEmpty(shown);
		}
	}
}
