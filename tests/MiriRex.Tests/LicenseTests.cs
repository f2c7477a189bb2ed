using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.License;
using LorleRen.MiriRex.Core.License.UI;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.SyncConfig.Functions;
using Xunit;

namespace MiriRex.Tests
{
    /// <summary>
    /// The licence decisions of Validation and Activation, through Program.CheckLicense on the sample
    /// configuration. Each test writes the licence it needs (never shipped); the licence server is the
    /// refusing stand-in.
    /// </summary>
    [Collection("Program")]
    public class LicenseTests : IClassFixture<LicenseTests.Cleanup>
    {
        /// <summary>Stops the licence server stand-in and removes the last test's licence.</summary>
        public class Cleanup : IDisposable
        {
            /// <summary>
            /// Runs once after the last test of the class; the server is killed only if it was
            /// started and is still running.
            /// </summary>
            public void Dispose()
            {
                if (licenseServer != null && !licenseServer.HasExited)
                    licenseServer.Kill();
                File.Delete(LicenceFile);
            }
        }

        /// <summary>
        /// These fields are static, so one server and its output serve every test instance; the
        /// output list is locked because OutputDataReceived fires on another thread.
        /// </summary>
        static Process licenseServer;
        static int licenseServerPort;
        static readonly List<string> licenseServerOutput = new List<string>();

        const string NoLicence = "There is no available license. Only the synchron module is enabled.";

        /// <summary>
        /// The flags and the licence sources are reset here, since the flags are static and the
        /// previous test's check changed them.
        /// </summary>
        public LicenseTests()
        {
            Sample.Start();
            LorleRen.MiriRex.SyncConfig.Library.StatusLoad();
            LorleRen.MiriRex.SyncConfig.Library.Status.server_address = null;   // a new user: no sync settings yet
            try
            {
                Program.globalState.DatabaseConnection.ExecuteNonQuery("CREATE TABLE SyncClients ([id] int PRIMARY KEY, [login] nvarchar(50), [password] nvarchar(50), [license] ntext, [name] nvarchar(100))");
            }
            catch (LorleRen.MiriRex.MvInterface.Database.SqlCommandException)
            {
                // the loaded program's database has it already
            }
            // Removing the file and every SyncClients row makes each test start with no licence at
            // all.
            File.Delete(LicenceFile);
            Program.globalState.DatabaseConnection.ExecuteNonQuery("DELETE FROM SyncClients");
            Validation.IsMobiSyncBlocked = false;
            Validation.IsMiriRexBlocked = true;
        }

        /// <summary>The licence file where Validation looks for it.</summary>
        static string LicenceFile
        {
            // The name is appended without a separator, so ConfigCoreDir must end with one.
            get { return LoginSettings.ConfigCoreDir + "license-client.key"; }
        }

        /// <summary>
        /// Dates are written to the second, so a value without fractions survives a reload
        /// unchanged; reading LicenseServerPort here starts the server on first use.
        /// </summary>
        static string Licence(string version, DateTime modified, DateTime activated, DateTime expires, int interval, int count, int lastCount, string key)
        {
            string f = "yyyy-MM-dd HH:mm:ss";
            return "<license><LicenseContentVersion>" + version + "</LicenseContentVersion>"
                + "<LastModificationDate>" + modified.ToString(f) + "</LastModificationDate>"
                + "<ActivationDate>" + activated.ToString(f) + "</ActivationDate>"
                + "<Expiration>" + expires.ToString(f) + "</Expiration>"
                + "<Interval>" + interval + "</Interval><Tolerance>10</Tolerance>"
                + "<Count>" + count + "</Count><LastActivationCount>" + lastCount + "</LastActivationCount>"
                + "<ActivationKey>" + key + "</ActivationKey><Certificate>test certificate</Certificate>"
                + "<ServerAdresses><Server host=\"127.0.0.1\" port=\"" + LicenseServerPort + "\"/></ServerAdresses></license>";
        }

        static void LicenceInDatabase(string licence)
        {
            // The licence goes into the SQL literal as it is, so it must contain no apostrophe,
            // and Licence's output has none.
            Program.globalState.DatabaseConnection.ExecuteNonQuery("INSERT INTO SyncClients ([id], [login], [password], [license], [name]) VALUES (1, 'demo', 'demo', '" + licence + "', 'Demo')");
        }

