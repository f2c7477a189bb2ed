/*
 * Groups three two-dimensional byte tables into one expanded key value.
 */
using System.Security;

using SBUtils;

namespace SB3DES
{
	/// <summary>
	/// Copying this struct copies array references, so copies share tables.
	/// </summary>
	public struct T3DESExpandedKey
	{
		public byte[,] Key1;
		public byte[,] Key2;
		public byte[,] Key3;
	}
}
