/*
 * Shows an AnalogHour clock above a TimePicker and keeps both on the same time. Each child's
 * ValueChanged handler copies its time into the other. The valuesetting flag silences those
 * handlers while Value or the constructor push a time into both. Value is exposed as ticks read
 * from the picker.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using LorleRen.MiriRex.StdLib.UI;

namespace LorleRen.MiriRex.StdLib.CellTypes
{
	public class TimeEditorCell : UserControl
	{
		AnalogHour analogHour;
		TimePicker timePicker;
		private bool valuesetting;
		private long value;

		public long Value
		{
			get
			{
				return this.timePicker.Value.Ticks;
			}
			set
			{
				// Negative ticks are clamped to 0 before both children are updated.
				if (value >= 0)
				{
					this.value = value;
				}
				else
				{
					this.value = 0;
				}
				DateTime t = new DateTime(this.value);
				valuesetting = true;
				analogHour.SetFingers(t.Hour, t.Minute, t.Second);
				timePicker.Value = t;
				valuesetting = false;
			}
		}


		public TimeEditorCell(Rectangle rect, long val)
		{
			this.valuesetting = true;
			this.timePicker = new TimePicker(DateTime.MinValue);
			// The clock is a square as wide as the picker.
			this.analogHour = new AnalogHour(new Rectangle(rect.X, rect.Y, timePicker.Width, timePicker.Width), value);
			this.Value = val;
			// Ticks strictly inside the DateTime range are applied to the picker again; 0 is
			// skipped.
			if (value > DateTime.MinValue.Ticks && value < DateTime.MaxValue.Ticks)
			{
				timePicker.Value = new DateTime(value);
			}
			this.Left = rect.Left;
			this.Top = rect.Top;
			this.Controls.Add(analogHour);
			analogHour.ValueChanged += new EventHandler(analogHour_ValueChanged);
			// Only the width is set here; OnResize derives height and child layout from it.
			TimeCellEditorResize(timePicker.Height + timePicker.Width, rect.Width);
			this.Controls.Add(timePicker);
			timePicker.ValueChanged += new EventHandler(timePicker_ValueChanged);
			DateTime t = timePicker.Value;
			analogHour.SetFingers(t.Hour, t.Minute, t.Second);
			valuesetting = false;
		}

		/// <summary>
		/// Copies the dragged time to the picker, then stores it through Value, which updates both
		/// children under the flag.
		/// </summary>
		void analogHour_ValueChanged(object sender, EventArgs e)
		{
			if (!this.valuesetting)
			{
				timePicker.Value = analogHour.Value;
				this.Value = analogHour.Value.Ticks;
			}
		}

		void timePicker_ValueChanged(object sender, EventArgs e)
		{
			if (!this.valuesetting)
			{
				DateTime dt = timePicker.Value;
				analogHour.SetFingers(dt.Hour, dt.Minute, dt.Second);
				this.Value = dt.Ticks;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (timePicker != null)
			{
				if (timePicker.Width != this.Width)
					timePicker.Width = this.Width;
				// The picker spans the width, the clock is a width-square above it, and the height
				// is picker height plus width: width 120 with picker height 20 gives 140.
				if (this.Height != (timePicker.Height + timePicker.Width))
					this.Height = timePicker.Height + timePicker.Width;
			}
			if (analogHour != null)
			{
				if (analogHour.Width != this.Width || analogHour.Height != analogHour.Width)
				{
					analogHour.ResizeHour(new Rectangle(0, 0, this.Width, this.Width));
					if (timePicker != null)
					{
						timePicker.Top = analogHour.Height + 1;
					}
				}
			}
		}
		public void TimeCellEditorResize(int height, int width)
		{
			this.Width = width;
		}

	}
}
