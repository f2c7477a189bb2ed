using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// A text cell edited in a plain TextBox.
    /// </summary>
    public class TextEditorCell : TextCell
    {
        public TextEditorCell(string text, IDataType fieldType)
            : base(text, fieldType)
        {
        }

        public override Control CreateEditor(Rectangle rect)
        {
            TextBox editor = new TextBox();
            editor.Text = this.text;
            editor.Bounds = rect;
            return editor;
        }

        public override void SaveEditorValue(Control editor)
        {
            // Text is stored exactly as typed; an empty box later reads back as a null Value.
            this.text = editor.Text;
        }

        public override bool IsOperatorSupported(ConditionOperator op)
        {
            // Only equality and substring tests; no ordering operators.
            return op == ConditionOperator.Equals || op == ConditionOperator.NotEquals || op == ConditionOperator.Contains;
        }
    }

    /// <summary>
    /// Editor of a FileCell: the name of a file.
    /// </summary>
    public class FileEditor : TextBox
    {
    }
}
