/*
 * Base for cells whose value is a string. It paints the string with a shared brush and a font
 * looked up by name, measures it to decide whether a tooltip is needed, and quotes it for SQL. An
 * empty string and null are treated alike: both read back as a null Value and both give NULL in
 * SQL.
 */
using LorleRen.MiriRex.StdLib.UI;
using System;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    public abstract class TextCell:GridCell
    {
       
        public TextCell()
        {
        }

        public TextCell(string text, IDataType fieldType)
        {

            this.FieldType = fieldType;
               
                this.text = text;
                // The "Name-Size-Style" format matches what FontName returns and accepts.
                font = CellPaintContext.GetFont("SansSerif-8-Regular");

        }

        public override object GetValue(Control editor)
        {
            return editor.Text;
        }

        public override object Value
        {
            get { return string.IsNullOrEmpty(text) ? null : text; }
            set {text = value == null ? "" : value.ToString();  }
        }

        public Color TextColor
        {
            // foreBrush is static, so this color is shared by all cells, and PaintValue overwrites
            // it with the draw color on every paint.
            get { return foreBrush.Color; }
            set { foreBrush.Color=value; }
        }
        public string FontName
        {
            get { return string.Format("{0}-{1}-{2}", font.Name, font.Size, font.Style); }
            set { font = CellPaintContext.GetFont(value); }
        }

        public override void PaintValue(DrawParams dp)
        {
            if (!string.IsNullOrEmpty(text))
            {
                foreBrush.Color = dp.Color;
                dp.Graphics.DrawString(text, font, foreBrush, dp.Graphics.ClipBounds);
                // Measuring happens only when the clip width changes; previousWidth starts at -1
                // so the first paint always measures.
                if (previousWidth != dp.Graphics.ClipBounds.Width)
                {
                    float maxWidth = dp.Graphics.ClipBounds.Width;
                    float txtWidth = dp.Graphics.MeasureString(text, font).Width;
                    // A tooltip is needed when the text is wider than the cell or contains a line
                    // break after its first character.
                    NeedTooltip = txtWidth > maxWidth || text.IndexOf('\n', 1) > 0;
                    previousWidth = maxWidth;
                }
            }
            else
            {
                NeedTooltip = false;
            }
        }
        float previousWidth = -1;
        public override int CompareTo(object obj)
        {
            // Another TextCell is compared by its raw text and anything else by ToString, so obj
            // must not be null.
            string otherText = obj is TextCell ? (obj as TextCell).text : obj.ToString();
            if (text == null && otherText == null) return 0;
            if (text == null) return -1;
            if (otherText == null) return 1;
            return text.CompareTo(otherText);
        }

        public override string SqlString
        {
            get
            {
                if (!string.IsNullOrEmpty(text))
                    return "'" + text.Replace("'", "''") + "'";
                return "NULL";
            }
        }
        
        protected string text;
        protected Font font;
    }
}
