/*
 * code packs an op byte, a bits byte and a ushort val; codetype lists CODES, LENS and DISTS.
 */
using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBZUncompressUnit
{
	public struct code
	{
		public byte op;
		public byte bits;
		public ushort val;
		
		public code(byte aOP, byte aBits, ushort aVal)
		{
			op = aOP;
			bits = aBits;
			val = aVal;
		}
	}

	public enum codetype
	{
		CODES, LENS, DISTS
	}
}
