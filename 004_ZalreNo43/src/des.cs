namespace SBDES
{
	public struct TDESContext
	{
		public byte[,] ExpandedKey;
		public uint[] ExpandedKeyEx;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
	}
}
