/*
 * Represents one grid cell whose value is a photo file name, shown as plain text. The grid edits
 * the cell through PhotoCellEditor, and SaveEditorValue copies the editor's chosen file name back.
 * Filter conditions use a plain TextBox and allow only the like operator. Paint records whether
 * the text overflows the cell, so NeedTooltip and GetTooltip can offer a gTooltip with the full
 * name; NeedTooltip stays false until Paint has run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Addins.DataTypes
{
    public class PhotoCell : IDataHandler, IComparable
    {
        private string fileName;

        #region IDataHandler Members
        /// <summary>
        /// Set on each Paint, so it reflects only the most recently painted cell width.
        /// </summary>
        private bool needtooltip = false;

        public bool Contains(object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public object GetConditionEditorValue(Control c)
        {
            return(c as TextBox).Text;

        }

        public Control CreateConditionEditor()
        {
            return new TextBox();

        }

        /// <summary>
        /// The editor starts from the current file name and is placed over the given cell
        /// rectangle.
        /// </summary>
        public Control CreateEditor(Rectangle rect)
        {
            return new PhotoCellEditor(rect, fileName);
        }

        public void SaveConditionEditorValue(Control c)
        {
            fileName = (c as TextBox).Text;
        }

        public object GetEditorValue(Control editor)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Control GetTooltip(Color backGroundColor, int maxWidth)
        {
            return new gTooltip(backGroundColor, maxWidth, this.TextValue);
        }

        public bool IsOperatorSupported(ConditionOperator op)
        {
            switch (op)
            {
                case ConditionOperator.like:
                    return true;

                default:
                    break;
            }
            return false;
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public void Paint(DrawParams dp)
        {
            // True when the measured text is wider than the clip area, e.g. a 120-pixel name in an
            // 80-pixel cell.
            needtooltip = (dp.Graphics.MeasureString(this.TextValue, dp.Font).Width > dp.Graphics.ClipBounds.Width);
            dp.Graphics.DrawString(TextValue, dp.Font, new SolidBrush(Color.Black), dp.Graphics.ClipBounds);

            
        }

        #endregion

        #region IFieldHandler Members

        public void SaveEditorValue(Control editor)
        {
            this.FileName = (editor as PhotoCellEditor).FileName;
        }

        public string SqlString
        {
            get { return this.FileName; }
        }

        public string TextValue
        {
            get { return fileName; }
        }

        public object Value
        {
            get { return this.fileName; }
            // A value that is not a string becomes null through the as cast.
            set { FileName = value as string; }
        }

        #endregion

        #region IDataHandler Members


        public bool NeedTooltip
        {
            get { return needtooltip; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// A null name sorts before any other name, two nulls compare equal, and otherwise the
        /// names compare as strings.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (this.TextValue == null && (obj as PhotoCell).TextValue == null)
                return 0;

            if (this.TextValue == null)
                return -1;

            else if (obj is PhotoCell)
                return this.TextValue.CompareTo((obj as PhotoCell).TextValue);

            return 0;
        }

        #endregion
    }
}
