using System;
using System.Windows.Forms;

namespace LorleRen.MiriRex.StdLib.UI
{
    /// <summary>
    /// Time of day editor. It keeps the date part of its value aside, so that it takes any date
    /// (DateTime.MinValue too), and shows the time in an up-down DateTimePicker.
    /// </summary>
    public class TimePicker : Control
    {
        public event EventHandler ValueChanged;

        /// <summary>
        /// DateTimePicker refuses dates before its MinimumDateTime, so the picker always holds this
        /// fixed date and only its time part is read back.
        /// </summary>
        private static readonly DateTime pickerDate = new DateTime(2000, 1, 1);
        private DateTimePicker picker = new DateTimePicker();
        private DateTime date;

        public TimePicker(DateTime value)
        {
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "HH:mm:ss";
            picker.ShowUpDown = true;
            // Takes the picker's default size before docking, so the control gets the picker's
            // natural height.
            this.Size = picker.Size;
            picker.Dock = DockStyle.Fill;
            Controls.Add(picker);
            Value = value;
            // Subscribed only after Value is set, so building the control raises no ValueChanged.
            picker.ValueChanged += new EventHandler(picker_ValueChanged);
        }

        public DateTime Value
        {
            // Example: setting 0001-01-01 08:30 keeps 0001-01-01 here and puts 2000-01-01 08:30 in
            // the picker; reading gives back 0001-01-01 08:30.
            get { return date + picker.Value.TimeOfDay; }
            set
            {
                date = value.Date;
                picker.Value = pickerDate + value.TimeOfDay;
            }
        }

        void picker_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }
    }
}
