/*
 * A grid cell that holds a date and time as a tick count, with -1 standing for no value. It shows
 * and edits the value as minute-precision yyyy-MM-dd HH:mm text. CreateEditor builds a
 * DateTimePicker set to the stored ticks, and SaveEditorValue copies the picker's ticks back.
 * Sorting compares calendar days only, and SqlString yields either a quoted literal or NULL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    public class DateTimeCell : TextCell
    {
        /// <summary>
        /// Ticks of the stored value. Value treats any negative number as null, while the other
        /// members test for exactly -1.
        /// </summary>
        protected long value;

        public DateTimeCell(long value, IDataType fieldType)
            : base(value.ToString(), fieldType)
        {
            this.value = value;
        }
        public override object GetValue(System.Windows.Forms.Control editor)
        {
            // The editor must be a DateTimePicker; for any other control the as-cast yields null
            // and reading Value throws.
            return (editor as DateTimePicker).Value;
        }
        public override object Value
        {
            get
            {
                if (value < 0)
                    return null;
                return new System.DateTime(value);
            }
            set
            {

                // A null or non-DateTime assignment stores -1, so the cell becomes empty instead
                // of throwing.
                if (value is System.DateTime)
                    this.value = ((System.DateTime)value).Ticks;
                else
                    this.value = -1;

            }
            
        }

        public override string ToString()
        {
            if (value != -1)
                return new System.DateTime(Convert.ToInt64(value)).ToString("yyyy-MM-dd HH:mm");
            else
                return "NULL";
        }

        public override Control CreateEditor(Rectangle rect)
        {
            DateTimePicker dateTimePicker = new DateTimePicker();
            dateTimePicker.Format = DateTimePickerFormat.Custom;
            dateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm";
            dateTimePicker.Width = rect.Width;
            dateTimePicker.Height = rect.Height;
            dateTimePicker.Left = rect.Left;
            dateTimePicker.Top = rect.Top;
            // For an empty cell the picker keeps its own initial value.
            if (value != -1)
                dateTimePicker.Value = new System.DateTime(value);
            return dateTimePicker;
        }

        public override void SaveEditorValue(Control editor)
        {
            if (editor is DateTimePicker)
            {
                // Controls other than a DateTimePicker are ignored, and the stored ticks stay
                // unchanged.
                if (value != (editor as DateTimePicker).Value.Ticks)
                    value = (editor as DateTimePicker).Value.Ticks;
            }
        }

        public override void PaintValue(DrawParams dp)
        {
            if (value != -1)
            {
                string strValue = new System.DateTime(value).ToString("yyyy-MM-dd HH:mm");
                foreBrush.Color = dp.Color;
                dp.Graphics.DrawString(strValue, font, foreBrush, dp.Graphics.ClipBounds);

                int maxWidth = (int)dp.Graphics.ClipBounds.Width;
                int neededWidth = (int)dp.Graphics.MeasureString(strValue, font).Width;

                // A tooltip is needed when the text is wider than the clip; for example, 130
                // pixels of text in a 100-pixel cell sets this to true. Empty cells leave the flag
                // as it was.
                NeedTooltip = neededWidth > maxWidth;
            }
            else
            {
                foreBrush.Color = dp.Color;
                dp.Graphics.DrawString("", font, foreBrush, dp.Graphics.ClipBounds);
            }

        }

        public override int CompareTo(object obj)
        {
            if (obj is DateTimeCell)
            {
                // Empty cells sort before any date. Dates are compared as yyyy-MM-dd strings, so
                // two values on the same day at 09:00 and 18:00 compare as 0.
                if (value == -1 && (obj as DateTimeCell).value == -1)
                    return 0;
                if (value == -1)
                    return -1;
                if ((obj as DateTimeCell).value == -1)
                    return 1;

                System.DateTime our = new System.DateTime(value);
                System.DateTime other = new System.DateTime((obj as DateTimeCell).value);
                
                return our.ToString("yyyy-MM-dd").CompareTo(other.ToString("yyyy-MM-dd"));
            }
            return base.CompareTo(obj);
        }
        public override string SqlString
        {
            get
            {
                // Going through Value means any negative tick count gives NULL. Otherwise the time
                // is quoted at minute precision, so seconds are dropped.
                if (this.Value == null)
                    return "NULL";
                else
                    return "'" + ((System.DateTime)this.Value).ToString("yyyy-MM-dd HH:mm") + "'";
            }
        }
        public override bool IsOperatorSupported(ConditionOperator op)
        {
            // Only equality, inequality and the two ordering operators are accepted; every other
            // operator falls to the default and returns false.
            switch (op)
            {
                default:
                    return false;
                case ConditionOperator.Equals:
                case ConditionOperator.NotEquals:
                case ConditionOperator.Bigger:
                case ConditionOperator.Smaller:
                    return true;
            }
        }
    }
}