        /// <summary>The refusing licence server stand-in, started once on a free port.</summary>
        static int LicenseServerPort
        {
            get
            {
                // Started only once; later calls reuse the port read the first time.
                if (licenseServer != null)
                    return licenseServerPort;
                string root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the base directory to the folder holding Security.sln; TrimEnd is
                // needed because "/r/t/bin/" would only lose its slash, while "/r/t/bin" gives
                // "/r/t".
                while (!File.Exists(Path.Combine(root, "Security.sln")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(root, "stubs/LicenseServer/bin/Debug/net48/LicenseServer.exe") + " 0");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                licenseServer = Process.Start(start);
                // The handler is attached before BeginOutputReadLine, so no line is missed.
                licenseServer.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e) { lock (licenseServerOutput) licenseServerOutput.Add(e.Data); };
                licenseServer.BeginOutputReadLine();
                string line = ServerSaid("listening");
                // The port is the text after the last colon of the "listening" line, so a line
                // ending ":41234" gives 41234.
                licenseServerPort = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
                return licenseServerPort;
            }
        }

        /// <summary>The licence server's first output line starting so, waited for up to 30 s.</summary>
        static string ServerSaid(string start)
        {
            // 300 tries 100 ms apart make the 30 s; the Sleep runs after each miss, not before the
            // first check. Lines stay in the list, so a second call finds the same line again
            // unless the list is cleared.
            for (int i = 0; i < 300; i++, System.Threading.Thread.Sleep(100))
            {
                lock (licenseServerOutput)
                {
                    string line = licenseServerOutput.FirstOrDefault(l => l != null && l.StartsWith(start));
                    if (line != null)
                        return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the program's licence check, answering every dialog it opens: the ConfirmForm with the given
        /// answer, the sync settings with Back or (setupOk) their Ok, the others with Cancel. Returns the dialogs seen, as "type: text".
        /// </summary>
        static List<string> CheckLicense(DialogResult confirm, out bool started, bool setupOk = false)
        {
            List<string> seen = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // A Forms timer ticks through the message loop that the modal dialogs run, so it
                // can answer them; ToList copies the list because closing a form changes
                // OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    // Message box forms keep their text in the private field msgbox_text; the
                    // other forms are recorded by their title.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    seen.Add(form.GetType().Name + ": " + (text != null ? text.GetValue(form) : form.Text));
                    if (form is SetupForm && setupOk)
                        form.Menu.MenuItems[1].PerformClick();
                    else
                        form.DialogResult = form is ConfirmForm ? confirm : DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                started = Program.CheckLicense();
            }
            finally
            {
                // Disposed in finally, so it cannot answer dialogs opened by later tests.
                timer.Dispose();
            }
            return seen;
        }

        [Fact]
        public void WithoutLicenceOnlyTheSyncSettingsAreOffered()
        {
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started);
            Assert.False(started);
            Assert.True(Validation.IsMiriRexBlocked);
            Assert.Contains("MessageBoxForm: " + NoLicence, seen);
            // Cancel in the settings means that no sync runs, so no ProgressForm may appear.
            Assert.Single(seen, s => s.StartsWith("SetupForm"));
            Assert.DoesNotContain(seen, s => s.StartsWith("ProgressForm"));
        }

        [Fact]
        public void WithoutLicenceOkInTheSyncSettingsSavesThemAndRunsOneSync()
        {
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started, true);
            Assert.False(started);
            Assert.Single(seen, s => s.StartsWith("SetupForm"));
            Assert.Contains("ProgressForm: Synchronization", seen);
            // Re-reading the status from disk shows that Ok saved "localhost", although the
            // constructor had set the address to null.
            Assert.Equal("localhost", new LorleRen.MiriRex.SyncConfig.Status(LoginSettings.CoreDir).server_address);
        }

        [Fact]
        public void LicenceInWrongFormatIsReported()
        {
            // Count is no number, so the file must be reported as wrong and the check goes on as
            // without a licence.
            File.WriteAllText(LicenceFile, "<license><Count>many</Count></license>");
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started);
            Assert.Contains("MessageBoxForm: The stored license (license-client.key) is in wrong format", seen);
            Assert.Contains("MessageBoxForm: " + NoLicence, seen);
            Assert.False(started);
        }

