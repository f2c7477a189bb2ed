/*
 * Lists the announcements in one read-only text box, in list order. Each one gives a date line,
 * then its text, its link if it has one, and a blank line. The Ok menu item only closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// Shows the announcements the sync server sent with the login.
	/// </summary>
	public class AnnouncementForm : Form
	{
		public AnnouncementForm(List<Announcement> announcements)
		{
			Text = "Announcements";
			TextBox text = new TextBox();
			text.Multiline = true;
			text.ReadOnly = true;
			text.ScrollBars = ScrollBars.Vertical;
			text.Dock = DockStyle.Fill;
			foreach (Announcement announcement in announcements)
			{
				// " !" after the date marks a blocking announcement.
				text.AppendText(announcement.Date.ToString("yyyy-MM-dd HH:mm") + (announcement.IsBlocking ? " !" : "") + Environment.NewLine);
				text.AppendText(announcement.Text + Environment.NewLine);
				// The link line is written only when the link is neither null nor empty.
				if (!string.IsNullOrEmpty(announcement.Link))
					text.AppendText(announcement.Link + Environment.NewLine);
				text.AppendText(Environment.NewLine);
			}
			Controls.Add(text);
			MenuItem ok = new MenuItem();
			ok.Text = "Ok";
			ok.Click += new EventHandler(ok_Click);
			Menu = new MainMenu();
			Menu.MenuItems.Add(ok);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
