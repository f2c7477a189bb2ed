/*
 * Lets a slider-typed grid cell be edited with a horizontal slide bar next to a text box, and be
 * shown, compared and written to SQL as a number. SlideBar maps a double between a minimum and a
 * maximum onto the pixel position of its SlideButton. It recomputes the track geometry on each
 * resize and turns mouse and arrow-key input into a new value plus a ValueChanged event.
 * SliderCellEditor puts a SlideBar and a TextBox in a bordered panel and keeps the text in step
 * with the bar. SliderCell stores its value as text, builds the editor from the field type and
 * reads the bar's value back when the edit is saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;


namespace LorleRen.MiriRex.StdLib.CellTypes
{
    /// <summary>
    /// Draggable track control; slideValue and the button's Left are kept in step, each derived
    /// from the other across trackBarLineLength pixels of track.
    /// </summary>
    internal class SlideBar : UserControl
    {
		/// <summary>
		/// The sliding thumb; it hands its mouse events to the owning bar through mousedown1,
		/// mousemove1 and mouseup1 rather than dragging itself.
		/// </summary>
		public class SlideButton : Panel
		{
			private Color defaultbackcolor = Color.Gray;
			private Color slidingbackcolor = Color.DarkGray;
			/// <summary>
			/// Allowed range for Left, set by UpdateBounds from the bar's track limits.
			/// </summary>
			int minx;
			int maxx;

			public event MouseEventHandler mousedown1;
			public event MouseEventHandler mousemove1;
			public event MouseEventHandler mouseup1;

			public void startSlide(){
				this.BackColor = slidingbackcolor;
			}
			public void endSlide(){
				this.BackColor = defaultbackcolor;
			}
			public SlideButton(int min,int max)
			{
				this.minx = min;
				this.maxx = max;
				endSlide();
			}
			public void UpdateBounds(int min,int max){
				this.minx = min;
				this.maxx = max;
			}
			protected override void OnClick(EventArgs e)
			{
				base.OnClick(e);
			}

		   /// <summary>
		   /// Clamps first, so x = 5 with minx 10 leaves Left at 10.
		   /// </summary>
		   public void SlideTo(int x)
		   {
				if (x < this.minx)
				{ x = this.minx; }
				else if (x > this.maxx) {
					x = this.maxx;
				}
				this.Left = x;
				startSlide();
			}

			/// <summary>
			/// X is shifted by the button's Left so the handler gets a position in the bar's
			/// coordinates instead of the button's own.
			/// </summary>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				MouseEventArgs ee=new MouseEventArgs(e.Button,1,e.X+this.Left,e.Y,0);
					this.mousedown1(this,ee);
				}
			protected override void OnMouseUp(MouseEventArgs e)
			{
				MouseEventArgs ee=new MouseEventArgs(e.Button,1,e.X+this.Left,e.Y,0);
				this.mouseup1(this,ee);
			}
			protected override void OnMouseMove(MouseEventArgs e)
			{
				MouseEventArgs ee=new MouseEventArgs(e.Button,1,e.X+this.Left,e.Y,0);
				this.mousemove1(this,ee);
			}
		}
		public Color backcolor=Color.LightGray;
		public Color linecolor=Color.Black;
		private SlideButton Slide;

		private double SlideMinValue;
		private double SlideMaxValue;
		private double SlideStep;
		private double slideValue;
		/// <summary>
		/// Track geometry in pixels, filled in by ReCalcSizes from the current Width;
		/// trackBarLineLength is the divisor in every value-to-pixel conversion.
		/// </summary>
		private int trackBarLineLength;
		private int trackBarMinValue;
		private int trackBarMaxValue;
		private int trackBarLineStart;
		private int trackBarLineEnd;

		private Rectangle sliderRect;
		private int actwidth;

		private static string DecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
		/// <summary>
		/// Turns a comma or a dot into the current culture's decimal separator, so "3.5" and "3,5"
		/// convert alike.
		/// </summary>
		private static string GoodFormat(string value)
		{
			return value.Replace(",", DecimalSeparator).Replace(".", DecimalSeparator);
		}

		public double Value
		{
			get
			{
				return slideValue;
			}
		}
		
		/// <summary>
		/// The setter clamps the value to the range, then moves the thumb. With range 0..100,
		/// trackBarLineLength 158 and trackBarMinValue 10, the value 50 gives valuePerPixel of
		/// about 0.633 and TrackValue (int)(79 + 10) = 89.
		/// </summary>
		public double SlideValue{ 
		   get {return slideValue;} 
		   set 
		   { 
				if (value < this.SlideMinValue)
				{ this.slideValue = SlideMinValue; }
				else if (value > this.SlideMaxValue)
				{ this.slideValue = SlideMaxValue; }
				else { this.slideValue = value; }
				double range = SlideMaxValue - SlideMinValue;
				double offset = slideValue - this.SlideMinValue;
				double valuePerPixel = range / trackBarLineLength;
				this.TrackValue = (int)(offset / valuePerPixel + trackBarMinValue);
				}
		 }
		
		/// <summary>
		/// The thumb's Left is the pixel form of the value; writing it moves the thumb without the
		/// button's clamping.
		/// </summary>
		public int TrackValue
		{
		   get {return Slide.Left;} 
		   set {Slide.Left = value;} 
		}


        public event EventHandler ValueChanged;

		/// <summary>
		/// newSlideBarValue is used only when it is non-null and lies in min..max; otherwise the
		/// thumb is centred.
		/// </summary>
		public SlideBar(Rectangle rect, double min, double max, double step,double? newSlideBarValue)
		{

			this.sliderRect = rect;
			// The button is created before Width and Height are assigned, so the resize those
			// assignments raise finds Slide set and reaches ReCalcSizes.
			this.Slide = new SlideButton(0, this.Width);
			this.Left = sliderRect.Left;
			this.Top = sliderRect.Top;
			this.Width = sliderRect.Width;

			this.Height = sliderRect.Height;

            this.Slide.mousedown1 += new MouseEventHandler(this.btn_mousedown1);
            this.Slide.mousemove1 += new MouseEventHandler(this.btn_mousemove1);
            this.Slide.mouseup1 += new MouseEventHandler(this.btn_mouseup1);
			this.Controls.Add(this.Slide);

			this.SlideMinValue = min;
			this.SlideMaxValue = max;
			this.SlideStep = step;


			if (newSlideBarValue != null &&
					newSlideBarValue >= min &&
					newSlideBarValue <= max)
			{
				this.SlideValue = (double)newSlideBarValue;
			}
			else
			{
				this.SlideValue = this.CalcDefaultSlideValue();
			}
			this.Refresh();
		}
		
		/// <summary>
		/// Inverse of the SlideValue setter, clamped to the range; with the numbers above,
		/// TrackValue 89 gives 0.633 * (89 - 10) + 0, about 50.
		/// </summary>
		public double CalcSlideValue()
		{
			double range = SlideMaxValue - SlideMinValue;
			double valuePerPixel = range / trackBarLineLength;

			double value = valuePerPixel * ((double)this.TrackValue - this.trackBarMinValue) + SlideMinValue;
			if (value > SlideMaxValue)
			{ value = SlideMaxValue; }
			else if (value < SlideMinValue) { value = SlideMinValue; }

			return value;
		}
		/// <summary>
		/// Puts the thumb at mid-track and returns the value half a track above the minimum, for
		/// example 50 for 0..100.
		/// </summary>
		private double CalcDefaultSlideValue()
		{
			double range = SlideMaxValue - SlideMinValue;
			double valuePerPixel = range / trackBarLineLength;
			double value;
			this.TrackValue = trackBarLineLength / 2 + trackBarMinValue;
			value = valuePerPixel * ((double)trackBarLineLength / 2) + SlideMinValue;
			return value;
		}

		/// <summary>
		/// Draws the border and the track line, then the minimum and maximum in a smaller font in
		/// the bottom left and bottom right corners.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawRectangle(new Pen(this.backcolor), this.ClientRectangle);
			e.Graphics.DrawLine(new Pen(this.linecolor), trackBarLineStart, Slide.Height / 2, trackBarLineEnd, Slide.Height / 2);

			Font font=new Font(FontFamily.GenericSansSerif,Font.Size/3f*2f,FontStyle.Regular);
			SizeF size=e.Graphics.MeasureString(this.SlideMinValue.ToString(),font);
			e.Graphics.DrawString(this.SlideMinValue.ToString(), font , new SolidBrush(Color.Black), new RectangleF(0,sliderRect.Height-size.Height,size.Width,size.Height) );
			size=e.Graphics.MeasureString(this.SlideMaxValue.ToString(),font);
			e.Graphics.DrawString(this.SlideMaxValue.ToString(), font, new SolidBrush(Color.Black), new RectangleF(sliderRect.Width-size.Width,sliderRect.Height-size.Height,size.Width,size.Height));

			base.OnPaint(e);
		}

		private void UpdateSliderRect()
		{
			this.sliderRect = new Rectangle(this.Top, this.Left, this.Width, this.Height);
		}
		/// <summary>
		/// Writes the field directly and not through SlideValue, so the thumb stays where the mouse
		/// put it instead of being moved to a recomputed position.
		/// </summary>
		private void RefreshSlideValue()
		{
			this.slideValue = this.CalcSlideValue();
			if (this.ValueChanged != null) this.ValueChanged(this, null);
		}
		/// <summary>
		/// Derives the thumb size and the track from the bar's size. For Width 200 and Height 30
		/// the thumb is 21 by 20, trackBarMinValue is 10, trackBarMaxValue is 200 - 31 = 169, and
		/// the line runs from 21 to 179, so trackBarLineLength is 158.
		/// </summary>
		private void ReCalcSizes()
		{
			Slide.Width = this.Width / 10 + 1;
			Slide.Height = this.Height * 2 / 3;
			Slide.Top = 1;

			this.trackBarMinValue = Slide.Width / 2;
			this.trackBarMaxValue = this.Width - (int)(Slide.Width * 1.5);

			this.trackBarLineStart = this.Slide.Width ;
			this.trackBarLineEnd = this.Width - this.Slide.Width ;
			this.trackBarLineLength = this.trackBarLineEnd - this.trackBarLineStart;

			double range = SlideMaxValue - SlideMinValue;
			double valuePerPixel = range / trackBarLineLength;
			// The pixel scale has just changed, so the thumb is placed again for the current
			// value.
			this.TrackValue = (int)((SlideValue - SlideMinValue) / valuePerPixel + trackBarMinValue);


			Slide.UpdateBounds(this.trackBarMinValue, this.trackBarMaxValue);
		}
		protected override void OnResize(EventArgs e)
		{
			// call the base's OnResize() method to ensure that the Resize
			// event is handled correctly.
			base.OnResize(e);
			UpdateSliderRect();
			// Slide is checked so that a resize before the button exists does nothing here.
			if (Slide != null) ReCalcSizes();
			this.actwidth = this.Width;
		}

		/// <summary>
		/// A press anywhere on the bar centres the thumb under the pointer, clamped by SlideTo, and
		/// reads the value from the new position.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Slide.startSlide();
			if (!this.Focused)
				this.Focus();
			Slide.SlideTo(e.X - Slide.Width / 2);

			RefreshSlideValue();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Moves with no button pressed are ignored, so only a drag moves the thumb.
			if (e.Button == MouseButtons.None)
				return;
			Slide.SlideTo(e.X - Slide.Width / 2);
			RefreshSlideValue();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Slide.SlideTo(e.X - Slide.Width / 2);
			RefreshSlideValue();
			Slide.endSlide();
		}

		/// <summary>
		/// The thumb's forwarded events get X shifted by the bar's Left and then reuse the bar's
		/// own mouse handling, so pressing on the thumb acts like pressing on the bar.
		/// </summary>
		private void btn_mouseup1(object sender, MouseEventArgs e)
		{
				MouseEventArgs ee = new MouseEventArgs(e.Button, 1, e.X + this.Left, e.Y, 0);
				this.OnMouseUp(ee);
			
		}

		private void btn_mousemove1(object sender, MouseEventArgs e)
		{
			MouseEventArgs ee = new MouseEventArgs(e.Button, 1, e.X + this.Left, e.Y, 0);
			this.OnMouseMove(ee);
		}

		private void btn_mousedown1(object sender, MouseEventArgs e)
		{
			if (!this.Focused)
				this.Focus();

			MouseEventArgs ee = new MouseEventArgs(e.Button, 1, e.X + this.Left, e.Y, 0);
			this.OnMouseDown(ee);
			
		}

		public void SetSlideValue(double newSlideValue)
		{
			this.SlideValue = newSlideValue;
			this.Refresh();
		}

		/// <summary>
		/// Clamping happens in the SlideValue setter, and ReCalcSizes then places the thumb again;
		/// this method does not raise ValueChanged itself.
		/// </summary>
		public void StepSlide(double step)
		{
			this.SlideValue += step;
			if (this.SlideValue > this.SlideMaxValue)
			{ this.SlideValue = this.SlideMaxValue; }
			else if (this.SlideValue < this.SlideMinValue) { this.SlideValue = this.SlideMinValue; }
			ReCalcSizes();
		}


		/// <summary>
		/// The Right and Left arrows step by SlideStep; ValueChanged is raised for every key, even
		/// one that changes nothing.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{

			if (e.KeyCode == Keys.Right)
			{
				this.StepSlide(this.SlideStep);
			}
			else if (e.KeyCode == Keys.Left)
			{
				this.StepSlide(-this.SlideStep);
			}

			if (this.ValueChanged != null) this.ValueChanged(this, null);
		}

	}


	/// <summary>
	/// Grid editor made of a black panel with a white inner panel inset one pixel, which gives a
	/// one-pixel border, holding the bar on the left two thirds and the text box on the right.
	/// </summary>
	public class SliderCellEditor : Panel
	{
		private Panel wpanel;
        private SlideBar slideBar;
		private TextBox textBox;
		private IDataType fieldtype = null;

		public double Value
		{
			get
			{
				return slideBar.Value;
			}
		}



        /// <summary>
        /// ft must be a Slider.DataType; for any other type the as casts give null and reading
        /// minValue throws.
        /// </summary>
        public SliderCellEditor(IDataType ft, double? value, Rectangle rect)
		{
			fieldtype = ft;
			this.BackColor = Color.Black;

			this.wpanel = new Panel();
			this.Controls.Add(this.wpanel);

			this.wpanel.BackColor = Color.White;
			this.wpanel.Top = 1;
			this.wpanel.Left = 1;

			this.wpanel.LostFocus += new System.EventHandler(this.wp_LostFocus);
			this.Resize += new EventHandler(this.p_Resize);
			this.wpanel.Resize += new EventHandler(this.wpanel_Resize);


            // The bar is sized from wpanel's size at this point; wpanel_Resize sizes it again once
            // the panel size is set from rect.
            slideBar = new SlideBar(new Rectangle(0, 0, this.wpanel.Width * 2 / 3, this.wpanel.Height),
                ((fieldtype as LorleRen.MiriRex.StdLib.DataTypes.Slider.DataType).minValue), 
                ((fieldtype as LorleRen.MiriRex.StdLib.DataTypes.Slider.DataType).maxValue), 
                ((fieldtype as LorleRen.MiriRex.StdLib.DataTypes.Slider.DataType).step),value);
            slideBar.ValueChanged += new EventHandler(this.sbar_ValueChanged);
            slideBar.Top = 0;
            slideBar.Left = 0;
            wpanel.Controls.Add(slideBar);

            textBox = new TextBox();
			this.wpanel.Controls.Add(this.textBox);
			this.textBox.Top = 0;
            this.textBox.Left = this.slideBar.Left + this.slideBar.Width + 1;
			this.textBox.LostFocus += new EventHandler(this.tbox_LostFocus);
			this.Left = rect.X;
			this.Top = rect.Y;
			this.Width = rect.Width;
			this.Height = rect.Height;

            UpdateText();
		}

		private void UpdateSlide()
		{
			this.slideBar.Refresh();
		}
		private void UpdateText()
		{
			this.textBox.Text = this.slideBar.SlideValue.ToString();
		}
		/// <summary>
		/// A value outside minValue..maxValue is not applied and the text stays as typed; text that
		/// fails to convert is replaced by the bar's current value.
		/// </summary>
		private void tbox_LostFocus(object sender, EventArgs e)
		{
			double typedValue=0;
			try{
				typedValue=LorleRen.MiriRex.Core.Config.Global.ConvertToDouble(textBox.Text);
				if((fieldtype as LorleRen.MiriRex.StdLib.DataTypes.Slider.DataType).minValue <= typedValue && (fieldtype as LorleRen.MiriRex.StdLib.DataTypes.Slider.DataType).maxValue >= typedValue ){
					slideBar.SetSlideValue(typedValue);
				}

			}catch(Exception){
				UpdateText();
			}
		}
		private void sbar_ValueChanged(object sender, EventArgs e)
		{
			UpdateText();
		}

		/// <summary>
		/// For a width of 300, the bar is 300 / 3 * 2 = 200 wide and the text box starts at 201
		/// with width 101.
		/// </summary>
		private void wpanel_Resize(object sender, EventArgs e)
		{
            if (slideBar != null)
            {
                this.slideBar.Width = this.wpanel.Width / 3 * 2;
                this.slideBar.Height = this.wpanel.Height;
            }
            if (this.textBox != null)
            {
                this.textBox.Left = this.slideBar.Width + 1;
                this.textBox.Width = ((this.wpanel.Width) / 3) + 1;
                this.textBox.Height = this.wpanel.Height;
            }
		}

		private void wp_LostFocus(object sender, System.EventArgs e)
		{
			this.OnLostFocus(EventArgs.Empty);
		}

		/// <summary>
		/// Keeps the inner panel two pixels smaller to leave the border; a width or height of 2 or
		/// less leaves wpanel unchanged in that direction.
		/// </summary>
		private void p_Resize(object sender, EventArgs e)
		{
			if (this.wpanel != null)
			{
				if (this.Width > 2)
				{
					this.wpanel.Width = this.Width - 2;
				}
				if (this.Height > 2)
				{
					this.wpanel.Height = this.Height - 2;
				}
			}

		}
	}

    /// <summary>
    /// Slider grid cell; the value is kept as text in TextCell and converted to double when read,
    /// compared or edited.
    /// </summary>
    internal class SliderCell : TextCell
	{
        private IDataType fieldType;
        private static string DecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
        /// <summary>
        /// Creates a slider cell to be used in a DataGrid.
        /// </summary>
        public SliderCell(IDataType fieldType):base(null, fieldType)
		{
            this.fieldType = fieldType;
		}
        private static string GoodFormat(string value)
        {
            return value.Replace(",", DecimalSeparator).Replace(".", DecimalSeparator);
        }
		/// <summary>
		/// Text that cannot be converted yields 0.
		/// </summary>
		public override object GetConditionEditorValue(Control c)
		{
			double val=0;
			try{
				val=Convert.ToDouble(GoodFormat((c as TextBox).Text));
			}
			catch (Exception)
			{
			}
			return val;
		}
		/// <summary>
		/// Converts the stored text to double and back to a string with the culture's separator;
		/// null or unconvertible text gives null.
		/// </summary>
		public override object Value
		{
			get
			{
                object o;
                try
                {
                    o = base.Value == null ? null : GoodFormat( Convert.ToDouble(base.Value ).ToString() );
                }
                catch
                {
                    o = null;
                }
                return o;
			}
			// Stores any value as its string form, or "0" if that conversion throws.
			set
			{
                try
                {
                    base.Value = Convert.ToString(value);
                }
                catch
                {
                    base.Value = "0";
                }
			}
		}

        /// <summary>
        /// Requests a tooltip when the measured text is wider than the clip area.
        /// </summary>
        public override void PaintValue(DrawParams dp)
		{
			foreBrush.Color = dp.Color;	

			string val=Convert.ToString(Value);
			
			dp.Graphics.DrawString(val, font, foreBrush, dp.Graphics.ClipBounds);
			
			int maxx=(int)dp.Graphics.ClipBounds.Width;
			int actwidth=(int)dp.Graphics.MeasureString(val,font).Width;
			NeedTooltip= actwidth>maxx;
		}

		public override Control CreateConditionEditor()
		{
			return new TextBox();
		}

		public override Control CreateEditor(Rectangle rect)
		{
            return new SliderCellEditor(fieldType,Convert.ToDouble(Value), rect);
		}

		public override void SaveEditorValue(Control editor)
		{
			Value =(editor as SliderCellEditor).Value;
		}


		/// <summary>
		/// Returns the string representation of the object
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            if (base.Value == null) return "";
            else return base.Value.ToString();
		}

		/// <summary>
		/// Empty text sorts first and an empty other slider cell sorts after this one; two filled
		/// slider cells compare as numbers, and other objects use the base comparison.
		/// </summary>
		public override int CompareTo(object obj)
		{
            if (String.IsNullOrEmpty(text))
                return -1;
			if(obj is SliderCell){
                if(String.IsNullOrEmpty((obj as SliderCell).text))
					return 1;
				return Convert.ToDouble(GoodFormat(text)).CompareTo(Convert.ToDouble(GoodFormat((obj as SliderCell).text)));
			}
			return base.CompareTo(obj);
		}

		/// <summary>
		/// An empty cell becomes NULL, and a comma separator becomes the dot that SQL number
		/// literals use.
		/// </summary>
		public override string SqlString
		{
			get
			{
                return base.Value == null ? "NULL" : base.Value.ToString().Replace(",", ".");
			}
		}
		/// <summary>
		/// Only Equals, NotEquals, Smaller and Bigger are offered; all other operators return
		/// false.
		/// </summary>
		public override bool IsOperatorSupported(ConditionOperator op)
		{
		switch (op)
		{
			case ConditionOperator.Equals:
				{
					return true;
				}

			case ConditionOperator.NotEquals:
				{
					return true;
				}
			case ConditionOperator.Smaller:
				{
					return true;
				}
			case ConditionOperator.Bigger:
				{
					return true;
				}
		}   
		return false;
		}
	}
}
