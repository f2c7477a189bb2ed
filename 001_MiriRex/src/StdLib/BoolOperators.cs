namespace LorleRen.MiriRex.StdLib
{
	/// <summary>
	/// A boolean operator which is used within a predicate tree.
	/// </summary>
	public enum BoolOperators
	{
		/// <summary>
		/// Logical AND operator (conjunction).
		/// </summary>
		AND,
		/// <summary>
		/// Logical OR operator (disjunction).
		/// </summary>
		OR
	}
}
