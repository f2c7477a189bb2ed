/*
 * Dialog that edits one DataRow whose cells are IDataHandler objects, with one tab per table page
 * and a label and editor pair for each non-key field that is visible or required. The constructor
 * builds the tabs and editors, publishes each field's current value into global state, and
 * registers combo boxes and radio groups for dependency refreshes; on Load, InitialComboFilter
 * refreshes the lists and OnResize lays out the pages. Changing a list selection saves and
 * republishes its value and refreshes its dependent lists recursively. OK saves every editor into
 * its handler and sets an OK result only when every required field has a value.
 */
using System;
using System.Windows.Forms;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using System.Data;
using System.Collections.Generic;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.StdLib.CellTypes;
using LorleRen.MiriRex.StdLib.UI;
using System.Drawing;

namespace LorleRen.MiriRex.StdLib
{
    internal class MvRecordEditor : Form, IControlWithBackImage
    {
        private DataRow currentRow;
        private TableDescriptor tableDescriptor;
        /// <summary>
        /// When true, non-empty "&lt;table&gt;.&lt;field&gt;_def" global values become starting
        /// values; when false, OK marks an Unchanged row as Modified.
        /// </summary>
        private bool insert;
        private TabControl pages;

        private Bitmap backGroundImage;
        /// <summary>
        /// Setting this pushes the bitmap into each MvLabel and MvCheckBoxContainer on the tabs,
        /// each RadioGroup editor and the form's own labels; it walks the tab control, so it needs
        /// the constructor to have created it.
        /// </summary>
        public Bitmap BackImage
        {
            get { return this.backGroundImage; }
            set
            {
                this.backGroundImage = value;
                foreach (TabPage p in pages.TabPages)
                {
                    foreach (Control c in p.Controls)
                    {
                        if (c is MvLabel)
                            (c as MvLabel).BackImage = value;
                        if (c is MvCheckBoxContainer)
                            (c as MvCheckBoxContainer).BackImage = value;
                    }

                    foreach (Control c in editors)
                        if (c is RadioGroup)
                            (c as RadioGroup).SetBackImage(this.BackImage);
                }
                foreach (Control c in this.Controls)
                    if (c is MvLabel)
                        (c as MvLabel).BackImage = value;

            }
        }

        /// <summary>
        /// Editors in creation order; requirededitors holds the subset for required fields, which
        /// OK checks for null values.
        /// </summary>
        private List<Control> editors = new List<Control>();
        private List<Control> requirededitors = new List<Control>();

        /// <summary>
        /// comboFields maps each ComboBox or RadioGroup editor to its field, and comboCellsAndNames
        /// maps that field's name to its cell as a ListCell, whose RefreshValues reloads a child
        /// list; a field name appearing twice would make Add throw.
        /// </summary>
        private Dictionary<Control, FieldDescriptor> comboFields = new Dictionary<Control, FieldDescriptor>();
        private Dictionary<string, ListCell> comboCellsAndNames = new Dictionary<string, ListCell>();


        /// <summary>
        /// Top label that mirrors the form's Text through the TextChanged handler and is sized in
        /// OnResize.
        /// </summary>
        private MvLabel caption = new MvLabel();

