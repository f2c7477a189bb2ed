namespace LorleRen.MiriRex.SyncConfig
{
	/// <summary>
	/// Signature of delegate for StatusChange event.
	/// </summary>
	public delegate void StatusChangeEventHandler(CheckPoints checkPoint, int step, string message);
}
