// SBMD.Global.cs
// The other half of the SBMD unit: the MD5 context and finalization (RFC 1321) and the MD2
// block function, finalization and one-shot hash (RFC 1319).

using System;
using SBUtils;

namespace SBMD
{
	/// <summary>
	/// FinalizeMD5 reads Size as the count of bytes hashed, for the length field, and BufSize as
	/// the bytes pending in the current 64-byte block; A to D are the chaining words it returns.
	/// </summary>
	public struct TMD5Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A, B, C, D;
	}

	public partial class __Global
	{
		// RFC 1319's permutation of 0..255 built from the digits of pi
		static readonly byte[] MD2S = new byte[] {
			41, 46, 67, 201, 162, 216, 124, 1, 61, 54, 84, 161, 236, 240, 6, 19,
			98, 167, 5, 243, 192, 199, 115, 140, 152, 147, 43, 217, 188, 76, 130, 202,
			30, 155, 87, 60, 253, 212, 224, 22, 103, 66, 111, 24, 138, 23, 229, 18,
			190, 78, 196, 214, 218, 158, 222, 73, 160, 251, 245, 142, 187, 47, 238, 122,
			169, 104, 121, 145, 21, 178, 7, 63, 148, 194, 16, 137, 11, 34, 95, 33,
			128, 127, 93, 154, 90, 144, 50, 39, 53, 62, 204, 231, 191, 247, 151, 3,
			255, 25, 48, 179, 72, 165, 181, 209, 215, 94, 146, 42, 172, 86, 170, 198,
			79, 184, 56, 210, 150, 164, 125, 182, 118, 252, 107, 226, 156, 116, 4, 241,
			69, 157, 112, 89, 100, 113, 135, 32, 134, 91, 207, 101, 230, 45, 168, 2,
			27, 96, 37, 173, 174, 176, 185, 246, 28, 70, 97, 105, 52, 64, 126, 15,
			85, 71, 163, 35, 221, 81, 175, 58, 195, 92, 249, 206, 186, 197, 234, 38,
			44, 83, 13, 110, 133, 40, 132, 9, 211, 223, 205, 244, 65, 129, 77, 82,
			106, 220, 55, 200, 108, 193, 171, 250, 36, 225, 123, 8, 12, 189, 177, 74,
			120, 136, 149, 139, 227, 99, 232, 109, 233, 203, 213, 254, 59, 0, 29, 57,
			242, 239, 183, 14, 102, 88, 208, 228, 166, 119, 114, 248, 235, 117, 75, 10,
			49, 68, 80, 180, 143, 237, 31, 26, 219, 153, 141, 51, 159, 17, 131, 20 };

		/// <summary>
		/// Padding[n] is n bytes, each equal to n, as MD2 padding needs; for example Padding[3] =
		/// {3, 3, 3}. The 17 entries cover 0 to 16, and entry 0 is empty.
		/// </summary>
		static __Global()
		{
			Padding = new byte[17][];
			for (int I = 0; I <= 16; I++)
			{
				Padding[I] = new byte[I];
				for (int J = 0; J < I; J++)
					Padding[I][J] = (byte)I;
			}
		}

		// Pads to 56 bytes mod 64 and appends the bit length (little-endian for MD5)
		internal static byte[] MDPadding(uint BufSize, long Size, bool BigEndian)
		{
			// The 0x80 byte ends the data, and zeros run to 56 mod 64, followed by 8 length bytes.
			// BufSize 10 gives 46 + 8 = 54 bytes, ending the block at 64; BufSize 60 gives 60 + 8
			// = 68 bytes, spilling into a second block that ends at 128.
			byte[] Pad = new byte[((BufSize < 56) ? 56 : 120) - BufSize + 8];
			Pad[0] = 0x80;
			long Bits = Size * 8;
			// The bit count goes into the last 8 bytes, low byte first for MD5, or reversed for
			// SHA-1's big-endian length.
			for (int I = 0; I < 8; I++)
				Pad[BigEndian ? Pad.Length - 1 - I : Pad.Length - 8 + I] = (byte)(Bits >> (I * 8));
			return Pad;
		}

		public static TMessageDigest128 FinalizeMD5(ref TMD5Context Context)
		{
			byte[] Pad = MDPadding(Context.BufSize, Context.Size, false);
			HashMD5(ref Context, Pad, (uint)Pad.Length);
			return new TMessageDigest128(Context.A, Context.B, Context.C, Context.D);
		}

		/// <summary>
		/// X is the 48-byte work area: the state, the block and their XOR. Each checksum byte is
		/// chained through L, starting from checksum byte 15, so the order of updates matters.
		/// After 18 passes of 48 S-box substitutions, with T stepped by the pass number, the first
		/// 16 bytes of X become the new state.
		/// </summary>
		internal static void MD2ProcessBlock(ref TMD2Context Context, byte[] Block, int Offset)
		{
			byte[] X = new byte[48];
			byte L = Context.Checksum[15];
			for (int J = 0; J < 16; J++)
			{
				X[J] = Context.State[J];
				X[16 + J] = Block[Offset + J];
				X[32 + J] = (byte)(Context.State[J] ^ Block[Offset + J]);
				L = Context.Checksum[J] ^= MD2S[Block[Offset + J] ^ L];
			}
			int T = 0;
			for (int J = 0; J < 18; J++)
			{
				for (int K = 0; K < 48; K++)
					T = X[K] ^= MD2S[T];
				T = (T + J) & 0xFF;
			}
			Array.Copy(X, Context.State, 16);
		}

		internal static TMessageDigest128 FinalizeMD2(ref TMD2Context Context)
		{
			// A full buffer (BufSize 0) still gets a whole block of sixteen 16s. The checksum is
			// then hashed as one last block; it is cloned because MD2ProcessBlock rewrites
			// Checksum while it reads the block.
			byte[] Pad = Padding[16 - Context.BufSize];
			HashMD2(ref Context, Pad, 0, Pad.Length);
			MD2ProcessBlock(ref Context, (byte[])Context.Checksum.Clone(), 0);
			return new TMessageDigest128(BitConverter.ToUInt32(Context.State, 0), BitConverter.ToUInt32(Context.State, 4),
				BitConverter.ToUInt32(Context.State, 8), BitConverter.ToUInt32(Context.State, 12));
		}

		/// <summary>
		/// Size is cast to int for the streaming call, so it must fit in an int and be no larger
		/// than Buffer.
		/// </summary>
		public static TMessageDigest128 HashMD2(byte[] Buffer, uint Size)
		{
			TMD2Context Context = new TMD2Context();
			InitializeMD2(ref Context);
			HashMD2(ref Context, Buffer, 0, (int)Size);
			return FinalizeMD2(ref Context);
		}
	}
}