        internal MvRecordEditor(DataRow row, TableDescriptor tableDescriptor, bool insert)
        {
            this.ControlBox = false;
            this.currentRow = row;
            this.tableDescriptor = tableDescriptor;
            this.insert = insert;

            caption.Dock = DockStyle.Top;
            caption.BackColor = this.BackColor;
            caption.BackImage = this.BackImage;
            this.Controls.Add(caption);

            this.Menu = new MainMenu();

            MenuItem mi = new MenuItem();
            mi.Text = Program.globalState.Translator.Translate("Core.MenuItem.Cancel", "Cancel");
            mi.Click += new EventHandler(cancelMenuItem_Click);
            this.Menu.MenuItems.Add(mi);

            mi = new MenuItem();
            mi.Text = Program.globalState.Translator.Translate("ok", "Ok");
            mi.Click += new EventHandler(okMenuItem_Click);
            this.Menu.MenuItems.Add(mi);

            pages = new TabControl();
            pages.TabPages.Clear();
            pages.Dock = DockStyle.Fill;
            pages.Height = this.ClientRectangle.Height;
            this.Controls.Add(pages);
            // Docking lays out controls from the back of the z-order, so bringing the tabs to the
            // front lets the top caption take its strip first and the tabs fill the rest.
            pages.BringToFront();

            // Maps each page name to its tab; a duplicate name still adds a second tab, but fields
            // only ever go to the first tab with that name.
            Dictionary<string, Control> panelpages = new Dictionary<string, Control>();
            foreach (TablePage tablePage in this.tableDescriptor.Pages)
            {
                TabPage page = new TabPage();
                page.Text = GS.Translator.Translate("panelpage." + tablePage.Name, tablePage.Caption);
                page.Name = tablePage.Name;
                page.AutoScroll = true;
                page.Paint += new PaintEventHandler(page_Paint);

                pages.TabPages.Add(page);
                if (!panelpages.ContainsKey(tablePage.Name))
                    panelpages.Add(tablePage.Name, page);
            }
            

            foreach (FieldDescriptor fieldDescriptor in tableDescriptor.Fields)
            {
                // Key fields never get an editor, and hidden fields get one only when they are
                // required.
                if (fieldDescriptor.Key)
                    continue;

                if (!fieldDescriptor.Visible && !fieldDescriptor.Required)
                    continue;

                MvLabel editorLabel = new MvLabel();
                // A "<table>.<field>_label" global overrides the translated caption; if it exists
                // but is empty the label stays blank, so a required field then shows just "*".
                if (Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_label"] != null)
                {
                    if (!String.IsNullOrEmpty(Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_label"].ToString()))
                        editorLabel.Text = Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_label"].ToString();
                }
                else
                {
                    editorLabel.Text = GS.Translator.Translate(this.tableDescriptor.Name + "." + fieldDescriptor.Name + ".caption", fieldDescriptor.Caption);
                }
                if (fieldDescriptor.Required)
                    editorLabel.Text = "*" + editorLabel.Text;

                editorLabel.BackImage = BackImage;
                editorLabel.BorderStyle = BorderStyle.FixedSingle;

                //Insertnél a default field értékete beállítom
                if (this.insert && Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_def"] != null && !String.IsNullOrEmpty(Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_def"].ToString()))
                {
                    (currentRow[fieldDescriptor.Name] as IDataHandler).Value = Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name + "_def"].ToString();
                }

                // Beállítom mindenkinek a globalba mindenkivd jelenelgi field state-jét
                Program.globalState[this.tableDescriptor.Name + "." + fieldDescriptor.Name] = (currentRow[fieldDescriptor.Name] as MvInterface.IDataHandler).Value;

                // The editor's Tag holds the cell's handler, which the save, refresh and OK code
                // use to write the editor's value back.
                Control editor = (currentRow[fieldDescriptor.Name] as MvInterface.IDataHandler).CreateEditor(new Rectangle());
                editor.Tag = (currentRow[fieldDescriptor.Name] as MvInterface.IDataHandler);

                // Only list-type editors join the dependency refresh; other editors are just
                // collected for saving and the required check.
                if (editor is ComboBox || editor is RadioGroup)
                {
                    comboFields.Add(editor, fieldDescriptor);
                    if (editor is ComboBox)
                        (editor as ComboBox).SelectedIndexChanged += new EventHandler(MvRecordEditor_SelectedIndexChanged);
                    else if (editor is RadioGroup)
                    {
                        (editor as RadioGroup).SelectedIndexChanged += new EventHandler(MvRecordEditor_SelectedIndexChanged);
                        (editor as RadioGroup).SetBackImage(this.BackImage);
                    }

                    comboCellsAndNames.Add(fieldDescriptor.Name, currentRow[fieldDescriptor.Name] as ListCell);
                }

                editors.Add(editor);
                if (fieldDescriptor.Required)
                    requirededitors.Add(editor);

                // Label and editor are added as a pair, label first, which OnResize relies on when
                // it steps through page controls two at a time; a field whose Page names no table
                // page throws here.
                panelpages[fieldDescriptor.Page].Controls.Add(editorLabel);
                panelpages[fieldDescriptor.Page].Controls.Add(editor);
            }

            this.TextChanged += new EventHandler(MvRecordEditor_TextChanged);
            this.Load += delegate { InitialComboFilter(); OnResize(EventArgs.Empty); }; // the pages exist now: filter their lists and lay them out
        }

