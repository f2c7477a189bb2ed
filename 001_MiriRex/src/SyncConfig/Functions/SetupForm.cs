/*
 * Dialog for editing the synchronization settings held in Library.Status. Server address, port,
 * client ID, SSL and scenario can be edited, while the database name and sync type are shown
 * read-only. The constructor builds seven label and editor rows, fills them from Library.Status
 * and the global state, and loads the scenario list from the SyncScenarios table. Ok validates the
 * port, writes the values back through SaveValues and closes the form; Back closes with Cancel and
 * saves nothing. The public OnClose method saves the same values without closing the form.
 */
using LorleRen.MiriRex.MvInterface;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
    public class SetupForm : Form
    {
        /// <summary>
        /// Rows by index: 0 server, 1 port, 2 database, 3 client ID, 4 sync type, 5 scenario, 6
        /// SSL. The editor arrays and the resize layout all follow this order.
        /// </summary>
        const int editorCnt = 7;

        Label[] labels;
        Control[] editors;
        /// <summary>
        /// Never added to the form; only its default height is used, as the label height in the
        /// layout.
        /// </summary>
        TextBox sampleTextBox = new TextBox();

        /// <summary>
        /// Parallel to the scenario combo items: the id at index i belongs to item i, with 0 for
        /// the "No specified" entry.
        /// </summary>
        List<int> scenarioIds = new List<int>();
        public SetupForm()
        {
            base.DialogResult = DialogResult.OK;
            MainMenu menu = new MainMenu();
            MenuItem backMenuItem = new MenuItem();

            backMenuItem.Text = GS.Translator.Translate("Core.MenuItem.Back", "Back", null).ToString();
            backMenuItem.Click += new EventHandler(backMenuItem_Click);
            menu.MenuItems.Add(backMenuItem);
            MenuItem okMenuItem=new MenuItem();
            okMenuItem.Text = "Ok";
            okMenuItem.Click += new EventHandler(okMenuItem_Click);
            menu.MenuItems.Add(okMenuItem);
            base.Menu = menu;

            Text = "Sync config";

            labels = new Label[editorCnt];
            editors = new Control[editorCnt];

            SuspendLayout();

            for (int i = 0; i < editorCnt; i++)
            {
                labels[i] = new Label();
                // Rows 0 to 3 get text boxes, row 6 a check box and rows 4 and 5 combo boxes.
                if (i <= 3 || i > 6)
                {
                    editors[i] = new TextBox();
                }
                else if (i == 6)
                {
                    editors[i] = new CheckBox();
                    editors[i].Height = 32;
                }
                else
                {
                    editors[i] = new ComboBox();
                }

                Controls.Add(labels[i]);
                Controls.Add(editors[i]);

            }
            labels[0].Text = "Server";
            labels[1].Text = "Port";
            labels[2].Text = "Database";
            labels[3].Text = "Client ID";
            labels[4].Text = "Type";
            labels[5].Text = "Scenario";
            labels[6].Text ="SSL";
            (editors[6] as CheckBox).Checked = Library.Status.ssl;

            // An empty stored address is shown as "localhost".
            editors[0].Text =string.IsNullOrEmpty(Library.Status.server_address)? "localhost": Library.Status.server_address  ;
            editors[1].Text = Library.Status.server_port.ToString();
            editors[3].Text = Library.Status.clientId;
            editors[2].Text = Core.Program.globalState.dbName;
            editors[2].Enabled = false;
            ComboBox cb = editors[4] as ComboBox;
            cb.Items.Add("No sync");
            cb.Items.Add("Incremental");
            cb.Items.Add("Initial");
            cb.Items.Add("Restore");
            // SyncUpDown shows as Incremental, SyncDownAll as Initial and any other code as
            // Restore; the box is then disabled, so the type is display-only.
            if (Library.Status.syncType == (int)SyncTypeCode.SyncUpDown)
            {
                cb.SelectedIndex = 1;
            }
            else if (Library.Status.syncType == (int)SyncTypeCode.SyncDownAll)
            {
                cb.SelectedIndex = 2;
            }
            else
            {
                cb.SelectedIndex = 3;
            }

            cb.Enabled = false;
            cb = editors[5] as ComboBox;
            cb.Items.Add("No specified");
            scenarioIds.Add(0);

            MvInterface.Database.IDataReader reader = null;
            MvInterface.Database.IConnection conn;

            try
            {
                if (GS.DatabaseConnection != null)
                {
                    conn = GS.DatabaseConnection;
                    // Only scenarios with no remotecall value are offered.
                    reader = conn.ExecuteReader(string.Format("SELECT * FROM SyncScenarios WHERE remotecall is null"));

                    while (reader.Read())
                    {                        
                        cb.Items.Add(reader["caption"].ToString());                     
                        scenarioIds.Add(Convert.ToInt32( reader["id"]));   
                    }
                }

                // A stored scenario id that is not in the list gives index -1, which leaves the
                // combo with no selection.
                cb.SelectedIndex = scenarioIds.IndexOf(Library.Status.scenario);
                cb.Enabled = true;

                // With only the placeholder entry there is nothing to choose, so the row is
                // hidden.
                if (cb.Items.Count <= 1)
                {
                    cb.Visible = false;
                    labels[5].Visible = false;
                }
            }
            catch (Exception e)
            {
                (Core.Program.globalState.Logger as Core.Config.Logger).AddException(e);
                // On any failure while loading, the stored scenario falls back to 0.
                Library.Status.scenario = 0;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }


            AutoScroll = true;

            this.Resize += new EventHandler(SetupForm_Resize);       
            // Called once directly so that the rows are laid out before the form is first shown.
            SetupForm_Resize(this, EventArgs.Empty);
            ResumeLayout(false);
          
            ControlBox = false;
            MinimizeBox = false;

            // The "startwithfullscreen" setting is compared with "true" case-insensitively.
            if (Core.Program.globalState["startwithfullscreen"] != null && Core.Program.globalState["startwithfullscreen"].ToString().ToLower() == "true")
            {
                ControlBox = false;
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                this.Text = String.Empty;
            }
        }

        void okMenuItem_Click(object sender, EventArgs e)
        {
            ushort port;
            // The port must fit in a ushort, 0 to 65535; "70000" or an empty field keeps the form
            // open with focus on the port box.
            if (!ushort.TryParse(editors[1].Text, out port))
            {
                editors[1].Focus();
                return;
            }
            SaveValues();
            Close();

            this.DialogResult = DialogResult.OK;
        }

        void backMenuItem_Click(object sender, EventArgs e)
        {
            // Closing with Cancel skips SaveValues, so Library.Status keeps its earlier values.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void SetupForm_Resize(object sender, EventArgs e)
        {
            // Any exception during layout is swallowed, leaving the controls where they were.
            try
            {

                int top = 0;

                // Layout example: with an editor height of 24 and a form width of 240, the margin
                // is 12, rows are 32 apart and left is 240/2 - 24 - 25 = 71. Labels are then 59
                // wide at x 12, and editors start at x 83 with a width of 216 - 71 - 12 = 133.
                int margin = editors[0].Height / 2;
                int height = editors[0].Height * 4 / 3;
                int left = Width / 2 - 2 * margin - 25;
                int width = Width - 2 * margin;

                for (int i = 0; i < editorCnt; i++)
                {
                    labels[i].Bounds = new Rectangle(margin, top + margin + height * i, left - margin, sampleTextBox.Height);
                    editors[i].Location = new Point(left + margin, labels[i].Top);
                    editors[i].Width = width - left - margin;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // When the form closes, its owner becomes the top form again in the login settings.
            Core.LoginSettings.TopForm = base.Owner;
            base.OnClosed(e);
        }

        void SaveValues()
        {

            // Same default as the constructor: an empty address is stored as "localhost".
            Library.Status.server_address = string.IsNullOrEmpty(editors[0].Text) ? "localhost" : editors[0].Text;
 
            // Parse cannot fail here because okMenuItem_Click has already checked the port.
            Library.Status.server_port = ushort.Parse(editors[1].Text);
            Library.Status.clientId = editors[3].Text;           
            Library.Status.syncTypeCaption = (editors[4] as ComboBox).Text;
            // An empty scenario selection is saved as id 0.
            Library.Status.scenario = scenarioIds[(editors[5] as ComboBox).SelectedIndex == -1 ? 0 : (editors[5] as ComboBox).SelectedIndex];
            Library.Status.scenarioCaption = (editors[5] as ComboBox).Text;

            Library.Status.ssl =(editors[6] as CheckBox).Checked;
            Library.Status.Save();
        }
      
        public Control AsControl
        {
            get { return this; }
        }
             
        public System.Collections.Generic.List<MenuItem> AsViewMenu
        {
            get
            {       
                // No view menu is provided.
                return null;
            }
        }

        public bool OnClose()
        {
            
            // Returns false without saving anything when the port is not a valid ushort.
            ushort port;
            if (!ushort.TryParse(editors[1].Text, out port))
                return false;
            // Unlike SaveValues, this stores an empty server field as an empty string.
            Library.Status.server_address = editors[0].Text;
          
            Library.Status.server_port = ushort.Parse(editors[1].Text);
            Library.Status.clientId = editors[3].Text;
            Library.Status.syncTypeCaption = (editors[4] as ComboBox).Text;
            Library.Status.scenario = scenarioIds[(editors[5] as ComboBox).SelectedIndex == -1 ? 0 : (editors[5] as ComboBox).SelectedIndex];
            Library.Status.scenarioCaption = (editors[5] as ComboBox).Text;

            Library.Status.ssl = (editors[6] as CheckBox).Checked;
            Library.Status.Save();
            return true;
        }

        public void OnShow()
        {
            // Only resets the current cursor to the default.
            Cursor.Current = Cursors.Default;
        }

        public bool Closeable
        {
            get { return true; }
        }

        public bool ClosePrevious
        {
            get { return false; }
        }

        public void OnClosed()
        {

        }

    }
}
