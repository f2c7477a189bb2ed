using System;
using System.Windows.Forms;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// The server says the password of the client has been changed: asks for the new one, which the
	/// client stores in SyncClients and logs in with. Cancel ends the sync.
	/// </summary>
	public class PassChangedForm : Form
	{
		private SyncClient client;
		private TextBox password = new TextBox();

		public PassChangedForm(SyncClient client)
		{
			this.client = client;
			Text = "Password changed";
			Label label = new Label();
			label.Text = "Your password has been changed on the server. New password:";
			label.Dock = DockStyle.Top;
			label.Height = 40;
			password.PasswordChar = '*';
			password.Dock = DockStyle.Top;
			Controls.Add(password);
			// Added after the text box, so with both docked to Top the label ends up above it.
			Controls.Add(label);
			MenuItem cancel = new MenuItem();
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(cancel_Click);
			MenuItem ok = new MenuItem();
			ok.Text = "Ok";
			ok.Click += new EventHandler(ok_Click);
			Menu = new MainMenu();
			Menu.MenuItems.Add(cancel);
			Menu.MenuItems.Add(ok);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// Only stored here. The sync run logs in with it again and writes it into SyncClients.
			client.status.password = password.Text;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			// A CheckPoint of None ends the loop in SyncClient.Run.
			client.status.CheckPoint = SyncConfig.CheckPoints.None;
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
