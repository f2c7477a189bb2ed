/*
 * Holds DES working state. Initialize allocates a 16 by 48 schedule, a 192-word array and 8-byte
 * vector and tail buffers, with TailLen zero.
 */
namespace SBDES
{
	public struct TDESContext
	{
		public byte[,] ExpandedKey;
		public uint[] ExpandedKeyEx;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;

		public void Initialize()
		{
			ExpandedKey = new byte[16, 48];
			ExpandedKeyEx = new uint[192];
			Vector = new byte[8];
			Tail = new byte[8];
			TailLen = 0;
		}
	}
}
