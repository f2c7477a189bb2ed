namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// This flag defines wether a type is a field or flow ctrl command within a change log.
	/// </summary>
	enum ModificationType
	{
		/// <summary>
		/// End, value 0, is the flow command; Insert, Delete and Update are field changes.
		/// </summary>
		End		= 0,
		Insert	= 1,
		Delete	= 2,
		Update	= 3
	}
}
