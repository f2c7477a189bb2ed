namespace LorleRen.MiriRex.SyncConfig
{
	/// <summary>
	/// Description of check points.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Default steps of synchronization process form a plain loop. The size of the loop
	/// is saved into checkpoint 'Start'.
	/// </para>
	/// <para>
	/// Exceptional steps for preparing new database are done in separate loop. 
	/// </para>
	/// <para>
	/// Remote functions are called by yet another loop.
	/// </para> 
	/// </remarks>
	public enum CheckPoints
	{
		/// <summary>
		/// Special value of checkpoint indicating, no checkpoint is active at the time.
		/// </summary>
		None				= 0,

		/// <summary>
		/// Currently preparing data.
		/// </summary>
		Setup				= 1,

		/// <summary>
		/// Preparation has been finished and data can be sent from the handheld to host.
		/// </summary>
		Start,

		/// <summary>
		/// Data have been sent to host. Host is busy with its processing.
		/// </summary>
		ReadyToSend,

		/// <summary>
		/// Host has replied, all data have been read by the handheld and stored
		/// into local database.
		/// </summary>
		DataSent,

		/// <summary>
		/// Preparing new database to be used after synchronization.
		/// </summary>
		PrepareNewDb		= 5,

		/// <summary>
		/// New database is ready to be used instead of the original database
		/// created at installation time.
		/// Change log of the current database is full of deleted records, which are
		/// not needed in the new database. Do not save the checkpoint, until the current
		/// database is deleted.
		/// </summary>
		NewDbReady		= 61,

		/// <summary>
		/// Remote function call is in progress.
		/// </summary>
		RemoteCall			= 144,

		/// <summary>
		/// Results of remote function calls are being received from the server.
		/// </summary>
		RemoteCallGetResult	= 111,

		/// <summary>
		/// Changes are being applied in the master database (last check point number).
		/// </summary>
		ApplyChangesInMaster	= 145,

		/// <summary>
		/// The check point is not known.
		/// </summary>
		Invalid			= -1
	}
}
