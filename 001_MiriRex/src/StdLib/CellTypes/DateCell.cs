/*
 * Shows, edits and writes the DateTimeCell tick value as a date without its time. A negative value
 * means no date.
 */
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// A DateTimeCell that shows and stores the date only.
    /// </summary>
    public class DateCell : DateTimeCell
    {
        protected string format = "yyyy-MM-dd";

        public DateCell(long value, IDataType fieldType)
            : base(value, fieldType)
        {
        }

        public override string ToString()
        {
            if (value < 0)
                return "NULL";
            return new System.DateTime(value).ToString(format);
        }

        public override Control CreateEditor(Rectangle rect)
        {
            DateTimePicker dateTimePicker = base.CreateEditor(rect) as DateTimePicker;
            dateTimePicker.CustomFormat = format;
            return dateTimePicker;
        }

        public override void PaintValue(DrawParams dp)
        {
            foreBrush.Color = dp.Color;
            // A missing date paints as empty text, while ToString gives NULL.
            dp.Graphics.DrawString(value < 0 ? "" : ToString(), font, foreBrush, dp.Graphics.ClipBounds);
        }

        /// <summary>
        /// Always quotes the fixed yyyy-MM-dd form, whatever format holds. A missing date gives
        /// unquoted NULL for the SQL statement.
        /// </summary>
        public override string SqlString
        {
            get
            {
                if (value < 0)
                    return "NULL";
                return "'" + new System.DateTime(value).ToString("yyyy-MM-dd") + "'";
            }
        }
    }
}
