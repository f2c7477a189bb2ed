/*
 * Builds a window with five status labels stacked at the top, all hidden, and a Close menu item
 * that starts disabled. The labels and the menu item are public fields; nothing here shows the
 * labels or enables Close.
 */
using System;
using System.Windows.Forms;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Shows the steps of a remote call: login, request, waiting, answer, logout.
	/// </summary>
	public class RemoteCallSyncForm : Form
	{
		public Label loginLabel = new Label();
		public Label sendRequestLabel = new Label();
		public Label waitLabel = new Label();
		public Label answerLabel = new Label();
		public Label logoutLabel = new Label();
		public MenuItem closeMenuItem = new MenuItem();

		public RemoteCallSyncForm()
		{
			Text = "Remote call";
			waitLabel.Text = "Waiting for the result.";
			// Controls docked to Top are laid out so that the last one added sits highest. The
			// array is therefore listed bottom-up, putting login first on screen and logout last.
			Label[] labels = new Label[] { logoutLabel, answerLabel, waitLabel, sendRequestLabel, loginLabel };
			foreach (Label label in labels)
			{
				label.Dock = DockStyle.Top;
				label.Visible = false;
				Controls.Add(label);
			}
			closeMenuItem.Text = "Close";
			closeMenuItem.Enabled = false;
			closeMenuItem.Click += new EventHandler(closeMenuItem_Click);
			Menu = new MainMenu();
			Menu.MenuItems.Add(closeMenuItem);
		}

		private void closeMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
