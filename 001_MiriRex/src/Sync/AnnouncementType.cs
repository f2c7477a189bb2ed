namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// Type of an incoming announcement.
	/// </summary>
	public enum AnnouncementType
	{
		/// <summary>
		/// Announcement type is not known to this system.
		/// </summary>
		Unsupported		= 0,
		/// <summary>
		/// Announcement contains a text to be displayed.
		/// </summary>
		SimpleMessage	= 1,
		/// <summary>
		/// Announcement contains information about new version of the application.
		/// </summary>
		ClientUpgrade
	}
}
