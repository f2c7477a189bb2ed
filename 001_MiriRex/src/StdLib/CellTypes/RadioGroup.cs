/*
 * Lists radio buttons top to bottom, each tied to an integer key, as a choice editor. Items stack
 * downward as they are added and the control grows to fit them. The selection is set by index and
 * read as an index or a key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// Option editor of a ListCell: one radio button for each key/text pair, one below the other.
    /// </summary>
    public class RadioGroup : Control
    {
        public event EventHandler SelectedIndexChanged;

        // While true, selecting an item raises no SelectedIndexChanged
        public bool updating = false;

        private List<RadioButton> buttons = new List<RadioButton>();
        private List<int> keys = new List<int>();

        public void SetBackImage(Bitmap image)
        {
            BackgroundImage = image;
        }

        public void ClearItems()
        {
            Controls.Clear();
            foreach (RadioButton button in buttons)
                button.Dispose();
            buttons.Clear();
            keys.Clear();
            // Resetting the height makes the next AddItem start at the top again.
            Height = 0;
        }

        public void AddItem(int key, string text)
        {
            RadioButton button = new RadioButton();
            button.Text = text;
            // Each button goes under the previous one: with 20-pixel buttons the tops are 0, 20
            // and 40, and the height ends at 60.
            button.Top = Height;
            button.Width = Width;
            button.CheckedChanged += new EventHandler(button_CheckedChanged);
            Controls.Add(button);
            buttons.Add(button);
            keys.Add(key);
            Height += button.Height;
        }

        public int GetSelectedIndex()
        {
            for (int i = 0; i < buttons.Count; i++)
                if (buttons[i].Checked)
                    return i;
            return -1;
        }

        public void SetSelectedIndex(int index)
        {
            // Every other button is unchecked, so an index of -1 or out of range clears the
            // choice.
            for (int i = 0; i < buttons.Count; i++)
                buttons[i].Checked = i == index;
        }

        public int GetSelectedKey()
        {
            int index = GetSelectedIndex();
            // int.MaxValue stands for no checked button.
            return index < 0 ? int.MaxValue : keys[index];
        }

        protected override void OnResize(EventArgs e)
        {
            foreach (RadioButton button in buttons)
                button.Width = Width;
            base.OnResize(e);
        }

        void button_CheckedChanged(object sender, EventArgs e)
        {
            // The button being unchecked also raises CheckedChanged. Only the newly checked one
            // passes here, so one change gives one event.
            if ((sender as RadioButton).Checked && !updating && SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }
    }
}
