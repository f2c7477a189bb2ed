/*
 * Holds an expanded key as three jagged arrays of 32-bit words.
 */
using SBStrUtils;
using SBUtils;

namespace SBCamellia
{
	public struct TSBCamelliaExpandedKey
	{
		public uint[][] K;
		public uint[][] KE;
		public uint[][] KW;
	}
}