        [Theory]
        [InlineData(true, "file")]
        [InlineData(false, "database")]
        public void NewerOfFileAndSyncClientsLicenceIsUsed(bool fileIsNewer, string expected)
        {
            DateTime now = DateTime.Now;
            // Both licences differ only in LastModificationDate, and the version field tells which
            // one was used: with fileIsNewer the file is one day old and the row two, giving
            // "file".
            File.WriteAllText(LicenceFile, Licence("file", now.AddDays(fileIsNewer ? -1 : -2), now, now.AddYears(1), 30, 0, 0, ""));
            LicenceInDatabase(Licence("database", now.AddDays(fileIsNewer ? -2 : -1), now, now.AddYears(1), 30, 0, 0, ""));
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started);
            Assert.Equal(expected, Validation.License.LicenseContentVersion);
            // With count 0 neither licence asks for activation.
            Assert.DoesNotContain(seen, s => s.StartsWith("ConfirmForm"));
        }

        [Theory]
        [InlineData(40, 0, 0, false)]   // no activation count: nothing to activate
        [InlineData(10, 5, 1, false)]   // the interval has not passed yet
        [InlineData(40, 2, 2, false)]   // every activation used up
        [InlineData(40, 5, 1, true)]    // interval passed, activations left: the user is asked
        public void ActivationIsAskedForOnlyPastTheIntervalWithActivationsLeft(int daysSinceActivation, int count, int lastCount, bool asked)
        {
            DateTime now = DateTime.Now;
            // The interval is 30 days, so 40 days since activation is past it and 10 is not; the
            // answer is always Cancel, and the sync must stay unblocked either way.
            LicenceInDatabase(Licence("1", now, now.AddDays(-daysSinceActivation), now.AddYears(1), 30, count, lastCount, ""));
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started);
            Assert.Equal(asked, seen.Any(s => s.StartsWith("ConfirmForm")));
            Assert.False(Validation.IsMobiSyncBlocked);
        }

        [Fact]
        public void ExpiredLicenceBlocksTheSyncToo()
        {
            DateTime now = DateTime.Now;
            // The licence expired yesterday, and the check must rewrite the file with
            // LastActivationCount 0, although it had 1.
            File.WriteAllText(LicenceFile, Licence("1", now, now.AddDays(-40), now.AddDays(-1), 30, 5, 1, ""));
            bool started;
            List<string> seen = CheckLicense(DialogResult.Cancel, out started);
            Assert.True(Validation.IsMobiSyncBlocked);
            Assert.True(Validation.IsMiriRexBlocked);
            Assert.False(started);
            Assert.DoesNotContain(seen, s => s.StartsWith("SetupForm"));
            Assert.Equal(0, License.CreateLicenseFromFile(LicenceFile).LastActivationCount);
        }

        [Theory]
        [InlineData("", "refused 3")]        // no activation key yet: activation request
        [InlineData("KEY-1", "refused 4")]   // activation key: validation request
        public void RefusedActivationKeepsTheLastOne(string key, string request)
        {
            DateTime now = DateTime.Now;
            // Whole-second activation time (08:00:00 forty days back) so it compares equal after
            // the reload; OK on the ConfirmForm sends the request to the server.
            DateTime activated = new DateTime(now.Year, now.Month, now.Day, 8, 0, 0).AddDays(-40);
            File.WriteAllText(LicenceFile, Licence("1", now, activated, now.AddYears(1), 30, 5, 1, key));
            bool started;
            List<string> seen = CheckLicense(DialogResult.OK, out started);
            Assert.Contains(seen, s => s.StartsWith("ConfirmForm"));
            Assert.Equal("start 1, certificate 'test certificate'", ServerSaid("start"));
            // An empty key gives an activation request (3) and a key gives a validation request
            // (4); the server refuses both.
            Assert.Equal(request, ServerSaid("refused"));
            Assert.Equal("finish", ServerSaid("finish"));
            lock (licenseServerOutput)
                licenseServerOutput.Clear();
            License saved = License.CreateLicenseFromFile(LicenceFile);
            // A refused request must leave the activation date and the last count as they were and
            // the sync unblocked.
            Assert.Equal(activated, saved.ActivationDate);
            Assert.Equal(1, saved.LastActivationCount);
            Assert.False(Validation.IsMobiSyncBlocked);
        }
    }
}
