using System;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// The connection to the sync server failed.
	/// </summary>
	public class NetworkException : Exception
	{
		/// <summary>
		/// Wraps the socket or IO failure, which is kept as InnerException.
		/// </summary>
		public NetworkException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
