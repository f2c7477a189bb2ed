/*
 * Runs the sample's menu items by event name through GS.Executor while Sample.InMainMenu shows the
 * main menu. Dialogs the items open are answered by handlers registered beforehand with
 * Sample.WhenShown. The effects are then checked in Program.globalState or in the database file.
 * Further tests cover the skin list of ConfigSelector, a function whose first action fails,
 * multi-line SQL scripts and the sync settings form. Each test cleans up the tables, folders,
 * files and registry keys it adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.UI;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.SyncConfig;
using LorleRen.MiriRex.SyncConfig.Functions;
using Xunit;

namespace MiriRex.Tests
{
    // The jobs of issue 2, as a user runs them: the sample's start shows its main menu, whose items
    // show a message box, run SQL into the database file and run a function by name.
    public class CoreJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Sample.Start runs before each one.
        /// </summary>
        public CoreJobsTests()
        {
            Sample.Start();
        }

        /// <summary>
        /// Opens a connection of its own on Sample.DatabaseFile, so a row is counted only once it
        /// is in that file.
        /// </summary>
        static long CountItemsInFile()
        {
            SqlCeConnection connection = new SqlCeConnection("Data Source=" + Sample.DatabaseFile);
            connection.Open();
            long count = Convert.ToInt64(new SqlCeCommand("SELECT count(*) FROM items", connection).ExecuteScalar());
            connection.Close();
            return count;
        }

        [Fact]
        public void Start_ShowsTheMainMenuOfTheSample()
        {
            MvWindow window = null;
            // window is captured inside the callback, because ActualWindow is read while the menu
            // is being shown; InMainMenu hands back the form that was shown.
            Form menu = Sample.InMainMenu(() => window = GS.WindowManager.ActualWindow);

            Assert.Equal("InventorIX", menu.Text);
            Assert.Equal("StdMenu", window.GetType().Name);
            // The menu window is expected to hold one control for each item of the "main" menu
            // configuration.
            Assert.Equal(Program.globalState.Menus["main"].MenuItems.Count, window.Controls.Count);
            Assert.Equal(Sample.CoreDir, Program.globalState["appdir"]);
        }

        [Fact]
        public void MenuItem_ShowsTheMessageBox()
        {
            string caption = null;
            // Cleared first, so a value left by an earlier test cannot satisfy the assertion.
            Program.globalState["Dialog.Result"] = null;
            Sample.InMainMenu(() =>
            {
                // The handler is registered before the event so that it can answer the box the
                // event opens; setting DialogResult closes the box and lets HandleEvent finish.
                Sample.WhenShown(box => { caption = box.Text; box.DialogResult = DialogResult.OK; });
                GS.Executor.HandleEvent("about.std.on_select");
            });

            Assert.Equal("About", caption);
            // The answer is expected back in the registry as the string "OK".
            Assert.Equal("OK", Program.globalState["Dialog.Result"]);
        }

        [Fact]
        public void MenuItem_RunsItsSqlIntoTheDatabaseFile()
        {
            long before = CountItemsInFile();
            // Event names take the form "<item>.std.on_select".
            Sample.InMainMenu(() => GS.Executor.HandleEvent("add_item.std.on_select"));

            Assert.Equal(before + 1, CountItemsInFile());
        }

        [Fact]
        public void MenuItem_RunsTheNamedFunction()
        {
            string caption = null;
            // Cleared first, so only this run's stored count can match.
            Program.globalState["items.count"] = null;
            Sample.InMainMenu(() =>
            {
                Sample.WhenShown(box => { caption = box.Text; box.DialogResult = DialogResult.OK; });
                GS.Executor.HandleEvent("count_items.std.on_select");
            });

            Assert.Equal("Items", caption);
            // The function stores the count as a string, which is compared with a fresh count
            // taken from the file.
            Assert.Equal(CountItemsInFile().ToString(), Program.globalState["items.count"]);
        }

        [Fact]
        public void MenuItem_NewTaskInsertsTheEnteredTask()
        {
            Sample.InMainMenu(() =>
            {
                Sample.WhenShown(form =>
                {
                    // The task form is expected to have a TabControl whose first page holds the
                    // title TextBox first and a ComboBox; index 0 picks the first entry, and
                    // clicking the menu item "Ok" submits the form.
                    Control page = form.Controls.OfType<TabControl>().Single().TabPages[0];
                    page.Controls.OfType<TextBox>().First().Text = "Feed the cat";
                    page.Controls.OfType<ComboBox>().First().SelectedIndex = 0;
                    form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Ok").PerformClick();
                });
                GS.Executor.HandleEvent("new_task.std.on_select");
            });

            Assert.Equal(1L, Convert.ToInt64(GS.DatabaseConnection.ExecuteScalar("SELECT count(*) FROM tasks WHERE title = 'Feed the cat'")));
        }

        [Fact]
        public void ConfigSelector_ListsTheSkinsByTheirFolderNames()
        {
            // Creates Skins/Blue and Skins/Green under a config folder named "Skinned"; finally
            // deletes the whole folder so later tests never see it.
            string config = Path.Combine(Sample.CoreDir, "Skinned");
            foreach (string skin in new[] { "Blue", "Green" })
                Directory.CreateDirectory(Path.Combine(config, "Skins", skin));
            try
            {
                ConfigSelector selector = new ConfigSelector(new ArrayList { "Skinned" });
                // The skin list is found as the ComboBox whose items contain the selected Skin.
                ComboBox skins = selector.Controls.OfType<ComboBox>().Single(c => c.Items.Contains(selector.Skin));
                Assert.Equal(new[] { "Blue", "Green" }, skins.Items.Cast<string>().OrderBy(s => s));
                Assert.True(Directory.Exists(Path.Combine(config, "Skins", selector.Skin)));
            }
            finally
            {
                Directory.Delete(config, true);
            }
        }

        [Fact]
        public void FailingAction_StopsItsFunctionOnly()
        {
            // a message_box without its message: the function stops there, the program goes on
            Function function = new Function();
            function.Name = "broken";
            function.Actions.Add(Action("std.message_box", "buttons", "ok"));
            function.Actions.Add(Action("std.execute_sql", "sql", "INSERT INTO items (id, name) VALUES (1000, 'x')"));
            long before = CountItemsInFile();

            GS.Executor.RunFunction(function);

            // An unchanged count shows that the second action was skipped.
            Assert.Equal(before, CountItemsInFile());
        }

        [Fact]
        public void Script_RunsAStatementOverSeveralLinesAndFailsOnAFailedStatement()
        {
            string script = Path.Combine(Sample.CoreDir, "spanned.sql");
            // The INSERT spans two CRLF lines, so ExecuteScript must join lines into one
            // statement.
            File.WriteAllText(script, "CREATE TABLE spanned (id int)\r\nINSERT INTO spanned\r\nVALUES (1)\r\n");
            try
            {
                GS.DatabaseConnection.ExecuteScript(script);
                Assert.Equal(1L, Convert.ToInt64(GS.DatabaseConnection.ExecuteScalar("SELECT count(*) FROM spanned")));

                File.WriteAllText(script, "INSERT INTO nosuchtable VALUES (2)\r\n");
                // A failing statement makes ExecuteScript throw ScriptException; finally also
                // deletes the ".errors" file, and File.Delete does not throw when that file is
                // missing.
                Assert.Throws<ScriptException>(() => GS.DatabaseConnection.ExecuteScript(script));
            }
            finally
            {
                GS.DatabaseConnection.ExecuteNonQuery("DROP TABLE IF EXISTS spanned");
                File.Delete(script);
                File.Delete(script + ".errors");
            }
        }

        [Fact]
        public void SyncSettings_SaveTheScenarioIdAndStayOpenOnAPortThatIsNoNumber()
        {
            // The table exists only for this test; finally drops it and saves scenario 0, so no
            // state carries over to other tests.
            GS.DatabaseConnection.ExecuteNonQuery("CREATE TABLE SyncScenarios (id int, caption nvarchar(50), remotecall int)");
            GS.DatabaseConnection.ExecuteNonQuery("INSERT INTO SyncScenarios VALUES (7, 'Counting', NULL)");
            try
            {
                using (SetupForm form = new SetupForm())
                {
                    ((ComboBox)form.Controls[11]).SelectedIndex = 1;
                    // Selecting index 1 in control 11 is expected to pick the single scenario, id
                    // 7, and OnClose returns true when the settings are accepted.
                    Assert.True(form.OnClose());
                    Assert.Equal(7, Library.Status.scenario);

                    ushort port = Library.Status.server_port;
                    // "13x1" is no number, so clicking Ok (menu item 1) must keep the stored port
                    // and leave the form open.
                    form.Controls[3].Text = "13x1";
                    form.Menu.MenuItems[1].PerformClick();
                    Assert.Equal(port, Library.Status.server_port);
                    Assert.False(form.IsDisposed);
                }
            }
            finally
            {
                GS.DatabaseConnection.ExecuteNonQuery("DROP TABLE SyncScenarios");
                Library.Status.scenario = 0;
                Library.Status.Save();
            }
        }

        /// <summary>
        /// Builds a descriptor with one parameter; the action type is stored in Name.
        /// </summary>
        static ActionDescriptor Action(string type, string name, string value)
        {
            ActionDescriptor action = new ActionDescriptor();
            action.Name = type;
            action.AddParameter(name, value);
            return action;
        }
    }
}
