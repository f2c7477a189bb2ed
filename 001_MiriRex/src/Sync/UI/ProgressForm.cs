using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LorleRen.MiriRex.SyncConfig;
using LorleRen.MiriRex.SyncConfig.Functions;

namespace LorleRen.MiriRex.Sync.UI
{
	/// <summary>
	/// Runs a sync and shows its status messages, check point by check point.
	/// </summary>
	public class ProgressForm : Form
	{
		/// <summary>
		/// Check points of the last run, in order; messages[i] holds the steps of msgCheckPoints[i].
		/// </summary>
		public static List<CheckPoints> msgCheckPoints = new List<CheckPoints>();
		/// <summary>
		/// Parallel to msgCheckPoints: a new entry starts whenever the check point differs from the
		/// previous one, so one check point can appear more than once if another comes in between.
		/// </summary>
		public static List<Dictionary<int, string>> messages = new List<Dictionary<int, string>>();

		/// <summary>
		/// Cancel when the settings asked for at the start were cancelled: then the sync does not run.
		/// </summary>
		public DialogResult Result = DialogResult.OK;

		private SyncClient syncClient;
		private ListBox list = new ListBox();
		private MenuItem closeItem = new MenuItem();

		public ProgressForm(SyncClient syncClient)
		{
			this.syncClient = syncClient;
			Text = "Synchronization";
			list.Dock = DockStyle.Fill;
			Controls.Add(list);
			closeItem.Text = "Close";
			closeItem.Enabled = false;
			closeItem.Click += new EventHandler(closeItem_Click);
			Menu = new MainMenu();
			Menu.MenuItems.Add(closeItem);

			// The settings are asked for only when no server address is stored yet. Their dialog
			// result is kept in Result.
			if (string.IsNullOrEmpty(syncClient.status.server_address))
				Result = new SetupForm().ShowDialog();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The static lists are shared, so they are cleared to hold only this run.
			msgCheckPoints.Clear();
			messages.Clear();
			syncClient.status.StatusChanged += new StatusChangeEventHandler(status_Changed);
			syncClient.status.ErrorOccured += new StatusChangeEventHandler(status_Changed);
			// The handlers are removed in finally so this form does not stay subscribed when Run
			// throws.
			try
			{
				syncClient.Run();
			}
			finally
			{
				syncClient.status.StatusChanged -= new StatusChangeEventHandler(status_Changed);
				syncClient.status.ErrorOccured -= new StatusChangeEventHandler(status_Changed);
			}
			list.Items.Add(syncClient.IsError ? "Error: " + syncClient.status.errorMessage : "Synchron finished.");
			list.TopIndex = list.Items.Count - 1;
			closeItem.Enabled = true;
		}

		private void status_Changed(CheckPoints checkPoint, int step, string message)
		{
			// Only a change of check point opens a new group and a new heading in the list.
			if (msgCheckPoints.Count == 0 || msgCheckPoints[msgCheckPoints.Count - 1] != checkPoint)
			{
				msgCheckPoints.Add(checkPoint);
				messages.Add(new Dictionary<int, string>());
				list.Items.Add(Status.CheckPointNames[checkPoint]);
			}
			// A repeated step number within one check point replaces its earlier message here,
			// while the list shows both.
			messages[messages.Count - 1][step] = message;
			list.Items.Add("  " + message);
			list.TopIndex = list.Items.Count - 1;
			// Run blocks the UI thread, so pending events are processed to repaint the list.
			Application.DoEvents();
		}

		private void closeItem_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
