/*
 * Draws an analog clock whose hands the user drags to set a time of day. Hour, minute and second
 * are normalized into 0..23 and 0..59 and kept in fields. RedrawFingers clones a shared face
 * image, paints the hands onto the clone using sine tables indexed by rim position, and scales the
 * result into the control. Mouse down picks the hand nearest the click. Mouse move and mouse up
 * pass the nearest of 60 rim positions to resetSelectedFinger, which carries the hour across dial
 * boundaries and raises ValueChanged, while SetFingers sets the time from code without raising it.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using LorleRen.MiriRex.Core;

#endregion

namespace LorleRen.MiriRex.StdLib.CellTypes
{
	public class AnalogHour : UserControl
	{
		/// <summary>
		/// Shared by all instances and never drawn on directly; every instance paints on its own
		/// clone.
		/// </summary>
		static Image ClockFace = null;
		Image ClockFaceClone = null;
		/// <summary>
		/// g draws onto the control and bg onto ClockFaceClone; bg has to be recreated whenever the
		/// clone is replaced.
		/// </summary>
		private Graphics g;
		private Graphics bg;
		private Rectangle rect;
		/// <summary>
		/// Normalized time parts, hour 0..23 and minute and second 0..59, which all drawing uses as
		/// table indexes.
		/// </summary>
		private int validHour = 0;
		private int validMin = 0;
		private int validSec = 0;
		private static Color defaultfingercolor = Color.DarkBlue;
		private static Brush fingerBrush = new SolidBrush(defaultfingercolor);
		private static Color defaulthourcolor = Color.LightGray;
		private nearestFinger selectedfinger;
		private bool fingersliding;
		#region events
		EventHandler valueChanged;
		public event EventHandler ValueChanged
		{
			add { valueChanged += value; }
			remove { valueChanged -= value; }
		}
		#endregion

		/// <summary>
		/// Tables of 61 entries indexed by rim position 0..60, giving the unit offset of that
		/// position from the center in screen coordinates; index 60 repeats 0.
		/// </summary>
		static float[] coordcache_sin = null;
		static float[] coordcache_cos = null;
		private Point[] hourfingerchoords;
		private Point[] minfingerchoords;
		private Point[] secfingerchoords;
		private static Brush hourBrush = new SolidBrush(defaulthourcolor);
		private static Pen hourPen = new Pen(defaulthourcolor);
		private bool waspainted = false;
		/// <summary>
		/// Time of day only, placed on the fixed date 1 January 2000.
		/// </summary>
		public DateTime Value
		{
			get
			{
				return new DateTime(2000, 1, 1, validHour, validMin, validSec);
			}
		}

		#region time func
		/// <summary>
		/// Wraps any hour into 0..23: 25 gives 1, -3 gives 21 by adding 24 until the value is
		/// non-negative, and null gives 0.
		/// </summary>
		private int ToValidHour(int? h)
		{
			int ret = 0;
			try
			{
				if ((h ?? 0) > 0)
				{
					ret = (h % 24) ?? 0;
				}
				else
				{
					int toret = h ?? 0;
					while (toret < 0)
					{
						toret += 24;
					}
					ret = toret;
				}
			}
			catch { }

			return ret;
		}
		/// <summary>
		/// Same wrapping with period 60: 75 gives 15 and -15 gives 45. Seconds use it too.
		/// </summary>
		private int ToValidMin(int? m)
		{
			int ret = 0;
			try
			{
				if ((m ?? 0) > 0)
				{
					ret = (m % 60) ?? 0;
				}
				else
				{
					int toret = m ?? 0;
					while (toret < 0)
					{
						toret += 60;
					}
					ret = toret;
				}
			}
			catch { }

			return ret;
		}
		public int? hour
		{
			get { return validHour; }
			set
			{
				validHour = ToValidHour(value);
			}
		}

		/// <summary>
		/// Rim steps that move the hour hand between hour marks as minutes pass. Minutes 0..11 give
		/// 0, 30 gives 2 and 59 gives 4; the result is added to hour%12*5.
		/// </summary>
		public int houroffset
		{
			get
			{
				return validMin / 12;
			}
		}


		public int? min
		{
			get { return validMin; }
			set
			{
				validMin = ToValidMin(value);
			}
		}

		public int? sec
		{
			get { return validSec; }
			set
			{
				validSec = ToValidMin(value);
			}
		}

		#endregion

		#region Constructor

		public AnalogHour(Rectangle rect, long val)
		{
			// Only the first instance loads the face. If the file is missing, a message is shown
			// once and a 500x500 gray disc is used in its place.
			if (ClockFace == null)
			{
				if (File.Exists(LoginSettings.CoreDir + @"\DefaultSkins\clockface.png")) ClockFace = new Bitmap(File.OpenRead(LoginSettings.CoreDir + @"\DefaultSkins\clockface.png"));
				else
				{
					MessageBox.Show("Clockface.png doesn't exists!");
					ClockFace = new Bitmap(500, 500);
					Graphics g = Graphics.FromImage(ClockFace);
					g.FillRectangle(new SolidBrush(Color.Gray), 0, 0, 500, 500);
					g.FillEllipse(new SolidBrush(Color.LightGray), 0, 0, 500, 500);
				}
			}
			g = this.CreateGraphics();
			// The clone has to exist before ResizeHour, because its Refresh draws ClockFaceClone.
			RedrawHour();
			ResizeHour(rect);
			// Self-assignments pass the fields back through the normalizing setters.
			hour = hour;
			min = min;
			sec = sec;
			waspainted = false;

			// Built once for all instances. Entry i holds sin(i*6°) in the cos table and
			// -cos(i*6°) in the sin table. So 0 points up, 15 right, 30 down and 45 left, with Y
			// growing downward; each pass fills all four quadrants.
			if (coordcache_cos == null)
			{
				coordcache_sin = new float[61];
				coordcache_cos = new float[61];
				double degreeforpartpi = Math.PI / 30;
				for (int i = 0; i < 16; i++)
				{
					float tmp = (float)Math.Sin(degreeforpartpi * i);
					coordcache_cos[i] = tmp;
					coordcache_cos[30 - i] = tmp;
					coordcache_cos[30 + i] = -tmp;
					coordcache_cos[60 - i] = -tmp;

					coordcache_sin[15 - i] = -tmp;
					coordcache_sin[15 + i] = tmp;
					coordcache_sin[45 - i] = tmp;
					coordcache_sin[45 + i] = -tmp;
				}
			}

			selectedfinger = nearestFinger.none;
			fingersliding = false;
			// Shows the bare face; the hands appear on the first RedrawFingers.
			g.DrawImage(ClockFaceClone, this.ClientRectangle,
				new Rectangle(0, 0, ClockFaceClone.Width, ClockFaceClone.Height),
				GraphicsUnit.Pixel);
		}
		#endregion


		private Point GetHourChoord(float mult)
		{
			Point ptx = new Point();
			ptx.X = (int)(mult * coordcache_cos[((validHour % 12) * 5)]);
			ptx.Y = (int)(mult * coordcache_sin[((validHour % 12) * 5)]);
			return ptx;
		}
		private Point GetMinChoord(float mult)
		{
			Point ptx = new Point();
			ptx.X = (int)(mult * coordcache_cos[validMin]);
			ptx.Y = (int)(mult * coordcache_sin[validMin]);
			return ptx;
		}
		private Point GetSecChoord(float mult)
		{
			Point ptx = new Point();
			ptx.X = (int)(mult * coordcache_cos[validSec]);
			ptx.Y = (int)(mult * coordcache_sin[validSec]);
			return ptx;
		}

		#region fingers functions
		private void RedrawHour()
		{
			if (ClockFaceClone != null)
				ClockFaceClone.Dispose();
			ClockFaceClone = (Image)ClockFace.Clone();
			bg = Graphics.FromImage(ClockFaceClone);
		}
		public void ResizeHour(Rectangle rect)
		{
			this.rect = rect;
			this.Width = this.rect.Width;
			this.Height = this.rect.Height;
			this.Top = this.rect.Top;
			this.Left = this.rect.Left;
			this.Refresh();
		}
		private void DrawHour(int hour)
		{
			int radius = ClockFaceClone.Height / 2;
			if (radius > 0)
			{
				if (hourfingerchoords == null)
					hourfingerchoords = new Point[4];
				Point center = new Point(ClockFaceClone.Width / 2,
					ClockFaceClone.Height / 2);
				float multiplyer;
				// All sizes are in face-image pixels, and integer division truncates before the
				// float is stored. Radius 250 gives a tip at 150, side points at 16 and a tail at
				// 37.
				multiplyer = radius * 6 / 10;
				// The hand is a four-point polygon: the tip at the hour position, side points
				// three hours either way and a tail six hours away, all shifted by houroffset. At
				// 3:30 the tip index is 3*5+2 = 17.
				hourfingerchoords[0] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour) % 12) * 5 + houroffset]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour) % 12) * 5 + houroffset]));

				multiplyer = radius / 15;
				hourfingerchoords[1] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour - 3) % 12) * 5 + houroffset]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour - 3) % 12) * 5 + houroffset]));
				hourfingerchoords[3] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour + 3) % 12) * 5 + houroffset]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour + 3) % 12) * 5 + houroffset]));
				multiplyer = radius * 15 / 100;
				hourfingerchoords[2] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour + 6) % 12) * 5 + houroffset]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour + 6) % 12) * 5 + houroffset]));
				int i = 1;
				// On a small face, radius/15 can put the side points almost together. The distance
				// is then regrown in steps of radius/20 until they lie more than 2 pixels apart;
				// radius 20 tries 1 and then 2.
				while (pDiff(hourfingerchoords[1], hourfingerchoords[3]) <= 2)
				{
					multiplyer = radius * i / 20;
					hourfingerchoords[1] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour - 3) % 12) * 5 + houroffset]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour - 3) % 12) * 5 + houroffset]));
					hourfingerchoords[3] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[(ToValidHour(hour + 3) % 12) * 5 + houroffset]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[(ToValidHour(hour + 3) % 12) * 5 + houroffset]));
					i++;
				}
				bg.FillPolygon(fingerBrush, hourfingerchoords);
			}
		}
		private void DrawMin(int min)
		{
			int radius = ClockFaceClone.Height / 2;
			if (radius > 0)
			{
				if (minfingerchoords == null)
					minfingerchoords = new Point[4];
				Point center = new Point(ClockFaceClone.Width / 2,
					ClockFaceClone.Height / 2);
				float multiplyer;
				// Same shape as the hour hand, but reaching 90% of the radius, with side points 15
				// minutes either way and the tail at 30, wrapped by ToValidMin.
				multiplyer = radius * 9 / 10;
				minfingerchoords[0] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min)]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min)]));

				multiplyer = radius / 15;
				minfingerchoords[1] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min - 15)]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min - 15)]));
				minfingerchoords[3] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min + 15)]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min + 15)]));
				multiplyer = radius * 15 / 100;
				minfingerchoords[2] = new Point(
					center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min + 30)]),
					center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min + 30)]));
				int i = 1;
				while (pDiff(minfingerchoords[1], minfingerchoords[3]) <= 2)
				{
					multiplyer = radius * i / 20;
					minfingerchoords[1] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min - 15)]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min - 15)]));
					minfingerchoords[3] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(min + 15)]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(min + 15)]));
					i++;
				}
				bg.FillPolygon(fingerBrush, minfingerchoords);
			}
		}
		private void DrawSec(int sec)
		{
			if (this.Width > 0)
			{
				// Pen width follows the integer ratio of face width to control width: a 500-pixel
				// face in a 100-pixel control gives 5*3/2 = 7.
				Pen secpen = new Pen(defaultfingercolor, (float)((ClockFaceClone.Width / this.Width) * 3 / 2));
				int radius = ClockFaceClone.Height / 2;
				if (radius > 0)
				{
					if (secfingerchoords == null)
						secfingerchoords = new Point[2];
					Point center = new Point(ClockFaceClone.Width / 2,
						ClockFaceClone.Height / 2);
					float multiplyer;
					// A single line from 80% of the radius at the second position to a 10% tail on
					// the opposite side.
					multiplyer = radius * 8 / 10;
					secfingerchoords[0] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(sec)]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(sec)]));
					multiplyer = radius / 10;
					secfingerchoords[1] = new Point(
						center.X + (int)Math.Round(multiplyer * coordcache_cos[ToValidMin(sec + 30)]),
						center.Y + (int)Math.Round(multiplyer * coordcache_sin[ToValidMin(sec + 30)]));
					bg.DrawLine(secpen, secfingerchoords[0].X, secfingerchoords[0].Y, secfingerchoords[1].X, secfingerchoords[1].Y);
				}
			}
		}

		private void RedrawFingers()
		{
			// A fresh clone comes first, then hour, minute and second hands so the second hand
			// lies on top, then one scaled copy to the screen.
			RedrawHour();
			DrawHour(validHour);
			DrawMin(validMin);
			DrawSec(validSec);
			g.DrawImage(ClockFaceClone, this.ClientRectangle,
				new Rectangle(0, 0, ClockFaceClone.Width, ClockFaceClone.Height),
				GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Sets the time through the normalizing setters and redraws; no ValueChanged is raised.
		/// </summary>
		public void SetFingers(int hour1, int min1, int sec1)
		{
			hour = hour1;
			min = min1;
			sec = sec1;
			RedrawFingers();
		}
		#endregion

		protected override void OnResize(EventArgs e)
		{
			waspainted = false;
			// A new Graphics is taken for the resized control, and clearing waspainted lets the
			// next Refresh draw again.
			g = this.CreateGraphics();
			base.OnResize(e);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Paints through the stored g rather than e.Graphics, stretching the whole clone over
			// the client area.
			g.DrawImage(ClockFaceClone, this.ClientRectangle,
				new Rectangle(0, 0, ClockFaceClone.Width, ClockFaceClone.Height),
				GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Left empty, so no background fill is painted beneath the face image.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		/// <summary>
		/// Returns the rim position 0..59 whose point on a circle of radius Height/2 around the
		/// center lies closest to the mouse, stopping early on an exact hit. Height is used for
		/// both axes, matching the square size TimeEditorCell gives the clock.
		/// </summary>
		private int getMin(MouseEventArgs e)
		{
			int ret = 0;
			Point p = new Point(e.X, e.Y);
			Point p_c = new Point(this.Width / 2, this.Height / 2);
			double closestdiff = pDiff(p, new Point((int)(coordcache_cos[0] * this.Height / 2) + p_c.X, (int)(coordcache_sin[0] * this.Height / 2) + p_c.Y));
			for (int i = 1; i < 60 && closestdiff > 0; i++)
			{
				double tmp = pDiff(p, new Point((int)(coordcache_cos[i] * this.Height / 2) + p_c.X, (int)(coordcache_sin[i] * this.Height / 2) + p_c.Y));
				if (tmp < closestdiff)
				{
					closestdiff = tmp;
					ret = i;
				}
			}
			return ret;
		}
		/// <summary>
		/// Applies a rim position to the hand picked on mouse down, then redraws and raises
		/// ValueChanged. With no hand selected, it still redraws and raises the event.
		/// </summary>
		private void resetSelectedFinger(int min)
		{
			switch (this.selectedfinger)
			{
				case nearestFinger.hour:
					int newH;
					// The hour hand chooses among 12 positions and keeps the current half of the
					// day: at 14:00, a drag to position 20 gives 4+12 = 16.
					newH = min / 5;
					if (this.validHour > 11)
					{
						newH += 12;
					}
					// Passing the top of the dial switches half of the day: 11 moved to the top
					// becomes 12, 23 moved there becomes 0, and 0 moved back becomes 23.
					if (this.validHour == 11 && newH == 0) newH = 12;
					else if (this.validHour == 12 && newH == 23) newH = 11;
					else if (this.validHour == 12 && newH == 0) newH = 12;
					else if (this.validHour == 23 && newH == 12) newH = 0;
					else if (this.validHour == 0 && newH == 11) newH = 23;
					this.hour = newH;
					break;
				case nearestFinger.min:
					// Crossing the top carries into the hour: going from minute 50 to 5 adds an
					// hour, and going from 5 to 50 removes one.
					if ((this.min ?? 0) > 45 && (this.min ?? 0) < 60 && min > -1 && min < 15)
					{
						this.hour = ToValidHour((this.hour ?? 0) + 1);
					}
					else if (min > 45 && min < 60 && ((this.min ?? 0) > -1 && (this.min ?? 0) < 15))
					{
						this.hour = ToValidHour((this.hour ?? 0) - 1);
					}
					this.min = min;
					break;
				case nearestFinger.sec:
					this.sec = min;
					break;
			}
			RedrawFingers();
			EventHandler handler;
			handler = this.valueChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		private double pDiff(Point p1, Point p2)
		{
			return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
		}
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			waspainted = false;
		}
		/// <summary>
		/// The face is drawn once until resize, focus loss or construction clears waspainted.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			if (!waspainted && ClockFaceClone != null)
			{

				g.DrawImage(ClockFaceClone, this.ClientRectangle,
					new Rectangle(0, 0, ClockFaceClone.Width, ClockFaceClone.Height),
					GraphicsUnit.Pixel);
				waspainted = true;
			}
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int nearestmin = 0;
			nearestmin = this.getMin(e);
			// A hand is picked when the click lies within 2 rim positions of it, checking hour,
			// then minute, then second. If none matches, the previous selection, none after a
			// mouse up, stays.
			if (Math.Abs(nearestmin - (((this.validHour % 12) * 5) + this.houroffset)) <= 2)
			{
				this.selectedfinger = nearestFinger.hour;
			}
			else if (Math.Abs(nearestmin - this.validMin) <= 2)
			{
				this.selectedfinger = nearestFinger.min;
			}
			else if (Math.Abs(nearestmin - this.validSec) <= 2)
			{
				this.selectedfinger = nearestFinger.sec;
			}
			// Sliding starts on every press, so the call below already moves the picked hand to
			// the click.
			fingersliding = true;
			resetSelectedFinger(nearestmin);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (this.fingersliding)
			{
				resetSelectedFinger(getMin(e));
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (this.fingersliding)
			{
				resetSelectedFinger(getMin(e));
				this.selectedfinger = nearestFinger.none;
				fingersliding = false;
			}
		}
	}
}
