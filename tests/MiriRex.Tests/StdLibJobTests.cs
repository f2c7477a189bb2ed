/*
 * Runs the standard library's actions end to end against the sample tasks table. Each test starts
 * an action through GS.Executor and hands StdLibProgram.WhileShown a list of steps, which are
 * applied in order to the windows that open. Results are read back from the grid, the registry and
 * the database. xUnit builds a new instance for every test, so the constructor's
 * StdLibProgram.ResetTasks call runs before each one, and the tests then assume the three sample
 * tasks. Taps are fed to the grid's protected mouse handlers through reflection, so the grid's own
 * hit-testing decides what a tap reaches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.StdLib;
using LorleRen.MiriRex.StdLib.CellTypes;
using LorleRen.MiriRex.StdLib.UI;
using Xunit;

namespace MiriRex.Tests
{
    // The StdLib jobs as the sample configuration joins them: actions by their stdlib.xml names through the
    // Executor, windows shown by the WindowManager, data from the sample database.
    public class StdLibJobTests
    {
        public StdLibJobTests()
        {
            Sample.Start();
            StdLibProgram.ResetTasks();
        }

        /// <summary>
        /// Pairs consecutive arguments as name and value, so Params("panel_name", "tasks") gives
        /// one entry. An odd count throws IndexOutOfRangeException at the last name, and a repeated
        /// name throws from Dictionary.Add.
        /// </summary>
        static Dictionary<string, object> Params(params string[] nameValues)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 0; i < nameValues.Length; i += 2)
                parameters.Add(nameValues[i], nameValues[i + 1]);
            return parameters;
        }

        static MvDataGrid Grid(Form form)
        {
            // Takes the grid of whatever window the WindowManager shows now; when that window is
            // not a StdPanel, the cast throws InvalidCastException.
            return ((StdPanel)GS.WindowManager.ActualWindow).mvDataGrid;
        }

        static string Cell(MvDataGrid grid, int row, int column)
        {
            // Returns the value at that grid row and column as text, taken from the grid's
            // indexer.
            return grid[row, column].ToString();
        }

        static object Scalar(string sql)
        {
            // Goes through the program's own connection, so a check sees exactly what the program
            // wrote.
            return GS.DatabaseConnection.ExecuteScalar(sql);
        }

        // a tap on the grid goes through its own mouse handlers
        static void Tap(MvDataGrid grid, int x, int y)
        {
            // The same arguments feed both handlers, so the grid sees a press and a release at one
            // point with the left button.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            // OnMouseDown and OnMouseUp are protected on Control, hence reflection. Invoke
            // dispatches virtually, so any override in the grid runs.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
        }

        static void TapCell(MvDataGrid grid, int row, int column)
        {
            // Taps the middle of the cell: for a 100x20 rectangle at (40, 60), the tap lands at
            // (90, 70).
            System.Drawing.Rectangle r = grid.GetCellBounds(row, column);
            Tap(grid, r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        static void ShowPanel(params Action<Form>[] steps)
        {
            // Opens the tasks panel, then applies the steps to the windows WhileShown reports, one
            // step per window, in order.
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.show_panel", Params("panel_name", "tasks")), steps);
        }

        /// <summary>
        /// All three steps act on one panel. The second step taps a header, so the third step sees
        /// the grid after that sort.
        /// </summary>
        [Fact]
        public void Panel_FillsSelectsSortsEditsInPlaceAndRefreshes()
        {
            ShowPanel(
                f =>
                {
                    MvDataGrid grid = Grid(f);
                    // The sample holds three tasks. The first row also fills the registry: its
                    // quoted title under tasks.title and its key under id.tasks.
                    Assert.Equal(3, ((DataTable)grid.DataSource).Rows.Count);
                    Assert.Equal("Mow the lawn", Cell(grid, 0, 1));
                    Assert.Equal("'Mow the lawn'", GS.RegistryHandler.Get("tasks.title"));
                    Assert.Equal(1, GS.RegistryHandler.Get("id.tasks"));
                    // Moving the current cell rewrites both registry entries for the new row, here
                    // row 1 with key 2.
                    grid.CurrentCell = new DataGridCell(1, 1);
                    Assert.Equal("'Write the report'", GS.RegistryHandler.Get("tasks.title"));
                    Assert.Equal(2, GS.RegistryHandler.Get("id.tasks"));
                    // With the title column current, std.sort orders the rows by title ascending.
                    // Sorting again on the same column turns the order round, so Write the report
                    // comes first.
                    GS.Executor.RunAction("std.sort", null);
                    Assert.Equal(new[] { "Book the train", "Mow the lawn", "Write the report" }, Enumerable.Range(0, 3).Select(r => Cell(grid, r, 1)));
                    grid.CurrentCell = new DataGridCell(0, 1);
                    GS.Executor.RunAction("std.sort", null);
                    Assert.Equal("Write the report", Cell(grid, 0, 1));
                },
                f =>
                {
                    MvDataGrid grid = Grid(f);
                    System.Drawing.Rectangle header = grid.GetCellBounds(0, 2);
                    // Five pixels above the first cell of column 2 falls in that column's header,
                    // so this tap goes through the grid's header handling.
                    Tap(grid, header.X + 5, header.Y - 5);
                },
                f =>
                {
                    // a tap on the header sorted by priority (the text: High, Low, Normal); the rows the grid shows are the table's rows
                    MvDataGrid grid = Grid(f);
                    Assert.Equal(new[] { "High", "Low", "Normal" }, Enumerable.Range(0, 3).Select(r => Cell(grid, r, 2)));
                    Assert.Equal(new[] { "High", "Low", "Normal" }, Enumerable.Range(0, 3).Select(r => ((DataTable)grid.DataSource).Rows[r][2].ToString()));
                    grid.CurrentCell = new DataGridCell(1, 1);
                    // A title sort after the header sort gives ascending titles again.
                    GS.Executor.RunAction("std.sort", null);
                    Assert.Equal(new[] { "Book the train", "Mow the lawn", "Write the report" }, Enumerable.Range(0, 3).Select(r => Cell(grid, r, 1)));
                    grid.CurrentCell = new DataGridCell(1, 1);
                    Assert.Equal("'Mow the lawn'", GS.RegistryHandler.Get("tasks.title"));
                    // The first tap makes the cell current and the second opens the in-place
                    // TextBox, which is found by a Tag holding the cell's IDataHandler.
                    TapCell(grid, 0, 1);
                    TapCell(grid, 0, 1);
                    TextBox editor = grid.Controls.OfType<TextBox>().Single(c => c.Tag is IDataHandler);
                    Assert.Equal("Book the train", editor.Text);
                    editor.Text = "Book the bus";
                    // Leaving the cell commits the edit. Row 0, after the title sort, is task 3,
                    // whose title changes while its priority stays 2.
                    grid.CurrentCell = new DataGridCell(1, 1);
                    Assert.Equal("Book the bus", Scalar("SELECT title FROM tasks WHERE id = 3"));
                    Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT priority FROM tasks WHERE id = 3")));
                    // The row is changed without going through the grid, so the new title can
                    // appear only if std.refresh reads the rows again.
                    GS.DatabaseConnection.ExecuteNonQuery("UPDATE tasks SET title = 'Book the plane' WHERE id = 3");
                    GS.Executor.RunAction("std.refresh", null);
                    Assert.Contains("Book the plane", Enumerable.Range(0, 3).Select(r => Cell(grid, r, 1)));
                });
        }

        // the key of the new row comes from sync.select_next_key, out of the key ranges the server gives a table
        [Fact]
        public void Panel_InsertsARowWithTheNextKeyOfItsTable()
        {
            // Gives the table named tasks (SyncTables id 50) the keys 500 to 599, currently at
            // 500, and empties tasks. A SqlCommandException, for example from CREATE TABLE when
            // SyncTableIDs already exists, is swallowed so that the remaining statements still
            // run.
            foreach (string sql in new[] { "CREATE TABLE [SyncTableIDs] ([id] int, [currentid] int, [endid] int, [startid] int, [usedup] bit, [active] bit, [tableid] int)",
                "DELETE FROM SyncTableIDs WHERE id = 50", "DELETE FROM SyncTables WHERE id = 50", "DELETE FROM tasks",
                "INSERT INTO SyncTables ([Id], [Name], [TableOrder]) VALUES (50, 'tasks', 50)",
                "INSERT INTO SyncTableIDs ([id], [currentid], [endid], [startid], [usedup], [active], [tableid]) VALUES (50, 500, 599, 500, 0, 1, 50)" })
                try { GS.DatabaseConnection.ExecuteNonQuery(sql); } catch (SqlCommandException) { }
            List<Action<Form>> steps = new List<Action<Form>>();
            // Each title adds two steps: open the insert form, then fill it and press Ok. The
            // braces in the second title must be stored exactly as typed.
            foreach (string title in new[] { "Paint the fence", "Fix the {gate}" })
            {
                steps.Add(f => GS.Executor.RunAction("std.show_insert_form", null));
                steps.Add(f =>
                {
                    MvRecordEditor editor = Editor();
                    Control[] page = editor.Controls.OfType<TabControl>().Single().TabPages[0].Controls.Cast<Control>().ToArray();
                    page.OfType<TextBox>().First().Text = title;
                    // Index 0 of the priority list is stored as 1, as the check on row 500 shows.
                    page.OfType<ComboBox>().First().SelectedIndex = 0;
                    Choose(editor, "Ok");
                });
            }
            steps.Add(f =>
            {
                Assert.Equal("Paint the fence", Scalar("SELECT title FROM tasks WHERE id = 500"));
                Assert.Equal("Fix the {gate}", Scalar("SELECT title FROM tasks WHERE id = 501"));
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT priority FROM tasks WHERE id = 500")));
                Assert.Equal(2, ((DataTable)Grid(f).DataSource).Rows.Count);
                // Keys 500 and 501 were handed out in turn, leaving currentid at 502.
                Assert.Equal(502L, Convert.ToInt64(Scalar("SELECT currentid FROM SyncTableIDs WHERE id = 50")));
                TapCell(Grid(f), 1, 1); // the table was empty before the first insert; Edit and Delete act on the current row
                Assert.Equal(1, Grid(f).CurrentCell.RowNumber);
                Assert.Equal("'Fix the {gate}'", GS.RegistryHandler.Get("tasks.title"));
            });
            ShowPanel(steps.ToArray());
        }

        [Fact]
        public void Panel_DeletesTheSelectedRows()
        {
            ShowPanel(f =>
            {
                MvDataGrid grid = Grid(f);
                foreach (int row in new[] { 0, 2 })
                {
                    // Five pixels left of column 0 falls in the row header, where a tap adds the
                    // row to the selection instead of moving the current cell.
                    System.Drawing.Rectangle r = grid.GetCellBounds(row, 0);
                    Tap(grid, r.X - 5, r.Y + r.Height / 2);
                }
                // Rows 0 and 2 are selected; tasks.id.2 holds the key of the second selected row
                // as text.
                Assert.Equal(2, GS.RegistryHandler.Get("tasks.Selected_Row_Count"));
                Assert.Equal("3", GS.RegistryHandler.Get("tasks.id.2"));
                // Every selected row leaves both the grid and the table, so only task 2 remains.
                GS.Executor.RunAction("std.delete_records", null);
                Assert.Equal(1, ((DataTable)grid.DataSource).Rows.Count);
                Assert.Equal("Write the report", Cell(grid, 0, 1));
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT count(*) FROM tasks")));
                Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT id FROM tasks")));
            });
        }

        // the device's grid has no new-row line: a tap under the last row keeps the panel and its rows
        [Fact]
        public void Panel_OffersNoLineUnderTheLastRow()
        {
            ShowPanel(f =>
            {
                MvDataGrid grid = Grid(f);
                System.Drawing.Rectangle last = grid.GetCellBounds(2, 1);
                // The point lies half a row below the last row. The current row must stay among
                // the three rows, and the registry must still hold the first task.
                Tap(grid, last.X + last.Width / 2, last.Bottom + last.Height / 2);
                Assert.True(grid.CurrentCell.RowNumber < 3);
                Assert.Equal("'Mow the lawn'", GS.RegistryHandler.Get("tasks.title"));
            });
        }

        [Fact]
        public void Panel_TapPicksARowAfterARefresh()
        {
            ShowPanel(f =>
            {
                MvDataGrid grid = Grid(f);
                // The refresh reloads the rows, and the tap after it must still map to row 1 of
                // the reloaded data.
                GS.Executor.RunAction("std.refresh", null);
                TapCell(grid, 1, 1);
                Assert.Equal("'Write the report'", GS.RegistryHandler.Get("tasks.title"));
            });
        }

        [Fact]
        public void Panel_ResizedToNoWidthLaysOutWithoutAnError()
        {
            ShowPanel(f =>
            {
                StdPanel panel = (StdPanel)GS.WindowManager.ActualWindow;
                // A zero width must pass down to the grid without layout throwing.
                panel.Width = 0;
                Assert.Equal(0, Grid(f).Width);
            });
        }

        [Fact]
        public void Panel_ShowsTheStatusText()
        {
            ShowPanel(f =>
            {
                // The text must appear in the single Label of the panel's single
                // StatusButtonContainer.
                GS.WindowManager.SetStatusText("3 tasks");
                Assert.Equal("3 tasks", f.Controls.OfType<StatusButtonContainer>().Single().Controls.OfType<Label>().Single().Text);
            });
        }

        // with the key column hidden, the grid's columns are not the table's: a move along the row puts the value of the cell it reaches in the registry
        [Fact]
        public void Panel_MoveAlongARowWithAHiddenColumnPutsTheCellsValueInTheRegistry()
        {
            // Hiding id shifts the grid's columns one place against the table's. The finally block
            // restores it because this field descriptor is shared by every later test.
            FieldDescriptor id = Program.globalState.Tables["tasks"].Fields.Single(f => f.Name == "id");
            id.Visible = false;
            try
            {
                ShowPanel(f =>
                {
                    MvDataGrid grid = Grid(f);
                    grid.CurrentCell = new DataGridCell(1, 0);
                    GS.RegistryHandler.Set("tasks.priority", null); // another job used the key meanwhile
                    // With id hidden, grid column 1 holds priority, so moving there must write
                    // that cell's value, as the text 3, under tasks.priority.
                    grid.CurrentCell = new DataGridCell(1, 1);
                    Assert.Equal("3", GS.RegistryHandler.Get("tasks.priority"));
                });
            }
            finally
            {
                id.Visible = true;
            }
        }

        [Fact]
        public void ItemsPanel_ShowsTheWholeItemNames()
        {
            // Compares the width of the name column with the 11 characters of Screwdriver.
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.show_panel", Params("panel_name", "items")),
                f => Assert.True(((MvDataGridColumn)Grid(f).TableStyles[0].GridColumnStyles["name"]).Width >= "Screwdriver".Length));
        }

        /// <summary>
        /// Builds one filter row as the condition form would. It creates a handler from the field's
        /// data type, puts value as text into that handler's condition editor, and uses the field's
        /// position among the table's fields as ColumnNumber.
        /// </summary>
        static ConditionItem Item(BoolOperators boolOperator, bool not, string field, ConditionOperator op, string value)
        {
            TableDescriptor table = Program.globalState.Tables["tasks"];
            FieldDescriptor fd = table.Fields.Single(f => f.Name == field);
            IDataHandler cell = fd.DataTypeFactory.CreateDataType(fd.Parameters).CreateHandler();
            Control editor = cell.CreateConditionEditor();
            editor.Text = value;
            return new ConditionItem { BoolOperator = boolOperator, Not = not, ColumnNumber = table.Fields.IndexOf(fd), Operator = op, CurrentCell = cell, editor = editor };
        }

        /// <summary>
        /// Replaces the condition of the single open ConditionForm with these items and presses its
        /// Ok. Single throws unless exactly one such form is open.
        /// </summary>
        static void Filter(params ConditionItem[] items)
        {
            ConditionForm form = Application.OpenForms.OfType<ConditionForm>().Single();
            Condition condition = new Condition();
            condition.ConditionList.AddRange(items);
            form.Cond = condition;
            form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Ok").PerformClick();
        }

        /// <summary>
        /// Contains with O keeps the two titles with a lowercase o, so the match ignores case; the
        /// NOT item on priority High removes Write the report. The hours cases split the three
        /// tasks around 3.
        /// </summary>
        [Theory]
        [InlineData("title", ConditionOperator.Contains, "O", true, "Mow the lawn|Book the train")]
        [InlineData("hours", ConditionOperator.GreaterThan, "3", false, "Write the report")]
        [InlineData("hours", ConditionOperator.LessThen, "3", false, "Mow the lawn|Book the train")]
        public void Filter_KeepsTheRowsThatMeetTheConditions(string field, ConditionOperator op, string value, bool andNotHigh, string expected)
        {
            ShowPanel(
                f => GS.Executor.RunAction("std.show_filter", null),
                f =>
                {
                    if (andNotHigh)
                        Filter(Item(BoolOperators.AND, false, field, op, value), Item(BoolOperators.AND, true, "priority", ConditionOperator.Equal, "High"));
                    else
                        Filter(Item(BoolOperators.AND, false, field, op, value));
                },
                f =>
                {
                    MvDataGrid grid = Grid(f);
                    Assert.Equal(expected.Split('|'), Enumerable.Range(0, ((DataTable)grid.DataSource).Rows.Count).Select(r => Cell(grid, r, 1)));
                });
        }

        // an empty title and an empty list meet no Contains
        [Fact]
        public void Filter_ContainsSkipsEmptyCells()
        {
            // Task 3 gets an empty title and a NULL subcategory, so it meets neither Contains.
            // Write the report comes in through the OR item on subcategory.
            GS.DatabaseConnection.ExecuteNonQuery("UPDATE tasks SET title = '', subcategory = NULL WHERE id = 3");
            ShowPanel(
                f => GS.Executor.RunAction("std.show_filter", null),
                f => Filter(Item(BoolOperators.AND, false, "title", ConditionOperator.Contains, "lawn"), Item(BoolOperators.OR, false, "subcategory", ConditionOperator.Contains, "fi")),
                f =>
                {
                    MvDataGrid grid = Grid(f);
                    Assert.Equal(new[] { "Mow the lawn", "Write the report" }, Enumerable.Range(0, ((DataTable)grid.DataSource).Rows.Count).Select(r => Cell(grid, r, 1)));
                });
        }

        [Fact]
        public void Filter_ThenAnEditUpdatesTheShownRowOnly()
        {
            // The filter leaves one row, Write the report, whose key is 2. After the edit, the
            // table still has three rows and only key 2 has the new title.
            ShowPanel(
                f => GS.Executor.RunAction("std.show_filter", null),
                f => Filter(Item(BoolOperators.AND, false, "hours", ConditionOperator.GreaterThan, "3")),
                f =>
                {
                    MvDataGrid grid = Grid(f);
                    TapCell(grid, 0, 1);
                    TapCell(grid, 0, 1);
                    grid.Controls.OfType<TextBox>().Single(c => c.Tag is IDataHandler).Text = "Write the summary";
                    // Moving to another column commits the in-place edit.
                    grid.CurrentCell = new DataGridCell(0, 2);
                });
            Assert.Equal(3L, Convert.ToInt64(Scalar("SELECT count(*) FROM tasks")));
            Assert.Equal("Write the summary", Scalar("SELECT title FROM tasks WHERE id = 2"));
        }

        static MvRecordEditor Editor()
        {
            // Single throws when no record editor or more than one is open.
            return Application.OpenForms.OfType<MvRecordEditor>().Single();
        }

        static void Choose(Form form, string text)
        {
            // Clicks the top-level menu item with that text; the item must be unique.
            form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
        }

        /// <summary>
        /// Both actions open an editor on the current row, the first task, with the tab pages Task
        /// and Plan.
        /// </summary>
        [Theory]
        [InlineData("std.show_record_editor")]
        [InlineData("std.show_field_editor")]
        public void RecordEditor_SavesTheCurrentRowAndChecksRequiredFields(string action)
        {
            TextBox title = null;
            ShowPanel(
                f => GS.Executor.RunAction(action, null),
                f =>
                {
                    MvRecordEditor editor = Editor();
                    Assert.Equal(new[] { "Task", "Plan" }, editor.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Text));
                    title = (TextBox)editor.Controls.OfType<TabControl>().Single().TabPages[0].Controls.Cast<Control>().First(c => c is TextBox);
                    Assert.Equal("Mow the lawn", title.Text);
                    // A size above 1x1 shows that the editor has laid out the title box.
                    Assert.True(title.Width > 1 && title.Height > 1);
                    // Emptying the required title and pressing Ok must bring up a message while
                    // the editor stays open.
                    title.Text = "";
                    Choose(editor, "Ok");
                },
                f =>
                {
                    // the required title is empty: a message, and the editor stays open
                    Form message = Application.OpenForms.Cast<Form>().Last();
                    Assert.NotNull(Application.OpenForms.OfType<MvRecordEditor>().SingleOrDefault());
                    Assert.IsNotType<MvRecordEditor>(message);
                    message.Close();
                },
                f =>
                {
                    // title still refers to the editor's box because the editor stayed open.
                    title.Text = "Mow the meadow";
                    Choose(Editor(), "Ok");
                },
                f =>
                {
                    // After the save the editor has closed, and both the database and grid row 0
                    // show the new title.
                    Assert.Empty(Application.OpenForms.OfType<MvRecordEditor>());
                    Assert.Equal("Mow the meadow", Scalar("SELECT title FROM tasks WHERE id = 1"));
                    Assert.Equal("Mow the meadow", Cell(Grid(f), 0, 1));
                });
        }

        static TabPage EditorPage()
        {
            return Editor().Controls.OfType<TabControl>().Single().TabPages[0];
        }

        // the third task's subcategory is the second of its category's options
        [Fact]
        public void RecordEditor_SelectsTheOptionOfTheRow()
        {
            ShowPanel(
                f =>
                {
                    // Row 2 is the third task; the editor must open on its values.
                    Grid(f).CurrentCell = new DataGridCell(2, 1);
                    GS.Executor.RunAction("std.show_record_editor", null);
                },
                f =>
                {
                    RadioGroup subcategory = EditorPage().Controls.OfType<RadioGroup>().Single();
                    Assert.Equal(new[] { "Office", "Travel" }, subcategory.Controls.Cast<Control>().Select(c => c.Text));
                    Assert.Equal(1, subcategory.GetSelectedIndex());
                });
        }

        // a tabledef may list a dependent field before its parent: once the editor is open, its list follows the parent's default
        [Fact]
        public void InsertForm_FiltersADependentListByItsParentsDefault()
        {
            // Moves subcategory to position 1, ahead of category, and sets category's default to 2
            // through tasks.category_def. The finally block puts subcategory back right after
            // category and clears the default, because this field list is shared by every later
            // test.
            List<FieldDescriptor> fields = Program.globalState.Tables["tasks"].Fields;
            FieldDescriptor subcategory = fields.Single(f => f.Name == "subcategory");
            fields.Remove(subcategory);
            fields.Insert(1, subcategory);
            GS.RegistryHandler.Set("tasks.category_def", "2");
            try
            {
                ShowPanel(
                    f => GS.Executor.RunAction("std.show_insert_form", null),
                    f => Assert.Equal(new[] { "Office", "Travel" }, EditorPage().Controls.OfType<RadioGroup>().Single().Controls.Cast<Control>().Select(c => c.Text)));
            }
            finally
            {
                GS.RegistryHandler.Set("tasks.category_def", null);
                fields.Remove(subcategory);
                fields.Insert(fields.IndexOf(fields.Single(f => f.Name == "category")) + 1, subcategory);
            }
        }

        [Fact]
        public void RecordEditor_LeavesAnEmptyTimeEmpty()
        {
            // Task 2 has no remind time, so a save that changes only the title must leave remind
            // NULL.
            ShowPanel(
                f =>
                {
                    Grid(f).CurrentCell = new DataGridCell(1, 1);
                    GS.Executor.RunAction("std.show_record_editor", null);
                },
                f =>
                {
                    EditorPage().Controls.OfType<TextBox>().First().Text = "Write the summary";
                    Choose(Editor(), "Ok");
                });
            Assert.Equal("Write the summary", Scalar("SELECT title FROM tasks WHERE id = 2"));
            Assert.Equal(DBNull.Value, Scalar("SELECT remind FROM tasks WHERE id = 2"));
        }

        [Fact]
        public void EntryForm_PutsTheEnteredValuesInTheRegistry()
        {
            // The entry form opens empty under the given caption. On Ok its values go to the
            // registry under tasks.field, and the priority chosen at index 2 is stored as 3.
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.show_entry_form", Params("tablename", "tasks", "caption", "New task")),
                f =>
                {
                    MvRecordEditor editor = Editor();
                    Assert.Equal("New task", editor.Text);
                    TextBox title = (TextBox)editor.Controls.OfType<TabControl>().Single().TabPages[0].Controls.Cast<Control>().First(c => c is TextBox);
                    Assert.Equal("", title.Text);
                    title.Text = "Water the plants";
                    ComboBox priority = (ComboBox)editor.Controls.OfType<TabControl>().Single().TabPages[0].Controls.Cast<Control>().First(c => c is ComboBox);
                    priority.SelectedIndex = 2;
                    Choose(editor, "Ok");
                });
            Assert.Equal("Water the plants", GS.RegistryHandler.Get("tasks.title"));
            Assert.Equal(3, GS.RegistryHandler.Get("tasks.priority"));
        }

        // every data type named in tabledef reaches its cell and editor; the list of a dependent field follows its parent
        [Theory]
        [InlineData("id", typeof(IntCell), typeof(TextBox))]
        [InlineData("title", typeof(TextEditorCell), typeof(TextBox))]
        [InlineData("priority", typeof(ListCell), typeof(ComboBox))]
        [InlineData("category", typeof(ListCell), typeof(ComboBox))]
        [InlineData("subcategory", typeof(ListCell), typeof(RadioGroup))]
        [InlineData("due", typeof(DateCell), typeof(DateTimePicker))]
        [InlineData("started", typeof(DateTimeCell), typeof(DateTimePicker))]
        [InlineData("remind", typeof(TimeCell), typeof(TimeEditorCell))]
        [InlineData("progress", typeof(SliderCell), typeof(SliderCellEditor))]
        [InlineData("attachment", typeof(FileCell), typeof(FileEditor))]
        public void DataTypes_CreateTheirCellsAndEditors(string field, Type cellType, Type editorType)
        {
            // Each field's handler must have the given type, and its editor for a 200x20 rectangle
            // must be of the given editor type.
            FieldDescriptor fd = Program.globalState.Tables["tasks"].Fields.Single(f => f.Name == field);
            IDataHandler cell = fd.DataTypeFactory.CreateDataType(fd.Parameters).CreateHandler();
            Assert.IsType(cellType, cell);
            // Category 2 in the registry is the value that the dependent subcategory list filters
            // by.
            GS.RegistryHandler.Set("tasks.category", 2);
            // Date and time fields get a DateTime; every other field gets 1.
            cell.Value = field == "remind" || field == "due" || field == "started" ? (object)new System.DateTime(2026, 1, 2, 9, 45, 0) : 1;
            Control editor = cell.CreateEditor(new System.Drawing.Rectangle(0, 0, 200, 20));
            Assert.IsAssignableFrom(editorType, editor);
            if (editor is RadioGroup)
            {
                Assert.Contains("category", fd.DependencyParentList.Select(p => p.Name));
                (cell as ListCell).RefreshValues(editor, true);
                Assert.Equal(new[] { "Office", "Travel" }, editor.Controls.Cast<Control>().Select(c => c.Text));
            }
            if (editor is TimeEditorCell)
                Assert.Equal(new System.DateTime(2026, 1, 2, 9, 45, 0).Ticks, (editor as TimeEditorCell).Value);
            if (field == "category")
                Assert.Equal(new[] { "Home", "Work" }, (editor as ComboBox).Items.Cast<object>().Select(i => i.ToString()));
        }

        // the slider editor fills the rectangle it is given; a pointer over it without a button pressed moves nothing
        [Fact]
        public void SliderEditor_FillsItsRectangleAndMovesOnlyWhilePressed()
        {
            FieldDescriptor fd = Program.globalState.Tables["tasks"].Fields.Single(f => f.Name == "progress");
            IDataHandler cell = fd.DataTypeFactory.CreateDataType(fd.Parameters).CreateHandler();
            cell.Value = 50;
            SliderCellEditor editor = (SliderCellEditor)cell.CreateEditor(new System.Drawing.Rectangle(0, 0, 200, 20));
            Control panel = editor.Controls[0];
            // The inner panel is 2 pixels smaller than the 200x20 rectangle each way, and the
            // slider is as tall as that panel.
            Assert.Equal(new System.Drawing.Size(198, 18), panel.Size);
            Control slider = panel.Controls[0];
            Assert.Equal(18, slider.Height);
            // A move with no button pressed goes to the protected OnMouseMove by reflection; the
            // value must stay at 50.
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 5, 0) });
            Assert.Equal(50.0, editor.Value);
        }

        static System.Drawing.Bitmap OnScreen(Control control)
        {
            // Copies the screen at the control's place, so the result shows the control's own
            // pixels only while it is shown and uncovered.
            System.Drawing.Bitmap shot = new System.Drawing.Bitmap(control.Width, control.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shot))
                g.CopyFromScreen(control.PointToScreen(System.Drawing.Point.Empty), System.Drawing.Point.Empty, control.Size);
            return shot;
        }

        // two time editors on a form: each clock shows its own hands
        [Fact]
        public void TimeEditors_EachClockShowsItsOwnTime()
        {
            FieldDescriptor fd = Program.globalState.Tables["tasks"].Fields.Single(f => f.Name == "remind");
            Form form = new Form();
            // Editors for hours 3 and 9 are placed at x 60 and x 180 with width 100, so they do
            // not overlap.
            foreach (int hour in new[] { 3, 9 })
            {
                IDataHandler cell = fd.DataTypeFactory.CreateDataType(fd.Parameters).CreateHandler();
                cell.Value = new System.DateTime(2026, 1, 2, hour, 30, 0);
                form.Controls.Add(cell.CreateEditor(new System.Drawing.Rectangle(hour * 20, 0, 100, 20)));
            }
            form.Show();
            try
            {
                // Lets the new form lay out and paint before each clock is forced to repaint and
                // then captured.
                Application.DoEvents();
                AnalogHour[] clocks = form.Controls.Cast<Control>().Select(e => e.Controls.OfType<AnalogHour>().Single()).ToArray();
                foreach (AnalogHour clock in clocks)
                {
                    clock.Invalidate();
                    clock.Update();
                }
                System.Drawing.Bitmap first = OnScreen(clocks[0]), second = OnScreen(clocks[1]);
                // A single differing pixel is enough to pass; identical bitmaps would mean both
                // clocks drew the same hands.
                Assert.True(Enumerable.Range(0, first.Width * first.Height).Any(i => first.GetPixel(i % first.Width, i / first.Width) != second.GetPixel(i % first.Width, i / first.Width)));
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// With source file, the viewer reads the named file. With source db, it reads the body
        /// field of the pages row whose name is news.
        /// </summary>
        [Theory]
        [InlineData("file", "filename", "help.html", "Tasks</b> panel")]
        [InlineData("db", "idvalue", "news", "<h1>News</h1>")]
        public void HtmlViewer_ShowsAFileOrAField(string source, string name, string value, string expected)
        {
            global::MiriRex.StdLib.UI.MvHtmlViewer viewer = null;
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.show_html_viewer",
                Params("source", source, name, value, "caption", "Help", "table", "pages", "field", "body", "idfieldname", "name")),
                f => viewer = (global::MiriRex.StdLib.UI.MvHtmlViewer)GS.WindowManager.ActualWindow);
            Assert.Contains(expected, viewer.HtmlDocument);
        }

        /// <summary>
        /// A valid expression puts 9 under calc.test. An invalid one, with show_warnings set to 1,
        /// opens a window titled E R R O R and leaves an empty string.
        /// </summary>
        [Theory]
        [InlineData("(1+2)*3", "", "9")]
        [InlineData("2+*3", "1", "")]
        public void Calculator_PutsTheResultInItsReturnKey(string input, string showWarnings, string expected)
        {
            bool warned = false;
            // warned is true only when the window that opens carries that title, and the window is
            // closed either way.
            Action<Form>[] closeWarning = { f => { warned = f.Text == "E R R O R"; f.Close(); } };
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("math.calculate", Params("input", input, "return_key", "calc.test", "show_warnings", showWarnings)),
                showWarnings == "1" ? closeWarning : new Action<Form>[0]);
            Assert.Equal(expected, GS.RegistryHandler.Get("calc.test"));
            Assert.Equal(showWarnings == "1", warned);
        }

        [Fact]
        public void Loop_RunsAFunctionNTimesOrWhileAKeyKeepsItsValue()
        {
            List<string> seen = new List<string>();
            // The tools menu runs both functions. count opens three windows while count.i goes 0,
            // 1, 2. again shows again.n 0 and 1 and repeats after Yes; after No, the last window
            // reads the answer No under again and closes the current window.
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.show_menu", Params("menu_name", "tools")),
                f => GS.Executor.RunFunction("count"),
                f => { seen.Add(GS.RegistryHandler.Get("count.i") as string); f.Close(); },
                f => { seen.Add(GS.RegistryHandler.Get("count.i") as string); f.Close(); },
                f => { seen.Add(GS.RegistryHandler.Get("count.i") as string); f.Close(); },
                f => GS.Executor.RunFunction("again"),
                f => { seen.Add(GS.RegistryHandler.Get("again.n") as string); StdLibProgram.Press(f, "Yes"); },
                f => { seen.Add(GS.RegistryHandler.Get("again.n") as string); StdLibProgram.Press(f, "No"); },
                f => { seen.Add(GS.RegistryHandler.Get("again") as string); GS.WindowManager.CloseWindow(); });
            Assert.Equal(new[] { "0", "1", "2", "0", "1", "No" }, seen);
        }

        [Theory]
        [InlineData("yesno", "No", "answer", "No")]
        [InlineData("okcancel", "Cancel", null, "Cancel")]
        public void MessageBox_PutsTheAnswerInItsReturnKey(string buttons, string press, string returnKey, string expected)
        {
            // The return_key entry is added only when a key is given.
            Dictionary<string, object> parameters = Params("message", "Is the store open?", "buttons", buttons);
            if (returnKey != null)
                parameters.Add("return_key", returnKey);
            StdLibProgram.WhileShown(() => GS.Executor.RunAction("std.message_box", parameters), f => StdLibProgram.Press(f, press));
            // Without return_key, the answer is read from Dialog.Result.
            Assert.Equal(expected, GS.RegistryHandler.Get(returnKey ?? "Dialog.Result"));
        }
    }
}