        /// <summary>
        /// First refreshes every list without dependency parents, which cascades with reload true
        /// down to its children; then, for inserts, sets the "_def" defaults on list fields again
        /// after the lists are refreshed. Here a default is applied only when the global value is a
        /// non-empty string, while the constructor accepts any non-null value through ToString.
        /// </summary>
        private void InitialComboFilter()
        {
            foreach (Control c in comboFields.Keys)
            {
                if (comboFields[c].DependencyParentList == null || comboFields[c].DependencyParentList.Count == 0)
                {
                    MvRecordEditor_RefreshDependencyChildList(c, true);
                }
            }

            foreach (Control c in comboFields.Keys)
            {
                FieldDescriptor fieldDescriptor = comboFields[c];
                if (fieldDescriptor.Key)
                    continue;

                if (!fieldDescriptor.Visible && !fieldDescriptor.Required)
                    continue;

                if (insert && !string.IsNullOrEmpty(Program.globalState[tableDescriptor.Name + "." + fieldDescriptor.Name + "_def"] as String))
                    (currentRow[fieldDescriptor.Name] as IDataHandler).Value = Program.globalState[tableDescriptor.Name + "." + fieldDescriptor.Name + "_def"].ToString();
            }
        }

        void MvRecordEditor_TextChanged(object sender, EventArgs e)
        {
            this.caption.Text = this.Text;
        }
        /// <summary>
        /// Paints the form's background image across each tab, using the form's client area as the
        /// image bounds.
        /// </summary>
        void page_Paint(object sender, PaintEventArgs e)
        {
            if (BackImage != null)
            Program.globalState.PaintControlBackground(sender as Control, this.ClientRectangle, e.Graphics, this.BackImage);
        }

