using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// A date and time value shown as its time of day and edited on the clock face of a TimeEditorCell.
    /// </summary>
    public class TimeCell : DateCell
    {
        public TimeCell(long value, IDataType fieldType)
            : base(value, fieldType)
        {
            // Only hour and minute are shown, though the full date and time in ticks is kept.
            format = "HH:mm";
        }

        public override object GetValue(Control editor)
        {
            return new System.DateTime((editor as TimeEditorCell).Value);
        }

        public override Control CreateEditor(Rectangle rect)
        {
            return new TimeEditorCell(rect, value);
        }

        public override void SaveEditorValue(Control editor)
        {
            // an empty time stays empty until the editor is set (it starts at 0 then)
            if (value >= 0 || (editor as TimeEditorCell).Value != 0)
                value = (editor as TimeEditorCell).Value;
        }

        public override string SqlString
        {
            get
            {
                // A negative value marks an empty time and gives NULL. Otherwise the ticks are
                // written as "yyyy-MM-dd HH:mm:ss".
                if (value < 0)
                    return "NULL";
                return "'" + new System.DateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
        }
    }
}
