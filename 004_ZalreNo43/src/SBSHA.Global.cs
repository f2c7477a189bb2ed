// SBSHA.Global.cs
// The other half of the SBSHA unit: SHA-1's message schedule, finalization and one-shot hash (FIPS 180-4).

using System;
using SBUtils;

namespace SBSHA
{
	public partial class __Global
	{
		// Loads a 64-byte block big-endian and expands it to the 80 words InternalSHA1 takes
		internal static uint[] ExpandSHA1(byte[] Block, int Offset)
		{
			uint[] W = new uint[80];
			for (int I = 0; I < 16; I++)
				W[I] = (uint)(Block[Offset + I * 4] << 24 | Block[Offset + I * 4 + 1] << 16 | Block[Offset + I * 4 + 2] << 8 | Block[Offset + I * 4 + 3]);
			for (int I = 16; I < 80; I++)
				W[I] = SBUtils.__Global.ROL(W[I - 3] ^ W[I - 8] ^ W[I - 14] ^ W[I - 16], 1);
			return W;
		}

		public static void BlockSHA1(byte[] Chunk, ref TSHA1Context Context)
		{
			InternalSHA1(ExpandSHA1(Chunk, 0), ref Context.A, ref Context.B, ref Context.C, ref Context.D, ref Context.E);
		}

		// The digest words are stored byte-swapped, so that the structure's bytes are the digest
		public static TMessageDigest160 FinalizeSHA1(ref TSHA1Context Context)
		{
			byte[] Pad = SBMD.__Global.MDPadding(Context.BufSize, Context.Size, true);
			HashSHA1(ref Context, Pad, (uint)Pad.Length);
			return new TMessageDigest160(SBUtils.__Global.SwapUInt32(Context.A), SBUtils.__Global.SwapUInt32(Context.B),
				SBUtils.__Global.SwapUInt32(Context.C), SBUtils.__Global.SwapUInt32(Context.D), SBUtils.__Global.SwapUInt32(Context.E));
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer, uint Size)
		{
			TSHA1Context Context = new TSHA1Context();
			InitializeSHA1(ref Context);
			HashSHA1(ref Context, Buffer, Size);
			return FinalizeSHA1(ref Context);
		}
	}
}
