/*
 * Edits a grid filter as rows of controls: each row has a bool-operator combo, a not check box, a
 * column combo, an operator combo and a value editor made by the chosen column's cell. Setting
 * Cond adds rows for an existing Condition, and the Ok menu item turns the rows back into a new
 * Condition through ReadLines. The rows are held twice, as child controls of the lines panel and
 * as arrays in lineControls, which ReadLines walks, so Clear must empty both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib
{
    /// <summary>
    /// Filter of a grid: its items are joined left to right by their BoolOperator.
    /// </summary>
    internal class Condition
    {
        public List<ConditionItem> ConditionList = new List<ConditionItem>();
    }

    /// <summary>
    /// One "[AND|OR] [NOT] column operator value" line of a filter; the value is in the editor
    /// that the column's cell (CurrentCell) created.
    /// </summary>
    internal class ConditionItem
    {
        public BoolOperators BoolOperator = BoolOperators.AND;
        public bool Not;
        /// <summary>
        /// Index into tableDescriptor.Fields, the list of all fields, not into the filtered list
        /// that the column combo shows.
        /// </summary>
        public int ColumnNumber;
        public ConditionOperator Operator;
        public IDataHandler CurrentCell;
        /// <summary>
        /// Kept so that reopening the form puts this same control, with the value typed into it,
        /// back on its row.
        /// </summary>
        public Control editor;
    }

    /// <summary>
    /// Dialog that edits the filter of a grid (MvDataGrid.ShowFilterWindow), one line per condition.
    /// </summary>
    internal class ConditionForm : Form, IControlWithBackImage
    {
        /// <summary>
        /// Parallel arrays: operatorTexts[i] is the text shown for operators[i]. The op combo holds
        /// only the texts, and the operator is found again with Array.IndexOf on the text.
        /// Operators missing here, such as NotEquals, can't be picked in this dialog.
        /// </summary>
        private static ConditionOperator[] operators = { ConditionOperator.Smaller, ConditionOperator.Equals, ConditionOperator.Bigger, ConditionOperator.Contains };
        private static string[] operatorTexts = { "<", "=", ">", "~" };

        private TableDescriptor tableDescriptor;
        private Condition cond = new Condition();
        private Panel lines = new Panel();
        /// <summary>
        /// One five-slot array per row, in display order; slot 4 is the value editor and stays null
        /// until a column is chosen.
        /// </summary>
        private List<Control[]> lineControls = new List<Control[]>();

        private Bitmap backImage;
        public Bitmap BackImage
        {
            get { return backImage; }
            set
            {
                backImage = value;
                // The lines panel fills the form and covers it, so the image is put on the panel
                // to be seen.
                lines.BackgroundImage = value;
            }
        }

        public ConditionForm(TableDescriptor tableDescriptor)
        {
            this.tableDescriptor = tableDescriptor;
            this.ControlBox = false;
            this.Text = GS.Translator.Translate("Core.Filter", "Filter");
            lines.Dock = DockStyle.Fill;
            lines.AutoScroll = true;
            Controls.Add(lines);

            Menu = new MainMenu();
            // Cancel leaves cond as it was, so Cond still returns the filter the form was opened
            // with.
            AddMenuItem("Core.MenuItem.Cancel", "Cancel", delegate { DialogResult = DialogResult.Cancel; });
            AddMenuItem("Core.Filter.Add", "Add", delegate { AddLine(null); });
            // Removes every row; cond is replaced only when Ok is chosen.
            AddMenuItem("Core.Filter.Clear", "Clear", delegate { lines.Controls.Clear(); lineControls.Clear(); });
            AddMenuItem("ok", "Ok", delegate { cond = ReadLines(); DialogResult = DialogResult.OK; });
        }

        public Condition Cond
        {
            get { return cond; }
            // Rows are appended to any already present; the setter doesn't clear the panel first.
            set
            {
                cond = value;
                foreach (ConditionItem item in value.ConditionList)
                    AddLine(item);
            }
        }

        private void AddMenuItem(string key, string text, EventHandler click)
        {
            MenuItem mi = new MenuItem();
            mi.Text = GS.Translator.Translate(key, text);
            mi.Click += click;
            Menu.MenuItems.Add(mi);
        }

        // A line: bool operator, not, column, operator, value editor
        private void AddLine(ConditionItem item)
        {
            ComboBox boolOperator = new ComboBox();
            boolOperator.DropDownStyle = ComboBoxStyle.DropDownList;
            boolOperator.Items.AddRange(new object[] { BoolOperators.AND, BoolOperators.OR });
            // The enum is cast to an int and used as the combo index, so the int values of AND and
            // OR must equal their places in Items, 0 and 1.
            boolOperator.SelectedIndex = item == null ? 0 : (int)item.BoolOperator;
            // The first row has nothing before it to join, so its bool operator is hidden. It
            // still keeps its place in the layout, and ReadLines still reads it, AND by default.
            boolOperator.Visible = lineControls.Count > 0;
            CheckBox not = new CheckBox();
            not.Text = GS.Translator.Translate("Core.Filter.Not", "not");
            not.Checked = item != null && item.Not;
            ComboBox column = new ComboBox();
            column.DropDownStyle = ComboBoxStyle.DropDownList;
            ComboBox op = new ComboBox();
            op.DropDownStyle = ComboBoxStyle.DropDownList;
            Control[] line = new Control[] { boolOperator, not, column, op, null };
            // Rows stack by combo height plus a 4-pixel gap; with a height of 21 the third row
            // (Count 2) gets top = 2*25+4 = 54.
            int top = lineControls.Count * (boolOperator.Height + 4) + 4;
            int left = 4;
            // Controls are placed left to right, the column combo 120 wide and the others 60: left
            // runs 4, 68, 132, 256, and ends at 320, where the handler below puts the value
            // editor.
            foreach (Control c in line)
                if (c != null)
                {
                    c.Top = top;
                    c.Left = left;
                    c.Width = c == column ? 120 : 60;
                    left += c.Width + 4;
                    lines.Controls.Add(c);
                }
            lineControls.Add(line);

            // Hooked before the column combo is filled, so setting SelectedIndex further down
            // fires it. Each column choice makes a fresh handler from the field's data type
            // factory, lists the operators it supports and replaces the value editor. The handler
            // goes into the editor's Tag, where ReadLines finds it.
            column.SelectedIndexChanged += delegate
            {
                FieldDescriptor field = (FieldDescriptor)((object[])column.Tag)[column.SelectedIndex];
                IDataHandler cell = field.DataTypeFactory.CreateDataType(field.Parameters).CreateHandler();
                op.Items.Clear();
                for (int i = 0; i < operators.Length; i++)
                    if (cell.IsOperatorSupported(operators[i]))
                        op.Items.Add(operatorTexts[i]);
                // -1 when the cell supports none of the four operators; ReadLines then skips the
                // row.
                op.SelectedIndex = op.Items.Count > 0 ? 0 : -1;
                if (line[4] != null)
                    lines.Controls.Remove(line[4]);
                line[4] = cell.CreateConditionEditor();
                line[4].Tag = cell;
                line[4].SetBounds(left, top, 120, boolOperator.Height);
                lines.Controls.Add(line[4]);
            };

            // Only visible, filterable fields with a factory are offered. This list and
            // column.Items are filled in step, so column.Tag maps a combo index back to its
            // FieldDescriptor.
            List<object> fields = new List<object>();
            foreach (FieldDescriptor field in tableDescriptor.Fields)
                if (field.Visible && field.Filter && field.DataTypeFactory != null)
                {
                    fields.Add(field);
                    column.Items.Add(GS.Translator.Translate(tableDescriptor.Name + "." + field.Name + ".caption", field.Caption));
                }
            column.Tag = fields.ToArray();
            if (item == null)
            {
                column.SelectedIndex = fields.Count > 0 ? 0 : -1;
                return;
            }
            // Maps the stored index into all fields to its place in the filtered list. This fires
            // the handler, which builds a default editor; that editor is then swapped for the
            // item's own editor to keep its value.
            column.SelectedIndex = fields.IndexOf(tableDescriptor.Fields[item.ColumnNumber]);
            op.SelectedItem = operatorTexts[Array.IndexOf(operators, item.Operator)];
            lines.Controls.Remove(line[4]);
            line[4] = item.editor;
            line[4].Tag = item.CurrentCell;
            lines.Controls.Add(line[4]);
        }

        /// <summary>
        /// Builds a new Condition from the rows in order. Rows with no column or no operator chosen
        /// are skipped, and the column goes back to its index in tableDescriptor.Fields.
        /// </summary>
        private Condition ReadLines()
        {
            Condition condition = new Condition();
            foreach (Control[] line in lineControls)
            {
                ComboBox column = line[2] as ComboBox;
                ComboBox op = line[3] as ComboBox;
                if (column.SelectedIndex < 0 || op.SelectedIndex < 0)
                    continue;
                ConditionItem item = new ConditionItem();
                item.BoolOperator = (BoolOperators)(line[0] as ComboBox).SelectedItem;
                item.Not = (line[1] as CheckBox).Checked;
                item.ColumnNumber = tableDescriptor.Fields.IndexOf((FieldDescriptor)((object[])column.Tag)[column.SelectedIndex]);
                item.Operator = operators[Array.IndexOf(operatorTexts, op.SelectedItem)];
                item.editor = line[4];
                item.CurrentCell = line[4].Tag as IDataHandler;
                condition.ConditionList.Add(item);
            }
            return condition;
        }
    }
}
