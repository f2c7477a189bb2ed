using System;

namespace MiriRex
{
	/// <summary>
	/// Measures the time since the last Start, for the sync log.
	/// </summary>
	public static class MvTimer
	{
		/// <summary>
		/// Set when the type is loaded, so until the first Start the time is counted from then.
		/// </summary>
		private static DateTime started = DateTime.Now;

		public static void Start()
		{
			started = DateTime.Now;
		}

		public static TimeSpan EllapsedTime
		{
			get { return DateTime.Now - started; }
		}
	}
}
