// SBSHA2.Global.cs
// The other half of the SBSHA2 unit: the SHA-256 and SHA-512 contexts, compression functions,
// update and finalization (FIPS 180-4), and the SHA-384/512 initializers.

using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBSHA2
{
	/// <summary>
	/// Size counts every byte given to HashSHA256, Buffer holds BufSize pending bytes (0 to 63) of
	/// an unfinished block, and A to H are the chaining words. Buffer must be allocated before any
	/// partial block is copied into it.
	/// </summary>
	public struct TSHA256Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A, B, C, D, E, F, G, H;

		public void Initialize()
		{
			Buffer = new byte[64];
		}
	}

	/// <summary>
	/// The byte count is split into two 64-bit halves, so counts past 2^64 carry into SizeHi;
	/// Buffer holds 128-byte blocks.
	/// </summary>
	public struct TSHA512Context
	{
		public ulong SizeLo;
		public ulong SizeHi;
		public byte[] Buffer;
		public uint BufSize;
		public ulong A, B, C, D, E, F, G, H;
	}

	public partial class __Global
	{
		/// <summary>
		/// One round constant per round, indexed by the round number in BlockSHA256.
		/// </summary>
		static readonly uint[] K256 = new uint[] {
			0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
			0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
			0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
			0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
			0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
			0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
			0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
			0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2 };

		static readonly ulong[] K512 = new ulong[] {
			0x428a2f98d728ae22, 0x7137449123ef65cd, 0xb5c0fbcfec4d3b2f, 0xe9b5dba58189dbbc, 0x3956c25bf348b538,
			0x59f111f1b605d019, 0x923f82a4af194f9b, 0xab1c5ed5da6d8118, 0xd807aa98a3030242, 0x12835b0145706fbe,
			0x243185be4ee4b28c, 0x550c7dc3d5ffb4e2, 0x72be5d74f27b896f, 0x80deb1fe3b1696b1, 0x9bdc06a725c71235,
			0xc19bf174cf692694, 0xe49b69c19ef14ad2, 0xefbe4786384f25e3, 0x0fc19dc68b8cd5b5, 0x240ca1cc77ac9c65,
			0x2de92c6f592b0275, 0x4a7484aa6ea6e483, 0x5cb0a9dcbd41fbd4, 0x76f988da831153b5, 0x983e5152ee66dfab,
			0xa831c66d2db43210, 0xb00327c898fb213f, 0xbf597fc7beef0ee4, 0xc6e00bf33da88fc2, 0xd5a79147930aa725,
			0x06ca6351e003826f, 0x142929670a0e6e70, 0x27b70a8546d22ffc, 0x2e1b21385c26c926, 0x4d2c6dfc5ac42aed,
			0x53380d139d95b3df, 0x650a73548baf63de, 0x766a0abb3c77b2a8, 0x81c2c92e47edaee6, 0x92722c851482353b,
			0xa2bfe8a14cf10364, 0xa81a664bbc423001, 0xc24b8b70d0f89791, 0xc76c51a30654be30, 0xd192e819d6ef5218,
			0xd69906245565a910, 0xf40e35855771202a, 0x106aa07032bbd1b8, 0x19a4c116b8d2d0c8, 0x1e376c085141ab53,
			0x2748774cdf8eeb99, 0x34b0bcb5e19b48a8, 0x391c0cb3c5c95a63, 0x4ed8aa4ae3418acb, 0x5b9cca4f7763e373,
			0x682e6ff3d6b2b8a3, 0x748f82ee5defb2fc, 0x78a5636f43172f60, 0x84c87814a1f0ab72, 0x8cc702081a6439ec,
			0x90befffa23631e28, 0xa4506cebde82bde9, 0xbef9a3f7b2c67915, 0xc67178f2e372532b, 0xca273eceea26619c,
			0xd186b8c721c0c207, 0xeada7dd6cde0eb1e, 0xf57d4f7fee6ed178, 0x06f067aa72176fba, 0x0a637dc5a2c898a6,
			0x113f9804bef90dae, 0x1b710b35131c471b, 0x28db77f523047d84, 0x32caab7b40c72493, 0x3c9ebe0a15c9bebc,
			0x431d67c49c100d4c, 0x4cc5d4becb3e42b6, 0x597f299cfc657e2a, 0x5fcb6fab3ad6faec, 0x6c44198c4a475817 };

		/// <summary>
		/// N = 0 still returns X, because C# masks the shift count 32 to 0.
		/// </summary>
		static uint ROR(uint X, int N)
		{
			return (X >> N) | (X << (32 - N));
		}

		static ulong ROR64(ulong X, int N)
		{
			return (X >> N) | (X << (64 - N));
		}

		/// <summary>
		/// Needs 64 readable bytes at Offset. It loads 16 big-endian words, expands them to 64,
		/// runs 64 rounds on copies of the chaining words and adds the results back mod 2^32.
		/// </summary>
		static void BlockSHA256(ref TSHA256Context Context, byte[] Chunk, int Offset)
		{
			uint[] W = new uint[64];
			for (int I = 0; I < 16; I++)
				W[I] = (uint)(Chunk[Offset + I * 4] << 24 | Chunk[Offset + I * 4 + 1] << 16 | Chunk[Offset + I * 4 + 2] << 8 | Chunk[Offset + I * 4 + 3]);
			for (int I = 16; I < 64; I++)
				W[I] = (ROR(W[I - 2], 17) ^ ROR(W[I - 2], 19) ^ (W[I - 2] >> 10)) + W[I - 7] +
					(ROR(W[I - 15], 7) ^ ROR(W[I - 15], 18) ^ (W[I - 15] >> 3)) + W[I - 16];
			uint A = Context.A, B = Context.B, C = Context.C, D = Context.D, E = Context.E, F = Context.F, G = Context.G, H = Context.H;
			for (int I = 0; I < 64; I++)
			{
				uint T1 = H + (ROR(E, 6) ^ ROR(E, 11) ^ ROR(E, 25)) + ((E & F) ^ (~E & G)) + K256[I] + W[I];
				uint T2 = (ROR(A, 2) ^ ROR(A, 13) ^ ROR(A, 22)) + ((A & B) ^ (A & C) ^ (B & C));
				H = G; G = F; F = E; E = D + T1; D = C; C = B; B = A; A = T1 + T2;
			}
			Context.A += A; Context.B += B; Context.C += C; Context.D += D;
			Context.E += E; Context.F += F; Context.G += G; Context.H += H;
		}

		/// <summary>
		/// Size is added once, up front. Each pass takes N, the room left in the buffer or what
		/// remains of the input. A whole block that meets an empty buffer is compressed straight
		/// from Chunk; anything else is copied in and compressed when the buffer reaches 64. For
		/// example, BufSize 10 and Size 100 give a first pass where N = 54 fills and compresses the
		/// buffer, and a second pass where N = 46 leaves BufSize at 46.
		/// </summary>
		public static void HashSHA256(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			Context.Size += Size;
			while (Size > 0)
			{
				uint N = Math.Min(64 - Context.BufSize, Size);
				if (Context.BufSize == 0 && N == 64)
					BlockSHA256(ref Context, Chunk, StartIndex);
				else
				{
					SBUtils.__Global.Move(Chunk, StartIndex, Context.Buffer, (int)Context.BufSize, (int)N);
					Context.BufSize += N;
					if (Context.BufSize == 64)
					{
						BlockSHA256(ref Context, Context.Buffer, 0);
						Context.BufSize = 0;
					}
				}
				StartIndex += (int)N;
				Size -= N;
			}
		}

		// The digest words are stored byte-swapped, so that the structure's bytes are the digest
		public static TMessageDigest256 FinalizeSHA256(ref TSHA256Context Context)
		{
			// Bits is read before the pad is hashed, because HashSHA256 also adds the pad's own
			// length to Size.
			long Bits = Context.Size * 8;
			// Same layout as MDPadding: 0x80, zeros to 56 mod 64, then the bit count, most
			// significant byte first.
			byte[] Pad = new byte[((Context.BufSize < 56) ? 56 : 120) - Context.BufSize + 8];
			Pad[0] = 0x80;
			for (int I = 0; I < 8; I++)
				Pad[Pad.Length - 1 - I] = (byte)(Bits >> (I * 8));
			HashSHA256(ref Context, Pad, 0, (uint)Pad.Length);
			return new TMessageDigest256(SBUtils.__Global.SwapUInt32(Context.A), SBUtils.__Global.SwapUInt32(Context.B),
				SBUtils.__Global.SwapUInt32(Context.C), SBUtils.__Global.SwapUInt32(Context.D), SBUtils.__Global.SwapUInt32(Context.E),
				SBUtils.__Global.SwapUInt32(Context.F), SBUtils.__Global.SwapUInt32(Context.G), SBUtils.__Global.SwapUInt32(Context.H));
		}

		/// <summary>
		/// Resets both counts and the buffer and loads the eight starting words; SHA-384 and
		/// SHA-512 differ here only in those words.
		/// </summary>
		static void InitializeSHA512(ref TSHA512Context Context, ulong A, ulong B, ulong C, ulong D, ulong E, ulong F, ulong G, ulong H)
		{
			Context.SizeLo = 0;
			Context.SizeHi = 0;
			Context.Buffer = new byte[128];
			Context.BufSize = 0;
			Context.A = A; Context.B = B; Context.C = C; Context.D = D;
			Context.E = E; Context.F = F; Context.G = G; Context.H = H;
		}

		public static void InitializeSHA384(ref TSHA512Context Context)
		{
			InitializeSHA512(ref Context, 0xcbbb9d5dc1059ed8, 0x629a292a367cd507, 0x9159015a3070dd17, 0x152fecd8f70e5939,
				0x67332667ffc00b31, 0x8eb44a8768581511, 0xdb0c2e0d64f98fa7, 0x47b5481dbefa4fa4);
		}

		public static void InitializeSHA512(ref TSHA512Context Context)
		{
			InitializeSHA512(ref Context, 0x6a09e667f3bcc908, 0xbb67ae8584caa73b, 0x3c6ef372fe94f82b, 0xa54ff53a5f1d36f1,
				0x510e527fade682d1, 0x9b05688c2b3e6c1f, 0x1f83d9abfb41bd6b, 0x5be0cd19137e2179);
		}

		/// <summary>
		/// Each of the 16 words is built from 8 bytes, most significant first, by shifting left 8
		/// bits per byte; 80 rounds then follow the SHA-256 pattern on 64-bit words.
		/// </summary>
		static void BlockSHA512(ref TSHA512Context Context, byte[] Chunk, int Offset)
		{
			ulong[] W = new ulong[80];
			for (int I = 0; I < 16; I++)
				for (int J = 0; J < 8; J++)
					W[I] = (W[I] << 8) | Chunk[Offset + I * 8 + J];
			for (int I = 16; I < 80; I++)
				W[I] = (ROR64(W[I - 2], 19) ^ ROR64(W[I - 2], 61) ^ (W[I - 2] >> 6)) + W[I - 7] +
					(ROR64(W[I - 15], 1) ^ ROR64(W[I - 15], 8) ^ (W[I - 15] >> 7)) + W[I - 16];
			ulong A = Context.A, B = Context.B, C = Context.C, D = Context.D, E = Context.E, F = Context.F, G = Context.G, H = Context.H;
			for (int I = 0; I < 80; I++)
			{
				ulong T1 = H + (ROR64(E, 14) ^ ROR64(E, 18) ^ ROR64(E, 41)) + ((E & F) ^ (~E & G)) + K512[I] + W[I];
				ulong T2 = (ROR64(A, 28) ^ ROR64(A, 34) ^ ROR64(A, 39)) + ((A & B) ^ (A & C) ^ (B & C));
				H = G; G = F; F = E; E = D + T1; D = C; C = B; B = A; A = T1 + T2;
			}
			Context.A += A; Context.B += B; Context.C += C; Context.D += D;
			Context.E += E; Context.F += F; Context.G += G; Context.H += H;
		}

		public static void HashSHA512(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			// SizeLo wraps mod 2^64, so ending below Size means it overflowed, and 1 is carried
			// into SizeHi. For example, SizeLo = 2^64 - 10 plus 16 gives 6, which is less than 16,
			// so SizeHi grows by 1.
			Context.SizeLo += Size;
			if (Context.SizeLo < Size)
				Context.SizeHi++;
			while (Size > 0)
			{
				uint N = Math.Min(128 - Context.BufSize, Size);
				if (Context.BufSize == 0 && N == 128)
					BlockSHA512(ref Context, Chunk, StartIndex);
				else
				{
					SBUtils.__Global.Move(Chunk, StartIndex, Context.Buffer, (int)Context.BufSize, (int)N);
					Context.BufSize += N;
					if (Context.BufSize == 128)
					{
						BlockSHA512(ref Context, Context.Buffer, 0);
						Context.BufSize = 0;
					}
				}
				StartIndex += (int)N;
				Size -= N;
			}
		}

		/// <summary>
		/// Reverses all 8 bytes by swapping within each half and exchanging the halves, so
		/// 0x0102030405060708 becomes 0x0807060504030201; the cast to long keeps the bits.
		/// </summary>
		static long Swap64(ulong X)
		{
			return (long)(((ulong)SBUtils.__Global.SwapUInt32((uint)X) << 32) | SBUtils.__Global.SwapUInt32((uint)(X >> 32)));
		}

		public static TMessageDigest512 FinalizeSHA512(ref TSHA512Context Context)
		{
			// The bit count is 128 bits wide: BitsLo is SizeLo * 8 mod 2^64, and the top three
			// bits shifted out of SizeLo move into BitsHi. Both are read before the pad is hashed,
			// because hashing it changes SizeLo.
			ulong BitsLo = Context.SizeLo << 3, BitsHi = (Context.SizeHi << 3) | (Context.SizeLo >> 61);
			// Zeros run to 112 mod 128, followed by 16 length bytes. BufSize 100 gives 28 bytes,
			// ending at 128; BufSize 120 gives 136 bytes, ending at 256.
			byte[] Pad = new byte[((Context.BufSize < 112) ? 112 : 240) - Context.BufSize + 16];
			Pad[0] = 0x80;
			for (int I = 0; I < 8; I++)
			{
				// The low 64 bits go in the last 8 bytes and the high 64 bits in the 8 before
				// them, each most significant byte first.
				Pad[Pad.Length - 1 - I] = (byte)(BitsLo >> (I * 8));
				Pad[Pad.Length - 9 - I] = (byte)(BitsHi >> (I * 8));
			}
			HashSHA512(ref Context, Pad, 0, (uint)Pad.Length);
			return new TMessageDigest512(Swap64(Context.A), Swap64(Context.B), Swap64(Context.C), Swap64(Context.D),
				Swap64(Context.E), Swap64(Context.F), Swap64(Context.G), Swap64(Context.H));
		}
	}
}
