// SBRIPEMD.Global.cs
// RIPEMD-160's word selection, rotation and constant tables (Dobbertin, Bosselaers, Preneel),
// and the CRC32 table of the reflected polynomial 0xEDB88320.

namespace SBRIPEMD
{
	public partial class __Global
	{
		/// <summary>
		/// Message word index for each of the 80 steps of the left line; each row of 16 names every
		/// word 0 to 15 exactly once. RMD_rd does the same for the right line.
		/// </summary>
		internal static readonly int[] RMD_r = new int[] {
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15,
			7, 4, 13, 1, 10, 6, 15, 3, 12, 0, 9, 5, 2, 14, 11, 8,
			3, 10, 14, 4, 9, 15, 8, 1, 2, 7, 0, 6, 13, 11, 5, 12,
			1, 9, 11, 10, 0, 8, 12, 4, 13, 3, 7, 15, 14, 5, 6, 2,
			4, 0, 5, 9, 7, 12, 2, 10, 14, 1, 3, 8, 11, 6, 15, 13 };
		internal static readonly int[] RMD_rd = new int[] {
			5, 14, 7, 0, 9, 2, 11, 4, 13, 6, 15, 8, 1, 10, 3, 12,
			6, 11, 3, 7, 0, 13, 5, 10, 14, 15, 8, 12, 4, 9, 1, 2,
			15, 5, 1, 3, 7, 14, 6, 9, 11, 8, 12, 2, 10, 0, 4, 13,
			8, 6, 4, 1, 3, 11, 15, 0, 5, 12, 2, 13, 9, 7, 10, 14,
			12, 15, 10, 4, 1, 5, 8, 7, 6, 2, 13, 14, 0, 3, 9, 11 };
		/// <summary>
		/// Left-rotation amounts per step for the left line; RMD_sd holds them for the right line.
		/// </summary>
		internal static readonly int[] RMD_s = new int[] {
			11, 14, 15, 12, 5, 8, 7, 9, 11, 13, 14, 15, 6, 7, 9, 8,
			7, 6, 8, 13, 11, 9, 7, 15, 7, 12, 15, 9, 11, 7, 13, 12,
			11, 13, 6, 7, 14, 9, 13, 15, 14, 8, 13, 6, 5, 12, 7, 5,
			11, 12, 14, 15, 14, 15, 9, 8, 9, 14, 5, 6, 8, 6, 5, 12,
			9, 15, 5, 11, 6, 8, 13, 12, 5, 12, 13, 14, 11, 8, 5, 6 };
		internal static readonly int[] RMD_sd = new int[] {
			8, 9, 9, 11, 13, 15, 15, 5, 7, 7, 8, 11, 14, 14, 12, 6,
			9, 13, 15, 7, 12, 8, 9, 11, 7, 7, 12, 7, 6, 15, 13, 11,
			9, 7, 15, 11, 8, 6, 6, 14, 12, 13, 5, 14, 13, 13, 7, 5,
			15, 5, 8, 11, 14, 14, 6, 14, 6, 9, 12, 9, 12, 5, 15, 8,
			8, 5, 12, 9, 12, 5, 14, 6, 8, 13, 6, 5, 15, 13, 11, 11 };
		/// <summary>
		/// Five additive constants, one per group of 16 steps; the left line's first group and the
		/// right line's last group add zero.
		/// </summary>
		internal static readonly uint[] RMD_K = new uint[] { 0x00000000, 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xA953FD4E };
		internal static readonly uint[] RMD_Kd = new uint[] { 0x50A28BE6, 0x5C4DD124, 0x6D703EF3, 0x7A6D76E9, 0x00000000 };
	}
}

namespace SBCRC
{
	public partial class __Global
	{
		public static readonly uint[] CRC32Table = MakeCRC32Table();

		/// <summary>
		/// Each byte is shifted right eight times, and the reflected polynomial is XORed in
		/// whenever a set bit falls out. Entry 0 is 0; for entry 128 seven shifts bring the bit
		/// down to 1, and the eighth shift gives 0xEDB88320.
		/// </summary>
		static uint[] MakeCRC32Table()
		{
			uint[] Result = new uint[256];
			for (uint I = 0; I < 256; I++)
			{
				uint C = I;
				for (int K = 0; K < 8; K++)
					C = ((C & 1) != 0) ? (0xEDB88320 ^ (C >> 1)) : (C >> 1);
				Result[I] = C;
			}
			return Result;
		}
	}
}
