/*
 * Carries RC2 cipher state: 16-bit expanded key words, a vector, and a tail with its length.
 */
using System.Windows.Forms;
using SBUtils;

namespace SBRC2
{
	public struct TRC2Context
	{
		public ushort[] ExpandedKey;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
	}
}
