// Stand-in for the device's connection manager (Windows Mobile GPRS connection set-up).
// A desktop has its network up already, so Setup does nothing.
namespace LorleRen.MiriRex.Sync
{
	public static class GPRSConnection
	{
		/// <summary>
		/// Opens the device's data connection towards the url.
		/// </summary>
		public static void Setup(string url)
		{
		}
	}
}
