/*
 * Integer cell that keeps its number as text in the inherited TextCell field and converts it on
 * every read of Value. Its editor is a private TextBox subclass: the Text setter discards anything
 * that is not an optionally negative run of digits, key handling lets through only digits,
 * backspace and a sign toggle, and the Up and Down arrows step the number by one. Comparison is
 * numeric, and the SQL form is either the bare number or NULL.
 */
using LorleRen.MiriRex.MvInterface;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    class IntCell:TextCell
    {
        public IntCell(string value, IDataType fieldType)
            : base(value, fieldType)
        {
        }
         
        public static implicit operator int(IntCell intCell)
        {
            // An empty cell converts to 0.
            if (intCell.Value == null) return 0;
            return (int)intCell.Value;
        }

        public static implicit operator IntCell(int value)
        {
            // A cell made from an int carries no field type.
            return new IntCell(value.ToString(), null);
        }

        public override Control CreateEditor(Rectangle rect)
        {
            IntTextBox result = new IntTextBox();
            // The Text setter of IntTextBox clears any value that is not a whole number.
            result.Text = text;
            result.Width = rect.Width;
            result.Height = rect.Height;
            
			result.Left = rect.Left;
            result.Top = rect.Top;
            return result;
        }

        public override object GetValue(Control editor)
        {
            int value = 0;
            try
            {
                // Text that is empty, non-numeric or outside the Int32 range makes the conversion
                // throw, and the cell reports null instead.
                value = Convert.ToInt32(base.GetValue(editor));
            }
            catch 
            {
                return null;
            }

            return value;
        }

        public override object Value
        {
            get
            {
                try
                {
                    // Empty text gives null, and so does text that cannot be parsed, such as
                    // "12a"; readers therefore see either an int or null.
                    return base.Value == null ? null : (object)Convert.ToInt32(base.Value);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    // Any value is stored in string form, so 42 becomes "42"; a null value becomes
                    // "" through Convert.ToString and reads back as null.
                    Convert.ToString(value);
                    base.Value = Convert.ToString(value);
                }
                catch
                {
                    base.Value = "";
                }
            }
        }
              
        private void result_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        public override void SaveEditorValue(Control editor)
        {
            // The editor must be the IntTextBox from CreateEditor; its text is copied as is, since
            // the setter has already filtered it.
            if (text != (editor as IntTextBox).Text)
            {
                text = (editor as IntTextBox).Text;
            }
        }

        public override int CompareTo(object obj)
        {
            // An empty cell sorts before everything, including another empty cell.
            if (this.text == null || this.text=="") return -1;

            if (obj is IntCell)
            {
                // A non-empty cell sorts after an empty one.
                if (string.IsNullOrEmpty((obj as IntCell).text)) return 1;
                // Numbers are compared as numbers: "9" against "10" gives -1, whereas a plain
                // string comparison would put "9" last.
                return Convert.ToInt32(this.text).CompareTo(Convert.ToInt32((obj as IntCell).text));
            }
            // Against a raw int, the parsed Value is used.
            if (obj is int) return ((int)this.Value).CompareTo(obj);
            // Anything else falls back to the text comparison in TextCell.
            return base.CompareTo(obj);
        }

        public override string SqlString
        {
            get
            {

                // Numbers go into SQL unquoted, so 42 is written as 42, and an empty cell is
                // written as NULL.
                if (Value == null || (Value.ToString() == "")) return "NULL"; return Value.ToString();

            }
        }

        #region IDataHandler Members


        public override bool IsOperatorSupported(ConditionOperator op)
        {
            // Only these four comparison operators apply to integers; every other operator is
            // reported as unsupported.
            switch (op)
            {
                case ConditionOperator.Equals:
                case ConditionOperator.Bigger:
                case ConditionOperator.Smaller:
                case ConditionOperator.NotEquals:
                    return true;

            }

            return false;

        }
      

        private class IntTextBox : TextBox
        {
            protected override void OnKeyDown(KeyEventArgs e)
            {
                // A lone "0" is treated as empty before any key is handled, so stepping and typing
                // start from an empty field.
                this.Text = this.Text == "" || this.Text == "0" ? "" : this.Text;
                if (e.KeyCode == Keys.Up)
                {
                    // Up on an empty field gives 1, and Down gives -1.
                    this.Text = this.Text == "" ? "0" : this.Text;
                    this.Text = Convert.ToString(Convert.ToInt32(this.Text) + 1);
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Down)
                {
                    this.Text = this.Text == "" ? "0" : this.Text;
                    this.Text = Convert.ToString(Convert.ToInt32(this.Text) - 1);
                    e.Handled = true;
                    return;
                }
            }



            protected override void OnKeyPress(KeyPressEventArgs e)
            {
                if (e.KeyChar== '0'||e.KeyChar== '1'||e.KeyChar== '2'||e.KeyChar== '3'||e.KeyChar== '4'||e.KeyChar== '5'||e.KeyChar== '6'||e.KeyChar== '7'||e.KeyChar== '8'||e.KeyChar== '9')
                {
                        // A leading zero or an empty field is reset before the digit goes in, so
                        // typing 5 into "0" yields "5" rather than "05".
                        if (Text == "0" || Text == "")
                    {
                        Text = (e.KeyChar == '0' ? "0" : "");
                    }

                    base.OnKeyPress(e);
                    return;
                }
                if (e.KeyChar == '-')
                {
                    // Minus toggles the sign of the whole number instead of inserting a character:
                    // "12" becomes "-12" and back again, and an empty field becomes "0".
                    int intValue = string.IsNullOrEmpty(Text) ? 0 : Convert.ToInt32(Text);
                    intValue = intValue * (-1);
                    Text = Convert.ToString(intValue);
                    e.Handled = true;
                    return;
                }
                if (e.KeyChar == '\r')
                {
                    // Enter is swallowed so it inserts nothing.
                    e.Handled = true;
                    return;
                }
                if (e.KeyChar == '\b')
                {
                    // Backspace passes through unchanged.
                    base.OnKeyPress(e);
                    return;
                }
                // Every other character is suppressed.
                e.Handled = true;
                return;
            }

            public override string Text
            {
                get
                {
                    return base.Text;
                }
                set
                {
                    if (value == null) { base.Text = ""; return; }
                    if (value.Length > 0)
                    {
                        bool result = true;
                        int counter = 0;
                        // An optional leading minus is allowed, but a minus on its own is
                        // rejected.
                        if (value[0] == '-')
                        {
                            counter++;
                            if (value.Length == 1)
                            {
                                result = false;
                            }
                        }
                        while (counter < value.Length)
                        {
                            // Any non-digit after that rejects the whole value, so "1a" or "--1"
                            // leaves the box empty.
                            if (!Char.IsDigit(value[counter]))
                            {
                                result = false;
                            }
                            counter++;
                        }
                        if (result)
                        {
                            base.Text = value;
                            return;
                        }
                        else { base.Text = ""; return; }
                    }
                    base.Text = "";
                }
            }
        }
        #endregion
    }
}
