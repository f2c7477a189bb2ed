namespace LorleRen.MiriRex.SyncConfig
{
	/// <summary>
	/// Sync type codes chosen from the state of the local database.
	/// </summary>
	public enum SyncTypeCode
	{
		/// <summary>
		/// Incremental sync both ways.
		/// </summary>
		SyncUpDown = 16,
		/// <summary>
		/// New database: everything is downloaded (INITIALIZE_WITH_BACKUP).
		/// </summary>
		SyncDownAll = 79
	}
}
