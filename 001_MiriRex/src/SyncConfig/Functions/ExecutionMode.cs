namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Execution mode value(s) which is/are passed into the function 
	/// and determines in what situations the function should be performed.
	/// </summary>
	public enum ExecutionMode 
	{
		/// <summary>
		/// Bits combine, e.g. Synchronous | Oneway is 5; any sets all eight.
		/// </summary>
		Synchronous = 1,
		Asynchronous = 2,
		Oneway = 4,
		any = 255
	}
}
