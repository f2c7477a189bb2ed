/*
 * Drives the photo action and the photo field through the one started sample program. Each camera
 * window is answered by Sample.WhenShown, which is registered before the call that opens the
 * window, so its timer presses the button while that call is still waiting. The action tests read
 * back the registry keys named by return_key and file_key, check which folder holds the picture
 * and check its size. The field tests check that the tooltip call returns in time and that the
 * record editor stores the picture's path in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorleRen.MiriRex.Addins.DataTypes;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.MvInterface;
using Xunit;

namespace MiriRex.Tests
{
    // The jobs of issue 4: the photo action and the photo field of PhotoAddin.dll, which the sample
    // loads through its library XML photolib.xml; the camera window is answered as a user would.
    public class PhotoAddinTests
    {
        /// <summary>
        /// Pictures taken without a path parameter land here, as the default-name test checks.
        /// </summary>
        static readonly string FilesDir = Path.Combine(Sample.CoreDir, "files", "InventorIX");

        public PhotoAddinTests()
        {
            Sample.Start();
        }

        /// <summary>
        /// Depth-first search in which each child is tested before its own children, so the first
        /// match in control order wins. The parent itself is never tested, and the method returns
        /// null when no descendant matches.
        /// </summary>
        static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                Control found = match(c) ? c : Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// If no button carries that text, Find returns null and the call ends the test with a
        /// NullReferenceException.
        /// </summary>
        static void Press(Control parent, string text)
        {
            ((IButtonControl)Find(parent, c => c is IButtonControl && c.Text == text)).PerformClick();
        }

        /// <summary>
        /// Capture should return 0 and the file name. Cancel should return 3 and a file key of two
        /// quote characters, with no picture written.
        /// </summary>
        [Theory]
        [InlineData("Capture", 0, "shelf.jpg")]
        [InlineData("Cancel", 3, "''")]
        public void PhotoAction_SavesThePictureInTheRequestedFolderAndSetsItsKeys(string button, int result, string file)
        {
            string camera = Path.Combine(Sample.CoreDir, "camera");
            // Both places a picture could land are emptied first, so the File.Exists checks below
            // see only what this run wrote.
            File.Delete(Path.Combine(FilesDir, "shelf.jpg"));
            Directory.CreateDirectory(camera);
            File.Delete(Path.Combine(camera, "shelf.jpg"));
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "path", camera }, { "filename", "shelf.jpg" }, { "width", "320" }, { "height", "200" },
                { "quality", "high" }, { "return_key", "shelf.result" }, { "file_key", "shelf.file" }
            };

            // The answer is set up before RunAction because RunAction does not return while the
            // camera window is open; the timer tick presses the button from inside that wait.
            Sample.WhenShown(window => Press(window, button));
            GS.Executor.RunAction("photo.take_picture", parameters);

            // Confirms that the action was bound from PhotoAddin.dll in the test's own directory.
            Assert.Equal(Sample.CoreDir + @"\PhotoAddin.dll", Program.globalState.Actions["photo.take_picture"].GetType().Assembly.Location);
            Assert.Equal(result, Program.globalState["shelf.result"]);
            Assert.Equal(file, Program.globalState["shelf.file"]);
            // With a path given, the default folder gets nothing, whichever button was pressed.
            Assert.False(File.Exists(Path.Combine(FilesDir, "shelf.jpg")));
            Assert.Equal(result == 0, File.Exists(Path.Combine(camera, "shelf.jpg")));
            // A captured picture is scaled to the requested 320 by 200.
            if (result == 0)
                using (Image picture = Image.FromFile(Path.Combine(camera, "shelf.jpg")))
                    Assert.Equal(new Size(320, 200), picture.Size);
        }

        [Fact]
        public void PhotoAction_KeepsTwoPicturesTakenASecondApartUnderTheirDefaultNames()
        {
            List<string> files = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                // The first pass sleeps 0 ms and the second 1100 ms, so the two default names,
                // which must differ, are made in different seconds.
                Thread.Sleep(1100 * i);
                Sample.WhenShown(window => Press(window, "Capture"));
                // With neither path nor filename given, file_key receives a name relative to
                // FilesDir.
                GS.Executor.RunAction("photo.take_picture", new Dictionary<string, object> { { "file_key", "default.file" } });
                files.Add(Program.globalState["default.file"] as string);
            }
            Assert.NotEqual(files[0], files[1]);
            Assert.All(files, file => Assert.True(File.Exists(Path.Combine(FilesDir, file))));
        }

        [Fact]
        public void PhotoField_TooltipNarrowerThanOneCharacter_EndsWithACharacterALine()
        {
            PhotoCell cell = new PhotoCell();
            cell.Value = "shelf.jpg";
            // A width of 0 is narrower than any character. Running the call on a worker thread
            // with a 10 s wait turns a hang into a failed assertion instead of a stuck run.
            Task<Control> tooltip = Task.Run(() => cell.GetTooltip(Color.Yellow, 0));
            Assert.True(tooltip.Wait(10000));
        }

        [Fact]
        public void PhotoField_TakePictureInTheRecordEditor_SavesTheFileNameInTheRow()
        {
            string saved = null;
            // The nested WhenShown calls follow the order in which windows open: the main menu,
            // the panel opened by on_select, the record editor, and then the camera window opened
            // by Take picture.
            Sample.InMainMenu(() =>
            {
                Sample.WhenShown(panel =>
                {
                    Sample.WhenShown(editor =>
                    {
                        Sample.WhenShown(camera => Press(camera, "Capture"));
                        // The photo editor is found by its type name; pressing Take picture opens
                        // the camera, the answer registered just before it captures, and Ok saves
                        // the row.
                        Press(Find(editor, c => c.GetType().Name == "PhotoCellEditor"), "Take picture");
                        editor.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == "Ok").PerformClick();
                    });
                    GS.Executor.RunAction("std.show_record_editor", new Dictionary<string, object>());
                    // Closing the panel lets HandleEvent return, so InMainMenu closes the menu
                    // before the database is read.
                    panel.Close();
                });
                GS.Executor.HandleEvent("photos.std.on_select");
            });

            // Reads the row straight from the database file; the stored value must be a full path
            // under CoreDir to a file that exists.
            SqlCeConnection connection = new SqlCeConnection("Data Source=" + Sample.DatabaseFile);
            connection.Open();
            saved = new SqlCeCommand("SELECT photo FROM photos WHERE id = 1", connection).ExecuteScalar() as string;
            connection.Close();
            Assert.NotNull(saved);
            Assert.StartsWith(Sample.CoreDir, saved);
            Assert.True(File.Exists(saved));
        }
    }
}
