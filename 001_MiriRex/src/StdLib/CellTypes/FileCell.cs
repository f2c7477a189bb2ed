/*
 * Text cell whose editor is a FileEditor text box placed over the cell's rectangle. The edited
 * text is copied back on save, and the cell renders into SQL as a quoted string literal.
 */
using System;
using System.Windows.Forms;
using LorleRen.MiriRex.StdLib.UI;
using LorleRen.MiriRex.MvInterface;
using System.Drawing;
using LorleRen.MiriRex.Core;
namespace LorleRen.MiriRex.StdLib.CellTypes
{
    class FileCell : TextCell
    {

        public FileCell(string text, IDataType fieldType)
            : base(text, fieldType)
        {
        }

        public override Control CreateEditor(Rectangle rect)
        {

            TextBox editor = new FileEditor();
            editor.Text = this.text;
            editor.Width = rect.Width;
            editor.Height = rect.Height;
            editor.Left = rect.Left;
            editor.Top = rect.Top;
            return editor;
        }

        public override void SaveEditorValue(System.Windows.Forms.Control editor)
        {
            if (this.text != editor.Text)
                this.text = editor.Text;
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
 

            }
        }

        public override string SqlString
        {
            get
            {
                // Null or empty text gives the bare SQL keyword NULL. Otherwise single quotes are
                // doubled inside the literal, so it's becomes 'it''s'.
                if (Value == null || string.IsNullOrEmpty(Value.ToString()))
                    return "NULL";
                return "'" + Value.ToString().Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// Equals, NotEquals and Contains are accepted. A Contains check on this cell goes through
        /// the override below, which logs an "Invalid operation" error and returns false.
        /// </summary>
        public override bool IsOperatorSupported(ConditionOperator op)
        {
            switch (op)
            {
                case ConditionOperator.Equals:
                    return true;
                case ConditionOperator.NotEquals:
                    return true;
                case ConditionOperator.Contains:
                    return true;
                default:
                    return false;
            }
        }

        public override bool Contains(object value)
        {
            Program.globalState.Logger.Add(new Exception("Invalid operation"), LogLevel.ERROR);
            return false;
        }
    }
}
