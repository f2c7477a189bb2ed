using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using Xunit;

namespace MiriRex.Tests
{
    // Acting on the windows the StdLib jobs open, on the sample that Sample starts.
    internal static class StdLibProgram
    {
        // the tasks of the sample SQL again
        // (the sync tests make the database again from the server's tables: then the sample's script runs again)
        internal static void ResetTasks()
        {
            // The sample's script: <CoreDir>/<ConfigName>/Database/<dbName>.sql.
            string script = Path.Combine(Path.Combine(Path.Combine(LoginSettings.CoreDir, LoginSettings.ConfigName), "Database"), Program.globalState.dbName + ".sql");
            try
            {
                GS.DatabaseConnection.ExecuteNonQuery("DELETE FROM tasks");
            }
            catch (Exception)
            {
                // A failing DELETE makes the script run again. Its ScriptException is ignored, so
                // the DELETE after it decides whether the reset fails.
                try { GS.DatabaseConnection.ExecuteScript(script); } catch (ScriptException) { }
                GS.DatabaseConnection.ExecuteNonQuery("DELETE FROM tasks");
            }
            // Only lines that start with INSERT INTO [tasks] run, each as a whole statement, so an
            // insert spread over several lines would not run.
            foreach (string line in File.ReadAllLines(script).Where(l => l.StartsWith("INSERT INTO [tasks]")))
                GS.DatabaseConnection.ExecuteNonQuery(line);
        }

        // Runs show (which opens a modal window) and, while it runs, each step on the topmost window, one per
        // timer tick; the windows still open after the last step are closed. A failed step fails the test.
        internal static void WhileShown(Action show, params Action<Form>[] steps)
        {
            // Forms already open before show are left alone; only the ones opened since are closed
            // at the end.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            Exception failure = null;
            int next = 0;
            Timer timer = new Timer();
            timer.Interval = 600;
            timer.Tick += delegate
            {
                // After the last step, every tick closes the new windows, newest first, until show
                // returns.
                if (next >= steps.Length)
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Except(before).Reverse().ToList())
                        form.Close();
                    return;
                }
                // the step runs after this tick, so that a window it opens does not stop the ticks
                Action<Form> step = steps[next++];
                // The last visible form in OpenForms is taken as the topmost.
                Form top = Application.OpenForms.Cast<Form>().Last(f => f.Visible);
                top.BeginInvoke((MethodInvoker)delegate
                {
                    try
                    {
                        step(top);
                    }
                    catch (Exception e)
                    {
                        // Only the first failure is kept. Moving next to the end makes the
                        // following ticks close the windows instead of running more steps.
                        failure = failure ?? e;
                        next = steps.Length;
                    }
                });
            };
            timer.Start();
            try
            {
                show();
            }
            finally
            {
                // Stopped here so that no tick acts on the windows of a later test.
                timer.Stop();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            // Fails when show returned before every step had started.
            Assert.Equal(steps.Length, next);
        }

        // a button of a message box
        internal static void Press(Form form, string text)
        {
            // Exactly one button must carry the text, or Single throws.
            form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();
        }
    }
}
