using System;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// Announcement sent by the sync server with the answer to the login.
	/// </summary>
	public class Announcement
	{
		public int Id;
		public string Text;
		public string Link;
		public DateTime Date;
		public string Extra;
		/// <summary>
		/// Private, so the blocking flag is fixed at construction and only read through IsBlocking.
		/// </summary>
		private bool block;

		public Announcement(int id, string text, bool block, string link, DateTime date, string extra)
		{
			Id = id;
			Text = text;
			this.block = block;
			Link = link;
			Date = date;
			Extra = extra;
		}

		/// <summary>
		/// A blocking announcement ends the session after it has been shown.
		/// </summary>
		public bool IsBlocking
		{
			get { return block; }
		}
	}
}
