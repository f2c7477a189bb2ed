/*
 * Shows one configured database table in a Windows Forms DataGrid whose cells hold IDataHandler
 * objects, with columns bound to each handler's Value. The constructor builds a data type per
 * field, a column style per visible field and the two tables, then loads rows with FillTable and
 * wires the mouse, scroll bar and timer handlers. Mouse-down and mouse-up feed two timers that
 * split a gesture into a single tap (select or sort), a double tap (inline editor) or a long tap.
 * Edited values go through SaveEditorValue, which writes the row to the registry handler under
 * "<table>.<column>" keys and then calls SaveChanges to issue INSERT or UPDATE commands. Sorting,
 * filtering and refilling rebuild visibleDataTable while it is detached from DataSource; rows
 * removed by the filter are parked in hiddenDataTable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.MvInterface.Database;
using LorleRen.MiriRex.StdLib.UI;


namespace LorleRen.MiriRex.StdLib
{
    /// <summary>
    /// DataGrid bound to one TableDescriptor; grid column numbers count only visible fields, while
    /// data table ordinals follow the full field list, and the code maps between the two through
    /// MappingName.
    /// </summary>
    class MvDataGrid : DataGrid
    {
        #region Properties

        /// <summary>
        /// OnPaint sets this to 0 before base painting and afterwards fills the clip area below
        /// this y value with the background.
        /// </summary>
        public int BottomOfGrid
        {
            get { return bottomOfGrid; }
            set { bottomOfGrid = value; }
        }

        /// <summary>
        /// Reset to 0 by OnPaint like BottomOfGrid; during a column drag OnMouseMove moves it to
        /// the pointer's x so the next strip starts there.
        /// </summary>
        public int RightOfGrid
        {
            get { return rightOfGrid; }
            set { rightOfGrid = value; }
        }

        /// <summary>
        /// Hides the base property: while a BackImage is set the setter does nothing, otherwise it
        /// stores the colour on the base grid and in MvDataGridColumn.inactiveBackground.
        /// </summary>
        public new Color BackgroundColor
        {
            get
            {
                return base.BackgroundColor;
            }
            set
            {
                if (BackImage != null) return;
                
                base.BackgroundColor = value;
                // inactiveBackground is reached through the type name, so it is shared by all
                // grids and holds the colour last set on any of them.
                MvDataGridColumn.inactiveBackground = value;

                // Swaps the drawing buffer for a blank 16-bit RGB555 bitmap the size of the
                // control at the time of the call.
                if ( BackImage == null ) {
                    // recreate background image with new background (can be activated with new checkbox)
                    backGroundDrawingImage = (Image)(new Bitmap(this.Width, this.Height,
                        System.Drawing.Imaging.PixelFormat.Format16bppRgb555)).Clone();
                }
            }
        }

        /// <summary>
        /// Setting a bitmap replaces backGroundDrawingImage with a clone of it, disposing the
        /// previous buffer; setting null keeps the old buffer.
        /// </summary>
        public Bitmap BackImage
        {
            get { return backImage; }
            set
            {
                backImage = value;
                
                if (value != null)
                {
                    // Destroy and recreate background image
                    if (backGroundDrawingImage != null) {
                        backGroundDrawingImage.Dispose();
                    }
                    
                    backGroundDrawingImage = (Image)backImage.Clone();
                }

                // Both base colours become Transparent on every assignment, null included.
                base.BackColor = Color.Transparent;
                base.BackgroundColor = Color.Transparent;
            }
        }
        #endregion Properties

        #region Private variables

        /// <summary>
        /// One IDataType per field name, built from the field's factory; a field whose factory
        /// threw has no entry, so FillTable stores null for it and SetDefaultColumnsWidth skips it.
        /// </summary>
        private Dictionary<string, IDataType> dataTypes = new Dictionary<string, IDataType>();
        /// <summary>
        /// Position of each visible column among visible columns only; with fields A (hidden), B, C
        /// this gives B→0 and C→1.
        /// </summary>
        internal Dictionary<MvDataGridColumn, int> indexOfColumn = new Dictionary<MvDataGridColumn, int>();
        /// <summary>
        /// Row numbers toggled by row header taps; SortedList keeps the keys ascending, which
        /// SaveMultipleRowsToRegistry numbers in order and DeleteSelectedRows walks backwards.
        /// Values are unused nulls.
        /// </summary>
        internal SortedList<int, object> selectedRows = new SortedList<int, object>();
        private TableDescriptor tableDescriptor;
        
        /// <summary>
        /// Bound to the grid; holds the rows that passed the last filter.
        /// </summary>
        private MvDataTable visibleDataTable;
        /// <summary>
        /// Same column layout as visibleDataTable; keeps rows rejected by the filter so a later
        /// filter can bring them back.
        /// </summary>
        private MvDataTable hiddenDataTable;

        /// <summary>
        /// The single table style; its GridColumnStyles hold only visible fields, so a grid column
        /// number differs from the data ordinal whenever a hidden field comes before it.
        /// </summary>
        private DataGridTableStyle style;
        // Only one editor control can exist
        private Control editorControl;

        /// <summary>
        /// Grid (style) column number and row of the open editor, set by ShowCellEditor and read
        /// when its value is saved or it is moved on scroll.
        /// </summary>
        private int lastEditorColumn;
        private int lastEditorRow;
       
        /// <summary>
        /// True when the last Sort on lastSortedColumn left the rows ascending; Sort reverses the
        /// order when the same column is sorted again while this is true.
        /// </summary>
        private bool asc;
        private Condition condition = new Condition();
        public int topOfCurrentCell;

        /// <summary>
        /// -2 differs from every row number, -1 included, so the first CurrentCellChanged takes the
        /// new-row branch and writes all columns.
        /// </summary>
        private int prevRow = -2;
        /// <summary>
        /// -1 matches no ordinal, so the first Sort on any column produces ascending order.
        /// </summary>
        private int lastSortedColumn = -1;

        /// <summary>
        /// Stopped by mouse-up, so its tick, which raises the long-tap event, fires only when the
        /// press lasts LongTapMs (500 ms).
        /// </summary>
        private Timer longTapTimer = new Timer();
        private Timer doubleClickTimer = new Timer();
        private static int minAutoSize = 80;
        /// <summary>
        /// Long-tap threshold in milliseconds; it is longer than DoubleClickLongTapMs, so the
        /// double-tap window closes first during a held press.
        /// </summary>
        private static int LongTapMs = 500;
        /// <summary>
        /// Window in milliseconds in which a second tap counts as a double tap; its expiry without
        /// a second tap is treated as a single tap.
        /// </summary>
        private static int DoubleClickLongTapMs = 350;        
        /// <summary>
        /// True while waiting for the first release of a gesture; control_MouseUp sets it false
        /// after one release, and a release with it false inside the window is a double tap.
        /// </summary>
        private bool firstMouseDown = true;
        private static int ScrollDelay = 300;

        /// <summary>
        /// Re-enabled on each scroll event and disabled by its own tick after ScrollDelay (300 ms).
        /// </summary>
        private Timer beeingScrolled = new Timer();
        /// <summary>
        /// Static, so one tooltip exists across all grids; RefreshTooltip removes it from this
        /// grid's controls before creating another.
        /// </summary>
        private static Control TooltipControl = null;
       
        /// <summary>
        /// RefreshTooltip shows a tooltip only while this is true.
        /// </summary>
        private bool LastTapOnCell = false;
        private int bottomOfGrid;
        private int rightOfGrid;

        private Image backGroundDrawingImage;
        private Bitmap backImage;

        /// <summary>
        /// doubleClickTimer_Tick runs the single-tap actions only if the finger was lifted before
        /// the window ended.
        /// </summary>
        private bool wasMouseUp = false;
        private bool isRowResizing = false;
        private bool isColumnResizing = false;

        private bool isSorting = false;
        /// <summary>
        /// Static and set for the duration of the filter rebuild, so CurrentCellChanged raised by
        /// rebinding returns at once without saving an editor or writing the registry.
        /// </summary>
        private static bool isFilterRunning = false;

        /// <summary>
        /// Real time painting blocker if later event blocks invalidating or
        /// paint event is called later
        /// </summary>
        internal bool IsPainting = false;

        static Timer ColumnResizeRefresherTimer = new Timer();
        #endregion

        /// <summary>
        /// Order matters: data types must exist before widths and columns are made, the table style
        /// must be configured before binding, and the event handlers are attached last.
        /// </summary>
        internal MvDataGrid(TableDescriptor tableDescriptor, GridDescriptor gridDescriptor)
        {
            this.tableDescriptor = tableDescriptor;
            // Set only for fields whose data type was created; when several fields carry
            // DefaultOrder, the last one wins.
            string defaultOrderField = string.Empty;
            LastTapOnCell = false;
            this.ForeColor = gridDescriptor.ForeColor;
            this.AllowSorting = false; // the grid sorts its rows itself (Sort); the desktop DataGrid's own sorting would show them in another order

            foreach (FieldDescriptor fDesc in tableDescriptor.Fields)
            {
                if (!dataTypes.ContainsKey(fDesc.Name))
                {
                    try
                    {
                        // If the factory throws, the exception is logged and the field gets no
                        // data type, yet the second loop still adds its table columns.
                        dataTypes.Add(fDesc.Name, fDesc.DataTypeFactory.CreateDataType(fDesc.Parameters));
                        if (fDesc.DefaultOrder)
                        {
                            defaultOrderField = fDesc.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        GS.Logger.Add(ex, LogLevel.Error);
                    }
                }
                else
                {
                    GS.Logger.Add("Dupicated field name (" + fDesc.Name + ") in table " + tableDescriptor.Name, LogLevel.Error);
                }
            }

            // Fills every visible field whose Width is -1 from its data type's default before the
            // column styles copy fDesc.Width.
            SetDefaultColumnsWidth(Screen.PrimaryScreen.WorkingArea.Width);

            visibleDataTable = new MvDataTable(tableDescriptor.Name);
            visibleDataTable.DefaultView.AllowNew = false; // no new-row line: the device's grid has none
            hiddenDataTable = new MvDataTable(tableDescriptor.Name);

            style = new DataGridTableStyle();
            style.MappingName = tableDescriptor.Name;
            // Goes through the hiding BackgroundColor setter, so the colour also reaches
            // MvDataGridColumn.inactiveBackground and the drawing buffer is recreated at the
            // current size.
            this.BackColor = BackgroundColor = gridDescriptor.BackColor;

            // Counts visible fields only, which gives the values stored in indexOfColumn.
            int columnIndex = 0;
            foreach (FieldDescriptor fDesc in tableDescriptor.Fields)
            {
                // Every field gets a column in both tables in descriptor order, so a data ordinal
                // equals the field's index in tableDescriptor.Fields; RefreshDependencyChildList
                // and FillTable rely on this.
                visibleDataTable.Columns.Add(fDesc.Name, typeof(IDataHandler));
                hiddenDataTable.Columns.Add(fDesc.Name, typeof(IDataHandler));

                if (fDesc.Visible)
                {
                    MvDataGridColumn column = new MvDataGridColumn(this);
                    // Caption is looked up under "<table>.<field>.caption", with fDesc.Caption
                    // passed as the fallback text.
                    column.HeaderText = GS.Translator.Translate(
                        this.tableDescriptor.Name + "." + fDesc.Name + ".caption", fDesc.Caption, null);
                    indexOfColumn.Add(column, columnIndex++);
                    column.MappingName = fDesc.Name;

                    // Key fields are read-only whatever Editable says; other visible fields follow
                    // Editable.
                    if (fDesc.Key)
                    {
                        column.ReadOnly = true;
                    }
                    else
                    {
                        column.ReadOnly = !fDesc.Editable;
                    }

                    column.Width = fDesc.Width;

                    // Points the column at IDataHandler.Value, so the cell shows the handler's
                    // value rather than the handler object.
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(IDataHandler));
                    PropertyDescriptor valueProperty = properties.Find("Value", false);
                    column.PropertyDescriptor = valueProperty;

                    style.GridColumnStyles.Add(column);
                }
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A load error is logged and shown in a message box; construction continues with
                // whatever rows were added before the failure.
                FillTable();
            }
            catch (Exception ex)
            {
                GS.Logger.Add(ex, LogLevel.Error);
                MessageBox.Show("Error happened while loading data.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            if (!string.IsNullOrEmpty(defaultOrderField))
            {
                // Runs before TableStyles and DataSource are set below; Sort binds the table
                // itself, so the grid opens ascending on that field.
                Sort(defaultOrderField);
            }

            // The style applies only because its MappingName equals the table name given to
            // visibleDataTable.
            this.TableStyles.Add(style);
            this.DataSource = visibleDataTable;

            // Publishes the initial current row to the registry handler; with no rows the
            // empty-record branch writes null for each column.
            SaveValuesToRegistry(true, this.CurrentCell.RowNumber, this.CurrentCell.ColumnNumber);

            this.MouseDown += new MouseEventHandler(control_MouseDown);
            this.MouseUp += new MouseEventHandler(control_MouseUp);

            beeingScrolled.Interval = ScrollDelay;

            HScrollBar hScrollBar;
            VScrollBar vScrollBar;
            // Hooks the grid's own scroll bars so GridScrolled can keep an open editor over its
            // cell.
            foreach (Control child in this.Controls)
            {
                if ((hScrollBar = child as HScrollBar) != null)
                {
                    hScrollBar.ValueChanged += new EventHandler(GridScrolled);
                }

                if ((vScrollBar = child as VScrollBar) != null)
                {
                    vScrollBar.ValueChanged += new EventHandler(GridScrolled);
                }
            }

            // Attached after the initial binding and sorting, so cell changes raised during
            // construction skip the save logic.
            this.CurrentCellChanged += new EventHandler(MvDataGrid_CurrentCellChanged);
            longTapTimer.Tick += new EventHandler(longTapTimer_Tick);
            doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);
            beeingScrolled.Tick += new EventHandler(beeingScrolled_Tick);
            this.Resize += new EventHandler(MvDataGrid_Resize);
        }


        #region Private methods

        #region Resizing Columns and rows

        /// <summary>
        /// Called on Resize: the buffer is rebuilt at the new size and, if a back image exists, the
        /// whole image is stretched onto it.
        /// </summary>
        private void ResetBackGroundDrawingImage()
        {
            // Destroy and recreate background image
            if (backGroundDrawingImage != null)
            {
                // Destroy background image
                backGroundDrawingImage.Dispose();
            }

            backGroundDrawingImage = new Bitmap(this.Width, this.Height, 
                System.Drawing.Imaging.PixelFormat.Format16bppRgb555);

            if (backImage != null)
            {
                Graphics gr = Graphics.FromImage(backGroundDrawingImage);
                gr.DrawImage(backImage, new Rectangle(0, 0, this.Width, this.Height),
                    new Rectangle(0, 0, backImage.Width, backImage.Height), GraphicsUnit.Pixel);
                gr.Dispose();
            }
        }


        /// <summary>
        /// During a column drag, repaints only the strip between the previous right edge and the
        /// pointer; with RightOfGrid 200 and pointer 150 the strip is x 150, width 50, and with
        /// pointer 260 it is x 200, width 60.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs mea)
        {
            base.OnMouseMove(mea);

            if (isColumnResizing)
            {
                PaintEventArgs pea;

                if ( mea.X < this.RightOfGrid ) {
                    // Size decrease
                    pea = new PaintEventArgs(this.CreateGraphics(),
                        new Rectangle(mea.X, 0, this.RightOfGrid - mea.X, this.Height));
                } else {
                    // Size increase
                    pea = new PaintEventArgs(this.CreateGraphics(),
                        new Rectangle(this.RightOfGrid, 0, mea.X - this.RightOfGrid, this.Height));
                }

                this.OnPaint(pea);
                // Must follow OnPaint, which resets rightOfGrid to 0.
                this.RightOfGrid = mea.X;
            }
        }


        private void ColumnResizeRefresherTimer_Tick(object sender, EventArgs e)
        {
            ManualPaint();
        }
        
        #endregion

        /// <summary>
        /// Keeps the drawing buffer matched to the control's new size.
        /// </summary>
        private void MvDataGrid_Resize(object sender, EventArgs e)
        {
            ResetBackGroundDrawingImage();
        }

        #region Dependencies
        /// <summary>
        /// columnNumber is a data ordinal. When that cell is a ListCell, each dependent field's
        /// value in the same row is cleared, then the call recurses on that dependent so its own
        /// dependents are cleared in turn; a non-list cell ends the recursion.
        /// </summary>
        void RefreshDependencyChildList(int rowNumber, int columnNumber)
        {
            if (visibleDataTable.Rows[rowNumber][columnNumber] is LorleRen.MiriRex.StdLib.CellTypes.ListCell)
            {
                int idx;

                foreach (FieldDescriptor dependencyField in this.tableDescriptor.Fields[columnNumber].DependencyChildList)
                {
                    idx = this.tableDescriptor.Fields.IndexOf(dependencyField);
                    // The dependent cell the user is standing on is not cleared; its column is
                    // compared by MappingName because CurrentCell uses grid column numbers.
                    if (rowNumber != CurrentCell.RowNumber || dependencyField.Name != style.GridColumnStyles[CurrentCell.ColumnNumber].MappingName)
                    {
                        (visibleDataTable.Rows[rowNumber][idx] as IDataHandler).Value = null;
                    }

                    RefreshDependencyChildList(rowNumber, idx);
                }
            }
        }

        #endregion

        #region Tooltip

        /// <summary>
        /// null keeps LastTapOnCell as it is, true or false overwrites it; the existing tooltip is
        /// removed in every case before a new one may be created.
        /// </summary>
        private void RefreshTooltip(bool? needed)
        {
            if (TooltipControl != null)
            {
                this.Controls.Remove(TooltipControl);
                TooltipControl = null;
            }

            if (needed != null)
            {
                LastTapOnCell = (bool)needed;
            }

            // Tooltip is requested from the current cell's handler at half the grid width and
            // centred horizontally.
            if (LastTapOnCell)
                if ((this[CurrentCell.RowNumber, CurrentCell.ColumnNumber] as IDataHandler).NeedTooltip)
                {
                    TooltipControl = (this[CurrentCell.RowNumber, CurrentCell.ColumnNumber] as IDataHandler).GetTooltip(Color.Yellow, this.Width / 2);
                    this.Controls.Add(TooltipControl);

                    // Placed away from the current cell: with client height 300 and
                    // topOfCurrentCell 200, 200 > 150, so it goes to y 20; otherwise it sits at
                    // the bottom, two font sizes above the edge.
                    if (topOfCurrentCell > this.ClientRectangle.Height / 2)
                        TooltipControl.Top = 20;
                    else
                        TooltipControl.Top = this.ClientRectangle.Height - TooltipControl.Height - (int)Font.Size * 2;
                    TooltipControl.Left = (this.ClientRectangle.Width - TooltipControl.Width) / 2;
                }
        }
        
        #endregion

        /// <summary>
        /// Closes and saves any open editor, publishes the new position to the registry handler,
        /// repaints and shows the tooltip for the new cell.
        /// </summary>
        private void MvDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (isFilterRunning) return;
            
            if (editorControl != null)
            {
                if (this.Controls.Contains(editorControl))
                {
                    SaveEditorValue(editorControl);
                    this.Controls.Remove(editorControl);

                    if (editorControl is ComboBox || editorControl is LorleRen.MiriRex.StdLib.CellTypes.RadioGroup)
                    {
                        // RefreshDependencyChildList takes a data ordinal, so the editor's grid
                        // column is mapped through its MappingName; with one hidden field first,
                        // grid column 0 becomes ordinal 1.
                        RefreshDependencyChildList(lastEditorRow, 
                            visibleDataTable.Columns[style.GridColumnStyles[lastEditorColumn].MappingName].Ordinal);
                    }

                    editorControl = null;

                    // Shrink the input panel
                    if (Program.InputPanel != null) {
                        Program.InputPanel.Enabled = false;
                    }
                }
            }

            // Moving within the same row writes only the changed column; entering a new row writes
            // all columns and records the row in prevRow.
            if (prevRow == this.CurrentCell.RowNumber)
            {
                SaveValuesToRegistry(false, this.CurrentCell.RowNumber, CurrentCell.ColumnNumber);
            }
            else
            {
                prevRow = this.CurrentCell.RowNumber;
                SaveValuesToRegistry(true, this.CurrentCell.RowNumber, 0);
            }

            ManualPaint();

            RefreshTooltip(true);            
        }

        /// <summary>
        /// Resize hits only set the flag and return, so no tap timers start; otherwise both timers
        /// start and the press point is kept for doubleClickTimer_Tick's hit test.
        /// </summary>
        private void control_MouseDown(object sender, MouseEventArgs e)
        {
            DataGrid.HitTestInfo cell = this.HitTest(e.X, e.Y);
            if (cell.Type == HitTestType.ColumnResize)
            {
                isColumnResizing = true;
            }

            if (cell.Type == HitTestType.RowResize || cell.Type == HitTestType.ColumnResize) return;

            wasMouseUp = false;

            longTapTimer.Interval = LongTapMs;
            longTapTimer.Enabled = true;
            doubleClickTimer.Interval = DoubleClickLongTapMs;
            doubleClickTimer.Enabled = true;
            Program.LastMousePosition = new Point(e.X, e.Y);

            // A row header tap toggles that row in the selection and republishes the whole
            // selection.
            if (cell.Type == HitTestType.RowHeader)
            {
                if (!this.selectedRows.ContainsKey(cell.Row))
                {
                    this.selectedRows.Add(cell.Row, null);
                }
                else
                {
                    this.selectedRows.Remove(cell.Row);
                }
                ManualPaint();

                SaveMultipleRowsToRegistry();
            }
            
            // At least one row will be always selected
            Program.globalState.SelectedRowCount = selectedRows.Count;
            // The count reported is at least 1 for a cell or row header tap even when nothing is
            // selected, e.g. after toggling off the last selected row.
            if (selectedRows.Count == 0)
            {
                if (cell.Type == HitTestType.Cell
                  || cell.Type == HitTestType.RowHeader)
                {
                    Program.globalState.SelectedRowCount = 1;
                }
            }

            if (cell.Type == HitTestType.RowResize)
            {
                isRowResizing = true;
            }

            // A plain cell tap drops any multi-row selection.
            if (cell.Type == HitTestType.Cell)
            {
                selectedRows.Clear();
                Program.globalState.SelectedRowCount = 1;
            }
        }
        
        
        /// <summary>
        /// Ends resizing, hides the tooltip when released outside the grid, stops the long-tap
        /// timer and decides whether this release completes a double tap.
        /// </summary>
        private void control_MouseUp(object sender, MouseEventArgs e)
        {
            DataGrid.HitTestInfo cell = this.HitTest(e.X, e.Y);
            // A release over a resize border returns before the resize flags are cleared.
            if (cell.Type == HitTestType.ColumnResize || cell.Type == HitTestType.RowResize) return;

            if (isRowResizing)
            {
                isRowResizing = false;
                RefreshTooltip(null);
                ManualPaint();
            }

            if (isColumnResizing)
            {
                isColumnResizing = false;
            }

            if (cell.Type == HitTestType.None)
            {
                RefreshTooltip(false);                
                ManualPaint();
            }

            // Releasing before 500 ms cancels the long tap.
            longTapTimer.Enabled = false;
            
            // First release inside the window only sets firstMouseDown to false; a second release
            // while the timer is still enabled is a double tap, which closes any editor and opens
            // one on an editable cell.
            if (doubleClickTimer.Enabled)
            {
                if (!firstMouseDown)
                {
                    doubleClickTimer.Enabled = false;

                    if (editorControl != null)
                    {
                        if (this.Controls.Contains(editorControl))
                        {
                            SaveEditorValue(editorControl);
                            (editorControl.Tag as IDataHandler).SaveEditorValue(editorControl);
                            this.Controls.Remove(editorControl);

                            editorControl = null;

                            // Shrink the input panel
                            if (Program.InputPanel != null) {
                                Program.InputPanel.Enabled = false;
                            }
                        }
                    }

                    if (cell.Type == HitTestType.Cell)
                    {
                        // cell.Column is a grid column number, which is the index into
                        // GridColumnStyles.
                        if (!((MvDataGridColumn)this.style.GridColumnStyles[cell.Column]).ReadOnly)
                        {
                            ShowCellEditor(cell.Row, cell.Column);
                        }
                    }

                    // Resets state so the next press starts a new gesture.
                    longTapTimer.Enabled = false;
                    firstMouseDown = true;
                }
                else
                {
                    firstMouseDown = false;
                }
            }
            
            wasMouseUp = true;
        }


        /// <summary>
        /// A press held 500 ms cancels any pending double tap and raises std.on_alt_select through
        /// the executor.
        /// </summary>
        private void longTapTimer_Tick(object sender, EventArgs e)
        {
            this.doubleClickTimer.Enabled = false;
            this.firstMouseDown = true;
            longTapTimer.Enabled = false;

            GS.Executor.HandleEvent("std.on_alt_select");
        }

        /// <summary>
        /// Window expiry: handled as a single tap only if the finger is already up; a press still
        /// held at 350 ms is left to the long-tap timer.
        /// </summary>
        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            doubleClickTimer.Enabled = false;

            if (wasMouseUp)
            {
                longTapTimer.Enabled = false;

                if (editorControl != null)
                {
                    if (this.Controls.Contains(editorControl))
                    {
                        SaveEditorValue(editorControl);
                        (editorControl.Tag as IDataHandler).SaveEditorValue(editorControl);
                        this.Controls.Remove(editorControl);
                        editorControl = null;

                        // Shrink the input panel
                        if (Program.InputPanel != null) {
                            Program.InputPanel.Enabled = false;
                        }
                    }
                }
                
                // Hit-tests the remembered press point, not the release point: a header tap sorts
                // that column (toggling direction on repeat), a cell or row header tap raises
                // std.on_select.
                DataGrid.HitTestInfo cell = this.HitTest(Program.LastMousePosition.X, Program.LastMousePosition.Y);
                if (cell.Type == HitTestType.ColumnHeader)
                {
                    Sort(style.GridColumnStyles[cell.Column].MappingName);
                }

                if (cell.Type == HitTestType.Cell || cell.Type == HitTestType.RowHeader)
                {
                    GS.Executor.HandleEvent("std.on_select");
                }
            }

            // Reset even when the finger is still down, so a late second tap starts a fresh
            // gesture.
            this.firstMouseDown = true;
        }

        #endregion Events

        /// <summary>
        /// The handler in the editor's Tag writes the value back into itself; the DataRow still
        /// holds the same handler object, so its state is set to Modified by hand for GetChanges to
        /// find it.
        /// </summary>
        private void SaveEditorValue(Control control)
        {
            (control.Tag as IDataHandler).SaveEditorValue(control);
            if (visibleDataTable.Rows[lastEditorRow].RowState == DataRowState.Unchanged)
            {
                visibleDataTable.Rows[lastEditorRow].SetModified();
            }

            // The registry handler gets the edited row before SaveChanges issues the UPDATE, which
            // reads registry values under keys ending in _db.
            SaveValuesToRegistry(true, lastEditorRow, lastEditorColumn);
            SaveChanges();
        }
        
        /// <summary>
        /// Publishes the row first, remembers the position for later saving and scrolling, then
        /// creates the handler's editor at the cell bounds and gives it focus.
        /// </summary>
        private void ShowCellEditor(int row, int column)
        {
            SaveValuesToRegistry(true, row, column);
            lastEditorColumn = column;
            lastEditorRow = row;

            Rectangle cr = GetCellBounds(lastEditorRow, lastEditorColumn);
            // The indexer takes a grid column number, matching GetCellBounds.
            editorControl = (this[lastEditorRow, lastEditorColumn] as IDataHandler).CreateEditor(cr);
            // Each loss of focus saves the value; the editor stays in place until a cell change or
            // a tap closes it.
            editorControl.LostFocus += new System.EventHandler(editorControl_LostFocus);
            editorControl.Location = new System.Drawing.Point(cr.X, cr.Y);
            // SaveEditorValue finds the handler through this Tag.
            editorControl.Tag = this[lastEditorRow, lastEditorColumn] as IDataHandler;
            this.Controls.Add(editorControl);

            // If we have input panel, enable it
            if (Program.InputPanel != null) {
                Program.InputPanel.Enabled = true;
            }

            editorControl.Focus();
        }

        private void editorControl_LostFocus(object sender, EventArgs e)
        {
            SaveEditorValue(sender as Control);
        }
    
        #region Register file manipulation

        /// <summary>
        /// Publishes the count, then each selected row in ascending order under
        /// "&lt;table&gt;.&lt;column&gt;.&lt;n&gt;" with n from 1; selected rows 3 and 7 give
        /// suffixes .1 and .2.
        /// </summary>
        private void SaveMultipleRowsToRegistry()
        {
            // First, we save how much rows are there
            GS.RegistryHandler.Set(tableDescriptor.Name + ".Selected_Row_Count", selectedRows.Count);

            int rowNumber = 1;
            int colID;
            IDataHandler cell;
            foreach (int row in selectedRows.Keys)
            {
                for (colID = 0; colID < visibleDataTable.Columns.Count; colID++)
                {
                    // A deleted row writes nothing but still takes its number, so later rows keep
                    // their suffixes.
                    if (visibleDataTable.Rows[row].RowState != DataRowState.Deleted)
                    {
                        cell = visibleDataTable.Rows[row][colID] as IDataHandler;
                        GS.RegistryHandler.Set(tableDescriptor.Name + "." + visibleDataTable.Columns[colID].ColumnName + "." + rowNumber.ToString(), cell.SqlString);
                    }
                }

                rowNumber++;
            }
        }
        /// <summary>
        /// saveAllColumn writes every data column of the row, hidden fields included; otherwise
        /// only the grid column columnNumber is written, found by MappingName. With an empty table
        /// both arguments are ignored.
        /// </summary>
        private void SaveValuesToRegistry(bool saveAllColumn, int rowNumber, int columnNumber)
        {
            if (this.visibleDataTable.Rows.Count > 0)
            {
                string idcolumnName = string.Empty;
                // The first key field in descriptor order is used; without one no "id." entry is
                // written.
                foreach (FieldDescriptor fDesc in this.tableDescriptor.Fields)
                {
                    if (fDesc.Key)
                    {
                        idcolumnName = fDesc.Name;
                        break;
                    }
                }

                if (saveAllColumn)
                {
                    for (int colID = 0; colID < visibleDataTable.Columns.Count; colID++)
                    {
                        if (visibleDataTable.Rows[rowNumber].RowState != DataRowState.Deleted)
                        {
                            IDataHandler cell = visibleDataTable.Rows[rowNumber][colID] as IDataHandler;
                            GS.RegistryHandler.Set(tableDescriptor.Name + "." + visibleDataTable.Columns[colID].ColumnName, cell.SqlString);
                            if (visibleDataTable.Columns[colID].ColumnName == idcolumnName)
                            {
                                // Key stores the handler's Value under "id.<table>", in addition
                                // to its SqlString under the column key.
                                GS.RegistryHandler.Set("id." + tableDescriptor.Name, cell.Value);
                            }

                        }
                    }
                }
                else
                {
                    GS.RegistryHandler.Set(tableDescriptor.Name + "." + style.GridColumnStyles[columnNumber].MappingName, (visibleDataTable.Rows[rowNumber][style.GridColumnStyles[columnNumber].MappingName] as IDataHandler).SqlString);
                }
            }
            else
            {
                // Save empty record to registry

                for (int colID = 0; colID < visibleDataTable.Columns.Count; colID++)
                {
                    // Empty table: each column key is set to null.
                    GS.RegistryHandler.Set(tableDescriptor.Name + "." + visibleDataTable.Columns[colID].ColumnName, null);
                }
            }
        }
        #endregion

        #region Record editor

        /// <summary>
        /// Modal editor over the current row; on OK the row is published and saved. Nothing happens
        /// when there is no current row (-1).
        /// </summary>
        public void ShowRecordEditor()
        {
            MvRecordEditor me;
            if (CurrentCell.RowNumber > -1)
            {
                me = new MvRecordEditor(visibleDataTable.Rows[CurrentCell.RowNumber], tableDescriptor, false);
                me.Text = this.Name;
                me.BackImage = this.BackImage;

                if (me.ShowDialog() == DialogResult.OK)
                {
                    // lastEditorColumn is ignored because all columns are written.
                    SaveValuesToRegistry(true, CurrentCell.RowNumber, lastEditorColumn);
                    SaveChanges();
                }
            }
        }

        /// <summary>
        /// Builds a detached row with an empty handler per field; it joins the table only on OK,
        /// where SaveChanges sees it as Added and inserts it.
        /// </summary>
        public void ShowInsertEditor()
        {
            DataRow newRow = visibleDataTable.NewRow();
            int i = 0;
            foreach (FieldDescriptor fDesc in this.tableDescriptor.Fields)
            {
                // Looks up each field's data type by name, including hidden fields.
                IDataHandler nullDatahandler = dataTypes[fDesc.Name].CreateHandler();
                nullDatahandler.Value = null;
                newRow[i++] = nullDatahandler;
            }
            MvRecordEditor me = new MvRecordEditor(newRow, tableDescriptor, true);
            me.Text = this.Name;
            me.BackImage = this.BackImage;

            if (me.ShowDialog() == DialogResult.OK)
            {
                this.DataSource = null; // added unbound, as RefreshGrid refills: a bound grid keeps no current cell after an empty list
                visibleDataTable.Rows.Add(newRow);
                this.DataSource = visibleDataTable;
                SaveValuesToRegistry(true, visibleDataTable.Rows.IndexOf(newRow), lastEditorColumn);
                SaveChanges();
            }
        }

        #endregion

        /// <summary>
        /// Reloads both tables from the database; rows previously hidden by the filter are
        /// discarded and the stored condition is not reapplied.
        /// </summary>
        private void FillTable()
        {
            this.SuspendLayout();

            // Query text is the table's view with the "<table>.where" global value appended,
            // passed through the registry handler's Eval.
            string sqlcmd = GS.RegistryHandler.Eval(tableDescriptor.View + Program.globalState[tableDescriptor.Name + ".where"]);

            hiddenDataTable.Rows.Clear();
            visibleDataTable.Rows.Clear();

            LorleRen.MiriRex.MvInterface.Database.IDataReader dr = GS.DatabaseConnection.ExecuteReader(sqlcmd);

            bool anyRow = false;

            while (dr.Read())
            {
                anyRow = true;
                // One slot per field, in descriptor order, matching the table's column ordinals; a
                // reader value is fetched by the field's name.
                object[] row = new object[tableDescriptor.Fields.Count];
                int i = 0;
                IDataHandler idh;
                foreach (FieldDescriptor fd in this.tableDescriptor.Fields)
                {
                    // Fields without a data type get a null cell.
                    if (dataTypes.ContainsKey(fd.Name))
                    {
                        idh = dataTypes[fd.Name].CreateHandler() ;
                        idh.Value = dr[fd.Name];
                        row[i++] = idh;
                    }
                    else
                    {
                        row[i++] = null;
                    }
                }

                visibleDataTable.Rows.Add(row);
            }
            dr.Close();
            if (anyRow)
            {
                Program.globalState.SelectedRowCount = 1;
            }

            // Marks the loaded rows Unchanged so SaveChanges does not insert them again.
            visibleDataTable.AcceptChanges();

            this.ResumeLayout();
        }

        /// <summary>
        /// A Width of -1 means unset; the default is written into the descriptor itself, so later
        /// grids built on it see the filled value.
        /// </summary>
        private void SetDefaultColumnsWidth(int width)
        {
            foreach (FieldDescriptor fDesc in tableDescriptor.Fields)
            {
                if (fDesc.Width == -1 && fDesc.Visible && dataTypes.ContainsKey(fDesc.Name))
                {
                    fDesc.Width = dataTypes[fDesc.Name].DefaultFieldWidth;
                }
            }
        }

        /// <summary>
        /// Keeps an open editor aligned with its cell after scrolling, restarts the scroll timer
        /// and repaints.
        /// </summary>
        private void GridScrolled(object sender, EventArgs e)
        {
            if (this.Controls.Contains(editorControl))
            {
                Rectangle cr = GetCellBounds(lastEditorRow, lastEditorColumn);
                editorControl.Location = new Point(cr.X, cr.Y);
                editorControl.Size = new Size(cr.Width, cr.Height);
            }

            this.beeingScrolled.Enabled = false;
            this.beeingScrolled.Enabled = true;

            if ( !isSorting )
            {
                // Only repaint when the control is not in auto sorting mode
                this.ManualPaint();
            }
        }

        /// <summary>
        /// Calls OnPaint directly with the whole client area on a new Graphics, so the repaint
        /// happens at once instead of on the next paint message.
        /// </summary>
        private void ManualPaint()
        {
            PaintEventArgs pea = new PaintEventArgs(CreateGraphics(), ClientRectangle);
            OnPaint(pea);
            
        }

        private void beeingScrolled_Tick(object sender, EventArgs e)
        {
            this.beeingScrolled.Enabled = false;
        }

        #region Save data to database

        /// <summary>
        /// Sends Added rows as INSERT and Modified rows as UPDATE; deleted rows are not handled
        /// here. AcceptChanges then clears the row states.
        /// </summary>
        internal void SaveChanges()
        {
            // GetChanges returns null when nothing changed, which skips the loop.
            DataTable changedTable = visibleDataTable.GetChanges();
            if (changedTable != null)
            {
                foreach (DataRow row in changedTable.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        InsertRowToDatabase(row);
                    }
                    if (row.RowState == DataRowState.Modified)
                    {
                        UpdateRowToDatabase(row);
                    }
                }
            }
            visibleDataTable.AcceptChanges();
        }

        /// <summary>
        /// Deletes the selected rows, or the current row when none is selected, from the database
        /// and the table, then clears the selection.
        /// </summary>
        internal void DeleteSelectedRows()
        {
            DataRow tempRow;
            if (selectedRows.Count == 0)
            {
                if (CurrentCell.RowNumber > -1)
                {
                    selectedRows.Add(CurrentCell.RowNumber,null);
                }
            }
            // Walks row numbers from highest to lowest so removing a row does not shift those
            // still to remove; selection {2, 5} removes 5, then 2.
            foreach (int rowid in System.Linq.Enumerable.Reverse(selectedRows.Keys))
            {
                tempRow = visibleDataTable.Rows[rowid];

                foreach (FieldDescriptor field in tableDescriptor.Fields)
                {
                    // Only the first key field builds the DELETE; a row with no key field is
                    // removed from the grid only.
                    if (field!= null && field.Key)
                    {
                        GS.DatabaseManager[Program.globalState.dbName].ExecuteNonQuery(string.Format("DELETE FROM [{0}] WHERE [{1}] = {2}",
                            tableDescriptor.DbTable, field.Name, (tempRow[field.Name] as IDataHandler).SqlString));
                        break;
                    }
                }
                visibleDataTable.Rows.Remove(tempRow);
            }
            selectedRows.Clear();

            ManualPaint();
        }

        /// <summary>
        /// Raises the two before-update events, then runs the table's own update command if set, or
        /// builds one from registry values; the row argument is not read.
        /// </summary>
        private void UpdateRowToDatabase(DataRow row)
        {
            GS.Executor.HandleEvent("std.on_update_record");
            GS.Executor.HandleEvent("std.on_record_update");
            
            if ( tableDescriptor.AutoUpdate )
            {
                if (!string.IsNullOrEmpty(tableDescriptor.UpdateCommand))
                {
                    GS.DatabaseConnection.ExecuteNonQuery(tableDescriptor.UpdateCommand);
                }
                else
                {
                    string where = "";
                    string sets = "";

                    // Field names are deduplicated case-insensitively by lowering them, so a
                    // repeated name contributes once.
                    Dictionary<string, object> uniqueFieldList = new Dictionary<string, object>();
                    foreach (FieldDescriptor fdes in tableDescriptor.Fields)
                    {
                        if (!uniqueFieldList.ContainsKey(fdes.Name.ToLower()))
                        {
                            uniqueFieldList.Add(fdes.Name.ToLower(), null);

                            if (fdes.Key)
                            {
                                where = where + "and [" + fdes.Name + "] = " + GS.RegistryHandler.Get(tableDescriptor.Name + "." + fdes.Name + "_db");
                            }
                            else
                            {
                                sets = sets + ", [" + fdes.Name + "] = " + GS.RegistryHandler.Get(tableDescriptor.Name + "." + fdes.Name + "_db");
                            }
                        }
                    }

                    string sqlcmd = "";
                    // Leading separators are stripped: where "and [Id] = v1" becomes "[Id] = v1",
                    // and sets ", [Name] = v2, [Qty] = v3" loses its first comma.
                    if (where.Length > 2)
                    {
                        sqlcmd = string.Format("UPDATE [{0}] SET {1} WHERE {2}",
                            tableDescriptor.DbTable, sets.Substring(1), where.Substring(3));
                    }

                    GS.DatabaseConnection.ExecuteNonQuery(sqlcmd);
                }
            }

            // Raised whether or not AutoUpdate is set.
            GS.Executor.HandleEvent("std.on_record_updated");
        }

        /// <summary>
        /// Key fields get a fresh key from the sync.select_next_key action, read back from
        /// "NextKey.&lt;table&gt;"; other fields take registry values under
        /// "&lt;table&gt;.&lt;field&gt;_db".
        /// </summary>
        private void InsertRowToDatabase(DataRow row)
        {
            GS.Executor.HandleEvent("std.on_insert_record");
            GS.Executor.HandleEvent("std.on_record_insert");

            if (tableDescriptor.AutoInsert)
            {
                if (!string.IsNullOrEmpty(tableDescriptor.InsertCommand))
                {
                    GS.DatabaseConnection.ExecuteNonQuery(tableDescriptor.InsertCommand);
                }
                else
                {
                    string sqlcmd = "INSERT INTO [" + tableDescriptor.DbTable + "] ({0}) VALUES({1})";
                    string fields = "";
                    string values = "";

                    //checking that field is unique
                    SortedList<string, object> uniqueFieldList = new SortedList<string, object>();
                    foreach (FieldDescriptor fdes in tableDescriptor.Fields)
                    {
                        if (!uniqueFieldList.ContainsKey(fdes.Name.ToLower()))
                        {
                            uniqueFieldList.Add(fdes.Name.ToLower(), null);
                            // The new key is also stored in the row's handler so the grid shows
                            // it.
                            if (fdes.Key)
                            {
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                parameters.Add("table", tableDescriptor.Name);
                                parameters.Add("database", Program.globalState.dbName);
                                parameters.Add("idfield", fdes.Name);
                                GS.Executor.RunAction("sync.select_next_key",parameters);
                                fields = fields + ", [" + fdes.Name + "]";
                                values = values + ", " + GS.RegistryHandler.Get("NextKey." + tableDescriptor.Name);

                                (row[fdes.Name] as IDataHandler).Value = GS.RegistryHandler.Get("NextKey." + tableDescriptor.Name);
                            }
                            else
                            {
                                fields = fields + ", [" + fdes.Name + "]";
                                values = values + ", " + GS.RegistryHandler.Get(tableDescriptor.Name + "." + fdes.Name + "_db");
                            }
                        }
                    }

                    // Substring(1) drops the leading comma of both lists: ", [Id], [Name]" becomes
                    // " [Id], [Name]".
                    sqlcmd = string.Format(sqlcmd, fields.Substring(1), values.Substring(1));

                    GS.DatabaseConnection.ExecuteNonQuery(sqlcmd);
                }
                
                // Unlike the update path, this event is raised only when AutoInsert is set.
                GS.Executor.HandleEvent("std.on_record_inserted");
            }
        }

        #endregion Save data to database

        #region Sorting

        /// <summary>
        /// columnNumber is a data ordinal. Rows are copied out with their sort key, sorted through
        /// SortClass, and re-added ascending or reversed while the grid is unbound.
        /// </summary>
        internal void Sort(int columnNumber)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.SuspendLayout();

            // Create a generic list of all DataRows
            List<SortClass> rowList = new List<SortClass>();

            // Each SortClass keeps the row's values plus that column's cell cast to IComparable.
            foreach (DataRow row in visibleDataTable.Rows)
            { 
                rowList.Add(new SortClass(row.ItemArray,
                    row[columnNumber] as IComparable)); // sortcolumn...
            }

            // Perform sorting
            rowList.Sort();

            // Clear visible table
            this.DataSource = null;
            visibleDataTable.Rows.Clear();

            // Recreate rows from sorted generic list
            if (lastSortedColumn != columnNumber || !asc)
            {
                // New column, or same column while descending, gives ascending order. Trace on
                // column 2: first sort ascending (asc true), second reversed (asc false), third
                // ascending again.
                for (int i = 0; i < rowList.Count; i++)
                {
                    visibleDataTable.Rows.Add(rowList[i].row);
                }
            }
            else
            {
                for (int i = rowList.Count - 1; i > -1; i--)
                {
                    visibleDataTable.Rows.Add(rowList[i].row);
                }
            }
            asc = lastSortedColumn != columnNumber || !asc;
            lastSortedColumn = columnNumber;
            this.DataSource = visibleDataTable;
            // Re-added rows count as Added; accepting them stops SaveChanges from inserting them
            // again.
            visibleDataTable.AcceptChanges();
                        
            this.ResumeLayout();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Converts a field name to its data ordinal.
        /// </summary>
        internal void Sort(string columnName)
        {
            Sort(visibleDataTable.Columns[columnName].Ordinal);
        }

        /// <summary>
        /// The current grid column is turned into a name first because grid column numbers skip
        /// hidden fields.
        /// </summary>
        internal void Sort()
        {
            Sort(this.TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber].MappingName);
        }
        #endregion Sorting

        #region Filtering

        /// <summary>
        /// Shows the condition dialog, then re-tests the rows of both tables against the result and
        /// rebuilds them, so each filter is applied to all loaded rows rather than on top of the
        /// previous one.
        /// </summary>
        internal void ShowFilterWindow()
        {
            // Static flag; CurrentCellChanged ignores events while it is set, including those
            // raised by rebinding below.
            isFilterRunning = true;

            ConditionForm cf = new ConditionForm(this.tableDescriptor);
            cf.BackImage = this.BackImage;
            cf.Cond = this.condition;
            cf.ShowDialog();
            condition = cf.Cond;

            // Kiirolyuk azokat a rekordokat amelyek a szurofeltetelek alapjan
            // kiszurodtak
            Application.DoEvents();
            // Runs after Application.DoEvents, which processes pending messages once the dialog
            // has closed.
            Cursor.Current = Cursors.WaitCursor;
            this.SuspendLayout();

            // Az aktualis lista felsorolasa es szures
            List<object[]> rebuildHidden = new List<object[]>();
            List<object[]> rebuildVisible = new List<object[]>();

            // Visible rows that fail move to hidden; hidden rows that pass move back and are
            // appended after the surviving visible rows.
            foreach (DataRow row in visibleDataTable.Rows)
            {
                if (!EvaluateCondition(row, this.condition.ConditionList, 0))
                {
                    rebuildHidden.Add(row.ItemArray);
                }
                else
                {
                    rebuildVisible.Add(row.ItemArray);
                }
            }
            foreach (DataRow row in hiddenDataTable.Rows)
            {
                if (EvaluateCondition(row, this.condition.ConditionList, 0))
                {
                    rebuildVisible.Add(row.ItemArray);
                }
                else
                {
                    rebuildHidden.Add(row.ItemArray);
                }
            }

            // ujrageneraljuk a tablakat
            visibleDataTable.Rows.Clear();
            // Hidden rows are rebuilt while the grid is still bound, visible rows only after
            // DataSource is cleared.
            hiddenDataTable.Rows.Clear();

            foreach (object[] row in rebuildHidden)
            {
                hiddenDataTable.Rows.Add(row);
            }

            this.DataSource = null;
            foreach (object[] row in rebuildVisible)
            {
                visibleDataTable.Rows.Add(row);
            }
            visibleDataTable.AcceptChanges();
            this.DataSource = visibleDataTable;

            isFilterRunning = false;

            this.ResumeLayout();
            Cursor.Current = Cursors.Default;

            // Focus returns to the grid only when some rows remain visible.
            if (visibleDataTable.Rows.Count > 0)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// An empty or null list, or a null item at idx0, accepts the row. Each item compares the
        /// row's cell against its editor value, Not inverts the result, and the next item's
        /// BoolOperator links it to the rest.
        /// </summary>
        private bool EvaluateCondition(DataRow row, List<ConditionItem> conditions, int idx0)
        {
            bool result = false;
            if (conditions == null || conditions.Count == 0)
            {
                return true;
            }

            ConditionItem condItem = conditions[idx0];
            if (condItem == null)
            {
                return true;
            }

            switch (condItem.Operator)
            {
                case ConditionOperator.Smaller:
                    result = (row[condItem.ColumnNumber] as IDataHandler).CompareTo(condItem.CurrentCell.GetConditionEditorValue(condItem.editor)) < 0;
                    break;

                case ConditionOperator.Equals:
                    result = (row[condItem.ColumnNumber] as IDataHandler).CompareTo(condItem.CurrentCell.GetConditionEditorValue(condItem.editor)) == 0;
                    break;

                case ConditionOperator.Bigger:
                    result = (row[condItem.ColumnNumber] as IDataHandler).CompareTo(condItem.CurrentCell.GetConditionEditorValue(condItem.editor)) > 0;
                    break;

                case ConditionOperator.Contains:
                    result = ((IDataHandler)(row[condItem.ColumnNumber])).Contains(condItem.CurrentCell.GetConditionEditorValue(condItem.editor));
                    break;
            }

            if (condItem.Not)
            {
                result = !result;
            }

            // Chaining is right-associative and short-circuits: [x<5, AND y=1, OR z contains "a"]
            // evaluates as x<5 && (y=1 || contains). A next item with any other operator stops the
            // chain there.
            if (conditions.Count - 1 > idx0)
            {
                if (conditions[idx0 + 1].BoolOperator == BoolOperators.AND)
                {
                    return result && EvaluateCondition(row, conditions, idx0 + 1);
                }
                else if (conditions[idx0 + 1].BoolOperator == BoolOperators.OR)
                {
                    return result || EvaluateCondition(row, conditions, idx0 + 1);
                }
                else
                {
                    return result;
                }
            }
            else
            {
                return result;
            }
        }

        #endregion Filtering

        #region Draw control on main window's Paint event

        /// <summary>
        /// IsPainting marks the span of painting; both edges are reset before base painting and the
        /// clip area below and to the right of them is filled with the background afterwards.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pea)
        {
            IsPainting = true;
            bottomOfGrid = 0;
            rightOfGrid = 0;

            base.OnPaint(pea);

            Rectangle cRect = pea.ClipRectangle;
            // Compares against the clip height: with bottomOfGrid 0 and clip height 300, the fill
            // covers y 1 to 300 across the clip width.
            if ( this.bottomOfGrid < cRect.Height ) {
                this.PaintControlBackground(this, new Rectangle(cRect.Left, this.bottomOfGrid + 1,
                        cRect.Width, cRect.Height - this.bottomOfGrid - 1),
                        pea.Graphics, BackImage);
            }
            
            if (this.rightOfGrid < pea.ClipRectangle.Width)
            {
                this.PaintControlBackground(this, new Rectangle(this.rightOfGrid + 1, cRect.Top,
                    cRect.Width, cRect.Height),
                    pea.Graphics, BackImage);

            }

            IsPainting = false;
        }

        /// <summary>
        /// Left empty so no background is erased; OnPaint fills the uncovered areas itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pea) { }

        /// <summary>
        /// With a bitmap, the clip area is drawn from the matching part of the bitmap; otherwise it
        /// is filled with BackColor.
        /// </summary>
        internal void PaintControlBackground(Control window, Rectangle clipRect, 
            Graphics g, Bitmap bitmap)
        {
            if (bitmap != null) {
                Rectangle src = window.RectangleToScreen(clipRect);
                
                // Treats the bitmap as spanning the primary screen: screen 240 wide, bitmap 480
                // wide, clip at screen x 60 width 120 → source x 120 width 240.
                Rectangle scaledSrc = new Rectangle(
                    bitmap.Width * src.Left / Screen.PrimaryScreen.Bounds.Width,
                    bitmap.Height * src.Top / Screen.PrimaryScreen.Bounds.Height,
                    bitmap.Width * src.Width / Screen.PrimaryScreen.Bounds.Width,
                    bitmap.Height * src.Height / Screen.PrimaryScreen.Bounds.Height);

                g.DrawImage(bitmap, clipRect, scaledSrc, GraphicsUnit.Pixel);
            } else {
                g.FillRectangle(new SolidBrush(this.BackColor), clipRect);
            }
        }
        #endregion

        /// <summary>
        /// Requeries the database and rebinds; rows hidden by the filter are dropped.
        /// </summary>
        internal void RefreshGrid()
        {
            this.DataSource = null; // refilled unbound, as Sort does: a bound grid keeps no current cell after an empty list
            FillTable();
            this.DataSource = visibleDataTable;
        }
    }
}
