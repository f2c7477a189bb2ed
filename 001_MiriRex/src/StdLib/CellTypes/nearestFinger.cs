namespace LorleRen.MiriRex.StdLib.CellTypes
{
	/// <summary>
	/// Finger of the AnalogHour clock face nearest to the touched point.
	/// </summary>
	enum nearestFinger
	{
		/// <summary>
		/// No matching finger nearby.
		/// </summary>
		none	= -1,
		/// <summary>
		/// Finger for value &quot;hour&quot;.
		/// </summary>
		hour,
		/// <summary>
		/// Finger for value &quot;minute&quot;.
		/// </summary>
		min,
		/// <summary>
		/// Finger for value &quot;second&quot;.
		/// </summary>
		sec
	}
}
