/*
 * Draws one menu entry as a Windows Forms control: an icon or picture centred at the top with its
 * caption wrapped to two rows underneath. The whole item is painted into an offscreen bitmap in
 * OnPaintBackground and then copied to the screen in OnPaint. The constructor sizes the control
 * from the image height plus twice the caption height, and PaintImage sets Height again on every
 * paint. A mouse down starts a 500 ms timer. A release before the timer ticks raises the item's
 * on_select event, while a tick raises on_alt_select. The Enter key also raises on_select.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.EventTypes;

namespace LorleRen.MiriRex.StdLib.UI
{
	internal class StdMenuItem : Control
		{
			#region member variables
			private LorleRen.MiriRex.Core.Config.MenuItemDescriptor menuItemDescriptor;

			/// <summary>
			/// Taken from the global setting appearance.font.size, or 10 when that setting is null.
			/// </summary>
			private int fontSize = 0;

			private SizeF textSize = new SizeF(0, 0);
			/// <summary>
			/// Static, so it is shared by all items. Each constructor replaces it with a font of
			/// its own fontSize, which changes the caption font for every item already built.
			/// </summary>
			private static Font captionFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);

			private Color foreColor = Color.White;
			private Color backColor = Color.White;

			/// <summary>
			/// Lets OnResize skip its work when the size did not actually change.
			/// </summary>
			private Size oldSize = new Size(0, 0);

			private string menuName = null;

			/// <summary>
			/// Started on mouse down. Whether it is still enabled at mouse up tells a short tap
			/// from a long one.
			/// </summary>
			private System.Windows.Forms.Timer longTapTimer = new System.Windows.Forms.Timer();

			private static int LongTapMs = 500;

			/// <summary>
			/// The offscreen buffer and its Graphics. They are created on first paint if no resize
			/// has made them yet, and rebuilt on every real resize.
			/// </summary>
			private Bitmap itemImage;

			private static Pen innerBorderPen = new Pen(Color.Red, 2);
			private static Pen outerBorderPen = new Pen(Color.Black, 5);

			private int xpos;

			private int ypos;

			private Graphics drawGraphics = null;

			protected override void OnKeyUp(KeyEventArgs e)
			{
				// Raises the same event as a short tap.
				if (e.KeyCode == Keys.Enter)
					GS.Executor.HandleEvent(menuItemDescriptor.Name + ".std.on_select");

				base.OnKeyUp(e);
			}

			#endregion

			#region construction and destruction

			/// <summary>
			/// Returns the descriptor typed as object.
			/// </summary>
			public object Definition
			{
				get
				{
					return menuItemDescriptor;
				}
			}

			/// <summary>
			/// Copied from the descriptor's X and Y in the constructor. Xpos and Ypos are only
			/// stored here; this class never applies them to the control's location.
			/// </summary>
			public int Xpos
			{
				get
				{
					return xpos;
				}
				set
				{
					xpos = value;
				}
			}

			public int Ypos
			{
				get
				{
					return ypos;
				}
				set
				{
					ypos = value;
				}
			}

			/// <summary>
			/// AssignTo runs first so the tap handlers are attached before anything else. The
			/// textSize field is measured with the shared font before that font is replaced, while
			/// the local textSize further down uses the new one.
			/// </summary>
			public StdMenuItem(MenuItemDescriptor menuItemDef, string menuName)
			{
				this.menuName = menuName;
				menuItemDescriptor = menuItemDef;
				AssignTo();
				if (Program.globalState["appearance.font.size"] != null)
					fontSize = Convert.ToInt32(Program.globalState["appearance.font.size"]);
				else
					fontSize = 10;
				this.textSize = CreateGraphics().MeasureString(menuItemDescriptor.Caption, captionFont);
				captionFont = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
				foreColor = menuItemDef.ForeColor;
				backColor = menuItemDef.BackgroundColor;

				#region position
				this.xpos = menuItemDef.X;
				this.ypos = menuItemDef.Y;
				#endregion

				#region size
				Icon icon = Program.globalState.GetIcon(menuItemDescriptor.Icon);
				Bitmap picture = Program.globalState.GetPicture(menuItemDescriptor.Icon);

				// An icon takes precedence over a picture of the same name, and 4 px is added as
				// margin. With neither, Width stays at the control's default.
				if (icon != null)
					this.Width = icon.Width + 4;
				else if (picture != null)
					this.Width = picture.Width + 4;

				SizeF textSize = CreateGraphics().MeasureString(menuItemDescriptor.Caption, captionFont);
				// The cast truncates before doubling, which reserves room for the two caption rows
				// PaintImage allows. Example: a row height of 13.6 gives 13 * 2 = 26, so a 32 px
				// icon makes the item 32 + 4 + 26 = 62 px high.
				int textHeight = (int)textSize.Height * 2;

				if (icon != null)
				{
					this.Height = Convert.ToInt32(icon.Height) + 4 + textHeight;
					// The returns choose a single height formula: icon, then picture, then caption
					// only.
					return;
				}
				if (picture != null)
				{
					this.Height = Convert.ToInt32(picture.Height) + 4 + textHeight;
					return;
				}
				this.Height = 4 + textHeight;

				#endregion
			}

			#endregion

			/// <summary>
			/// The base method is not called, because the whole item, background included, is drawn
			/// into the buffer. That buffer is then copied in OnPaint.
			/// </summary>
			protected override void OnPaintBackground(PaintEventArgs e)
			{
                if (this.itemImage == null)
                {
                    this.itemImage = new Bitmap(this.Width, this.Height);
                    this.drawGraphics = Graphics.FromImage(this.itemImage);
                }
                this.PaintImage(this.drawGraphics);
			}

			/// <summary>
			/// Releases the buffer and its Graphics before the base control is disposed.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (drawGraphics != null)
					drawGraphics.Dispose();
				if (itemImage != null)
					itemImage.Dispose();
				base.Dispose(disposing);
			}

            /// <summary>
            /// While focused, the item looks for an image named like the icon with the suffix _f.
            /// When no such image exists, it falls back to the normal image and sets
            /// showSpecialBorder so that focus is shown with a drawn border instead.
            /// </summary>
            private void PaintImage(Graphics g)
			{
				bool showSpecialBorder = false;
				g.Clear(backColor);

				Program.globalState.PaintBackground(menuItemDescriptor.BackGroundImage, this, new Rectangle(0, 0, Width, Height), g, true);

				Icon icon = null;
				// Icons are searched before pictures, both for the _f variant and for the normal
				// one.
				if (Focused == true)
				{
					icon = Program.globalState.GetIcon(menuItemDescriptor.Icon + "_f");
					showSpecialBorder = (icon == null);
				}

				if ((Focused == false) || (icon == null))
					icon = Program.globalState.GetIcon(menuItemDescriptor.Icon);
					
				Bitmap picture = null;
				// The image is centred horizontally at the top edge. For example, a 32 px icon on
				// a 40 px wide item is drawn at x = 4.
				if (icon != null)
					g.DrawIcon(icon, (Width-icon.Width)/2, 0);
				else
				{
					if (Focused)
					{
						picture = Program.globalState.GetPicture(menuItemDescriptor.Icon + "_f");
						showSpecialBorder = (picture == null);
					}

					if ((Focused == false) || (picture == null))
						picture = Program.globalState.GetPicture(menuItemDescriptor.Icon);

					if (picture != null)
						g.DrawImage(picture, (Width-picture.Width)/2, 0);
				}

				// Height is recomputed here with the same formula as the constructor, so a change
				// in font or image height resizes the item through OnResize on the next paint.
				using (SolidBrush solidBrush = new SolidBrush(foreColor))
				{
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;

					SizeF textSize = g.MeasureString(menuItemDescriptor.Caption, captionFont);
					int textHeight = (int)textSize.Height * 2;

					if (icon != null)
					{
						Height = Convert.ToInt32(icon.Height) + 4 + textHeight;
						// The caption box starts 4 px below the image and 2 px in from the left,
						// and it is limited to two rows.
						DrawString(menuItemDescriptor.Caption, g, new RectangleF(2, icon.Height + 4, Width, Height - icon.Height - 4), 2, captionFont, solidBrush, format);
					}
					else if (picture != null)
					{
						Height = Convert.ToInt32(picture.Height) + 4 + textHeight;
						DrawString(menuItemDescriptor.Caption, g, new RectangleF(2, picture.Height + 4, Width, Height - picture.Height - 4), 2, captionFont, solidBrush, format);
					}
					else
					{
						Height = textHeight + 4;
						DrawString(menuItemDescriptor.Caption, g, new RectangleF(2, 4, Width, textHeight), 2, captionFont, solidBrush, format);
					}
				}


				// The border appears only when the item is focused and has no _f image. The outer
				// border is black and 5 px wide. The inner border is red, 2 px wide, and inset 3
				// px.
				if (this.Focused == true)
				{
					if (showSpecialBorder == true)
					{
                        g.DrawRectangle(outerBorderPen, 0, 0, ClientSize.Width, ClientSize.Height);
                        g.DrawRectangle(innerBorderPen, 3, 3, ClientSize.Width - 7, ClientSize.Height - 7);
					}
				}
			}

            /// <summary>
            /// Only copies the buffer prepared in OnPaintBackground.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.DrawImage(this.itemImage, 0, 0);
            }

			/// <summary>
			/// Acts only on a real size change. A width or height of zero keeps the old buffer,
			/// because a bitmap cannot be created with a zero size. Exceptions are logged instead
			/// of propagated.
			/// </summary>
			protected override void OnResize(EventArgs e)
			{
				try
				{
					if (oldSize != Size)
					{
						oldSize = base.Size;
						base.OnResize(e);
                        if (this.Width > 0 && this.Height > 0)
                        {
                            this.itemImage = new Bitmap(this.Width, this.Height);
                            this.drawGraphics = Graphics.FromImage(this.itemImage);
                        }
                        Invalidate();
					}
				}
				catch (Exception ex)
				{
					Program.Log.AddException(ex);
				}
			}

			/// <summary>
			/// Both focus handlers redraw at once, because PaintImage chooses the image and border
			/// from Focused. The message 0x000F is sent to the control's own handle before the base
			/// handler runs.
			/// </summary>
			protected override void OnGotFocus(EventArgs e)
			{
				Invalidate();
				Program.SendMessage(this.Handle, 0x000F, 0, 0);
				base.OnGotFocus (e);
			}

			protected override void OnLostFocus(EventArgs e)
			{
				Invalidate();
				Program.SendMessage(this.Handle, 0x000F, 0, 0);
				base.OnLostFocus (e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// Focus comes first. base.OnMouseDown then raises MouseDown, which starts the
				// long-tap timer in control_MouseDown.
				Focus();
				base.OnMouseDown (e);
			}


			#region DrawString
			/// <summary>
			/// Word-wraps str into at most rowNumber rows, or into any number of rows when
			/// rowNumber is 0 or less. Each row adds words while the row plus a space and the next
			/// word measures narrower than the rectangle. On the last allowed row with words left
			/// over, characters are cut until the row plus "..." fits, and "..." is appended.
			/// Example: with two rows and room for one word per row, "Open new order" draws "Open"
			/// and then "new..." or shorter. Rows step down by the height of the whole string
			/// measured on one line.
			/// </summary>
			private void DrawString(string str, Graphics graphics, RectangleF rectangle, int rowNumber, Font font, Brush brush, StringFormat format)
			{
				if (str == null)
					return;

				int maxRowCount = rowNumber > 0 ? rowNumber : int.MaxValue;
				SizeF strSize = graphics.MeasureString(str, font);
				int rowDistance = (int)strSize.Height;

				int rows = 0;
				float textPosY = rectangle.Y;
				float textPosX = rectangle.X;

				// Splitting on a single space keeps empty entries for repeated spaces; each such
				// entry adds one extra space to a row.
				string[] words = str.Split(' ');

				System.Collections.Generic.List<string> wordList = new System.Collections.Generic.List<string>();
				for (int i = 0; i < words.Length; i++)
					wordList.Add(words[i]);

				while (rows < maxRowCount && wordList.Count > 0)
				{
					string rowString = "";
					while (wordList.Count > 0 && graphics.MeasureString(rowString + " " + wordList[0], font).Width < rectangle.Width)
					{
						// Each added word brings a leading space, which is trimmed before the row
						// is drawn.
						rowString += " " + wordList[0];
						wordList.RemoveAt(0);
					}
					if (wordList.Count > 0 && rows + 1 == maxRowCount)
					{
						while (graphics.MeasureString(rowString + "...", font).Width > rectangle.Width)
						{
							rowString = rowString.Remove(rowString.Length-1, 1);
						}
						rowString += "...";
					}
					if (rowString == "")
					{
						if (rows + 1 == maxRowCount)
						{
							int i = 0;
							rowString = "";
							while (graphics.MeasureString(rowString + wordList[0][i] +"...", font).Width < rectangle.Width)
								rowString += wordList[0][i++];
							rowString += "...";
							wordList.Clear();
						}
						else
						{
							// A single word wider than the rectangle is broken at the width. Its
							// rest stays at the head of the list for the next row.
							int j = 0;
							rowString = "";
							while (j < wordList[0].Length)
							{
								if (graphics.MeasureString(rowString + wordList[0][j], font).Width >= rectangle.Width)
									break;
								rowString += wordList[0][j++];
							}
							wordList[0] = wordList[0].Substring(j);
						}

						graphics.DrawString(rowString, font, brush, new RectangleF(textPosX, textPosY, rectangle.Width, rectangle.Height), format);
					}
					else
						graphics.DrawString(rowString.Trim(), font, brush, new RectangleF(textPosX, textPosY, rectangle.Width, rectangle.Height), format);

					textPosY += rowDistance;
					rows++;
				}
			}
			#endregion
			
			/// <summary>
			/// We have to assign the events to the content control
			/// </summary>
			public void AssignTo()
			{
				// Called from the constructor. Each further call would attach the handlers again,
				// so the tap events would fire more than once.
				this.MouseDown += new MouseEventHandler(this.control_MouseDown);
				this.MouseUp += new MouseEventHandler(this.control_MouseUp);
				longTapTimer.Tick += new EventHandler(longTapTimer_Tick);
			}

			private void control_MouseDown(object sender, MouseEventArgs e)
			{
				// Restarts the 500 ms countdown and stores the press position in
				// Program.LastMousePosition.
				longTapTimer.Interval = LongTapMs;
				longTapTimer.Enabled = true;
				Program.LastMousePosition = new Point(e.X, e.Y);
			}

			private void control_MouseUp(object sender, MouseEventArgs e)
			{
				// If the timer is still enabled, no tick has happened yet, so this is a short tap.
				// After a long tap the timer is already off and nothing is raised here.
				if (longTapTimer.Enabled == true)
				{
					longTapTimer.Enabled = false;
					GS.Executor.HandleEvent(menuItemDescriptor.Name + ".std.on_select");
				}
			}

			private void longTapTimer_Tick(object sender, EventArgs e)
			{
				// Disabling first makes the tick fire once and stops the following mouse up from
				// also raising on_select.
				longTapTimer.Enabled = false;
				GS.Executor.HandleEvent(menuItemDescriptor.Name + ".std.on_alt_select");
			}

		}
}
