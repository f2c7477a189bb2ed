/*
 * Carries CAST-128 cipher state: the expanded key, a vector and a count of bytes left.
 */
using System.Windows.Forms;
using SBUtils;

namespace SBCAST128
{
	public struct TCAST128Context
	{
		public uint[] ExpandedKey;
		public byte[] Vector;
		public int BytesLeft;
	}
}
