/*
 * A DataGrid column that paints each cell through the IDataHandler stored in its row and leaves
 * editing to the grid's own editors. Painting is clipped to the cell. When the owner grid has
 * selected rows, those rows are highlighted; otherwise only the current cell is. Each paint also
 * widens the owner's recorded bottom and right extents. MvDataTable passes its events straight to
 * DataTable, and SortClass pairs a row with a comparable key so rows can be ordered by that key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.Core;
namespace LorleRen.MiriRex.StdLib
{
    // MvDataGridColumn
    internal class MvDataGridColumn : DataGridTextBoxColumn
    {
        internal static Color activeBackGround = SystemColors.Highlight;
        // Not focused highlight color
        internal static Color inactiveBackground = SystemColors.Menu;
        private static Font GridFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
        private MvDataGrid owner; // Owner of column
        private bool readOnly; // Readonly attribute
        /// <summary>
        /// Measured in characters: the setter multiplies by Program.oneCharWidth and the getter
        /// divides with integer truncation. With 7 pixels per character, a width of 10 sets 70
        /// pixels, and 75 pixels reads back as 10.
        /// </summary>
        public int Width
        {
            get { return base.Width / Program.oneCharWidth; }
            set { base.Width = value * Program.oneCharWidth; }
        }
        public MvDataGrid Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        /// <summary>
        /// Readonly attribute
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }
        // FocusedDrawParam
        private static DrawParams focusedDrawParam;
        // NotFocusedDrawParam
        private static DrawParams notFocusedDrawParam;
        // MvDataGridColumn
        private MvDataGridColumn()
        {
            // focusedDrawParam is static and shared by every column, so each construction replaces
            // the single instance, which uses the highlight-text color.
            focusedDrawParam = new DrawParams(null, GridFont, SystemColors.HighlightText);
        }
        // MvDataGridColumn
        public MvDataGridColumn(MvDataGrid owner) : this()
        {
            this.Owner = owner;
            // Also static: the unfocused text color is the ForeColor of the owner passed to the
            // most recently constructed column.
            notFocusedDrawParam = new DrawParams(null, GridFont, this.owner.ForeColor);
        }
        // Edit
        // The desktop DataGrid's own text box editing is left out: cells edit in their own editors (MvDataGrid.ShowCellEditor)
        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
        }
        // Paint
        // Paints cell (Ovveride)
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            if (rowNum >= source.List.Count) return; // Mono's DataGrid paints rows of the list as it was before a change
            IDataHandler FieldValue = PropertyDescriptor.GetValue(source.List[rowNum]) as IDataHandler;
            if (FieldValue != null)
            {
                // The current clip is kept so it can be restored after painting inside the cell
                // bounds.
                Region regClip = g.Clip;
                g.Clip = new Region(bounds);
                // When any rows are selected, highlighting follows the selection and the current
                // cell is not singled out. When none are selected, only the current cell is
                // highlighted.
                if ( owner.selectedRows.Count > 0 )
                {
                    if ( Owner.selectedRows.ContainsKey( rowNum ) )
                    {
                        g.Clear(activeBackGround);
                        focusedDrawParam.Graphics = g;
                        FieldValue.Paint(focusedDrawParam);
                    }
                    else
                    {
                        // Cells that are not highlighted get a plain background color, unless the
                        // grid has a background image, which is then painted into the cell bounds.
                        if ( owner.BackImage == null )
                            g.Clear(inactiveBackground);                
                        else
                            Program.globalState.PaintControlBackground( owner, bounds, g, owner.BackImage );
                        notFocusedDrawParam.Graphics = g;
                        FieldValue.Paint(notFocusedDrawParam);                    
                    }
                }
                else
                {
                    // indexOfColumn maps this column to its position so it can be matched against
                    // the current cell's column number.
                    if (rowNum == owner.CurrentCell.RowNumber && owner.indexOfColumn[this] == owner.CurrentCell.ColumnNumber)
                    {
                        g.Clear(activeBackGround);
                        focusedDrawParam.Graphics = g;
                        FieldValue.Paint(focusedDrawParam);
                        // The clip was just set to the cell bounds, so its top is the current
                        // cell's top edge.
                        Owner.topOfCurrentCell = ( int ) focusedDrawParam.Graphics.ClipBounds.Top;
                    }
                    else
                    {
                        if (owner.BackImage == null)
                            g.Clear(inactiveBackground);
                        else
                            Program.globalState.PaintControlBackground( owner, bounds, g, owner.BackImage );
                        notFocusedDrawParam.Graphics = g;
                        FieldValue.Paint(notFocusedDrawParam);
                    }
                }
                g.Clip = regClip;
                // The extents only grow: a cell whose bottom or right edge passes the recorded
                // value raises it. For example, bounds ending at 240 lift a recorded bottom of 220
                // to 240.
                if ( bounds.Bottom > owner.BottomOfGrid )
                    owner.BottomOfGrid = bounds.Bottom;
                if ( bounds.Right > owner.RightOfGrid )
                    owner.RightOfGrid = bounds.Right;
            }
        }
    }

    internal class MvDataTable : DataTable
    {

        public MvDataTable()
            : base()
        {
        }

        public MvDataTable(string tableName)
            : base(tableName)
        {
        }

        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
        }

    }

    internal class SortClass : IComparable
    {

        public object[] row;
        public IComparable value;
        internal SortClass(object[] row, IComparable value)
        {
            this.row = row;
            this.value = value;
        }

        public int CompareTo(object obj)
        {
            // An object of any other type compares as equal; otherwise the result is the stored
            // keys' own comparison.
            if (obj.GetType() != typeof(SortClass))
                return 0;
            return value.CompareTo((((SortClass)obj).value));
        }
    }

} // namespace