        /// <summary>
        /// Saves the editor into its handler and republishes the value, then for each dependent
        /// list field finds its editor, lets its ListCell refresh, and recurses into it. A child
        /// keeps reloading only if reload was true and RefreshValues returned true; otherwise its
        /// own children are still visited with reload false. The links must not form a cycle, since
        /// each step recurses without a visited check.
        /// </summary>
        private void MvRecordEditor_RefreshDependencyChildList(Control control, bool reload)
        {
            (control.Tag as IDataHandler).SaveEditorValue(control);
            Program.globalState[tableDescriptor.Name + "." + comboFields[control].Name] = (control.Tag as IDataHandler).Value;
            foreach (FieldDescriptor childFD in comboFields[control].DependencyChildList)
            {
                if (comboCellsAndNames.ContainsKey(childFD.Name))
                {
                    foreach (Control c2 in comboFields.Keys)
                    {
                        if (c2 is ComboBox || c2 is RadioGroup)
                        {
                            if (comboFields[c2].Name == childFD.Name)
                            {
                                MvRecordEditor_RefreshDependencyChildList(c2, comboCellsAndNames[childFD.Name].RefreshValues(c2, reload) && reload);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays the pages out again after the dependent lists have been refreshed.
        /// </summary>
        void MvRecordEditor_SelectedIndexChanged(object sender, EventArgs e)
        {
            MvRecordEditor_RefreshDependencyChildList(sender as Control, true);
            OnResize(e);
        }

        /// <summary>
        /// Every editor is saved first, so edited values count; a required field counts as empty
        /// only when its handler's Value is null. An Unchanged row being edited is marked Modified
        /// before the required check, so this happens even when OK is refused.
        /// </summary>
        void okMenuItem_Click(object sender, EventArgs e)
        {
            bool requiredFilled = true;
            foreach (Control c in editors)
                (c.Tag as IDataHandler).SaveEditorValue(c);
            foreach (Control c in requirededitors)
                if ((c.Tag as IDataHandler).Value == null)
                    requiredFilled = false;

            foreach (Control c in requirededitors)
                if ((c.Tag as IDataHandler).Value == null)
                {
                    requiredFilled = false;
                    break;
                }
                    


            if (!this.insert && this.currentRow.RowState == DataRowState.Unchanged)
                this.currentRow.SetModified();

            if (!requiredFilled)
            {
                // Returning without setting DialogResult keeps the dialog open for corrections.
                MessageBox.Show("Please fill all required field!");
                return;
            }

            this.DialogResult = DialogResult.OK;
        }

        void cancelMenuItem_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Lays each tab out as rows of label and editor, shifted by the scroll offset. Example:
        /// client width 240 and combo height 22 give label width (240 - 44) / 2 = 98, the editor at
        /// x = 10 + 98 + 5 = 113 and editor width 240 - 10 - 98 - 5 - 22 = 105.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Graphics g = this.CreateGraphics();

            int defaultControlHeight = new ComboBox().Height;

            // Resize can fire before the constructor creates the tab control, so layout is skipped
            // until then.
            if (pages == null)
                return;

            if (caption.Text != "" && caption.Text != null)
            {
                caption.TextAlign = StringAlignment.Center;
                Font captionFont;
                try { captionFont = new Font(FontFamily.GenericSansSerif, Convert.ToInt32(Program.globalState["appearance.font.size"]), FontStyle.Regular); }
                catch (Exception) { captionFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular); }
                // Allows 30 pixels per line, counting text width divided by label width plus one:
                // text 500 wide in a 240-wide label gives 500 / 240 = 2, so 90 pixels. The font
                // size comes from "appearance.font.size", with 10 used when no font can be made
                // from that value.
                caption.Height = 30 * (Convert.ToInt32(Convert.ToInt32(this.CreateGraphics().MeasureString(caption.Text, captionFont).Width) / caption.Width) + 1);
            }

            pages.Height = this.ClientRectangle.Height - caption.Height;

            foreach (TabPage page in pages.TabPages)
            {
                int translatePosition = 0;
                // AutoScrollPosition.Y is zero or negative once scrolled, so adding it keeps rows
                // in place relative to the scrolled content.
                if (!page.AutoScrollPosition.IsEmpty)
                    translatePosition = page.AutoScrollPosition.Y;
                int dialogMargin = 10;
                int controlSplitterMargin = 3;

                int labelWidth = (ClientSize.Width - 2 * defaultControlHeight) / 2;

                for (int i = 0; i < page.Controls.Count; i += 2)
                {
                    SizeF textSizeF = g.MeasureString(page.Controls[i].Text, this.Font);

                    page.Controls[i].Location = new Point(dialogMargin, controlSplitterMargin + translatePosition);
                    page.Controls[i + 1].Location = new Point(dialogMargin + labelWidth + 5, controlSplitterMargin + translatePosition);
                    page.Controls[i].Width = labelWidth;
                    page.Controls[i].Height = (int)textSizeF.Height + 5;

                    // Editors are at least one combo box tall and keep any greater height; the
                    // size is set in finally so it applies even if reading the height fails.
                    int height = defaultControlHeight;
                    try
                    {
                        if (page.Controls[i + 1].Height > height)
                            height = page.Controls[i + 1].Height;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        page.Controls[i + 1].Size = new Size(this.ClientSize.Width - dialogMargin - labelWidth - 5 - defaultControlHeight, height);
                        if (page.Controls[i + 1] is ComboBox)
                            (page.Controls[i + 1] as ComboBox).Select(0, 0); // a resized list shows its text from the start
                    }
                    // The next row starts below the taller of the pair plus a third of a combo
                    // height: label 18 and editor 22 with combo height 22 move down 22 + 7 = 29.
                    controlSplitterMargin += Math.Max(page.Controls[i].Height, page.Controls[i + 1].Height) + defaultControlHeight / 3;
                }
            }

            base.OnResize(e);
        }
    }
}
