using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using Xunit;

// The tests share one loaded program (GS.Instance is set once per process): no parallel runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiriRex.Tests
{
    /// <summary>
    /// The sample configuration (InventorIX beside MiriRex.exe) loaded and started through Program's own
    /// start path, and a way to act on the modal windows the program opens.
    /// </summary>
    public static class Sample
    {
        /// <summary>
        /// Without the trailing separator, CoreDir + @"\PhotoAddin.dll" gives a path with a single
        /// backslash.
        /// </summary>
        public static readonly string CoreDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static readonly string DatabaseFile = Path.Combine(CoreDir, "InventorIX", "Database", "inventorix.sdf");

        /// <summary>
        /// Once per test run: loads the sample with a new database (Program.LoadConfiguration, as Main does)
        /// and starts it (Program.Start); the main menu the start event shows is closed again.
        /// </summary>
        public static void Start()
        {
            // Later calls return here, so the database is deleted and the configuration loaded
            // only once per process.
            if (GS.Instance != null)
                return;
            // Removing the file makes the load create the database anew from the configuration.
            File.Delete(DatabaseFile);
            Assert.True(Program.LoadConfiguration(CoreDir));
            Form menu = null;
            // Set up before Start because the menu is modal and Start returns only once it is
            // closed.
            WhenShown(form => { menu = form; form.Close(); });
            Program.Start();
            Assert.NotNull(menu);
        }

        /// <summary>
        /// Shows the main menu as the program's start event does, runs <paramref name="act"/> while it is
        /// open (the executor's current window is then the menu) and closes it. Returns the menu's form.
        /// </summary>
        public static Form InMainMenu(Action act)
        {
            Start();
            Form menu = null;
            Exception error = null;
            WhenShown(form =>
            {
                menu = form;
                // The error is caught so the menu still closes and HandleEvent returns; it is
                // rethrown afterwards with its cause kept.
                try { act(); }
                catch (Exception e) { error = e; }
                form.Close();
            });
            GS.Executor.HandleEvent("std.on_start");
            if (error != null)
                throw new Exception("In the main menu: " + error.Message, error);
            return menu;
        }

        /// <summary>
        /// Runs <paramref name="act"/> on the next window (form or message box) that opens from now on,
        /// e.g. to close it or answer it: form => form.DialogResult = DialogResult.OK.
        /// </summary>
        public static void WhenShown(Action<Form> act)
        {
            // Windows open now, such as the main menu, are excluded so that only a newly shown
            // window matches.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            // A Windows Forms timer ticks on the UI thread, so it keeps polling every 100 ms
            // inside any modal loop that is running.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Only visible forms count, so a form that is created but not yet shown is not
                // acted on; the newest one wins.
                Form shown = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !before.Contains(f));
                if (shown == null)
                    return;
                // Stopped before act, since act may open another modal window in whose loop this
                // timer would otherwise match again.
                timer.Stop();
                timer.Dispose();
                act(shown);
            };
            timer.Start();
        }
    }
}
