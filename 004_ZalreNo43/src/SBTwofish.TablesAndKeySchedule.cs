/*
 * Builds the GF(2^8) multiplication tables for the MDS matrix, the fixed permutations q0 and q1
 * from their 4-bit tables, and the Reed-Solomon matrix. It then turns a key into 40 round subkeys,
 * the S-box key words and four keyed 256-byte S-boxes. ExpandKey splits the padded key into even
 * and odd words, forms subkey pairs from two h results, and fills the S-boxes one input byte at a
 * time. Encryption and decryption set-up are the same call.
 */
using System;

namespace SBTwofish
{
	// Twofish tables (q0, q1, the MDS multiples, the RS matrix) and key schedule, from the Twofish specification
	public partial class __Global
	{
		// x * 0xEF and x * 0x5B in GF(2^8) modulo x^8+x^6+x^5+x^3+1, the MDS matrix's entries
		internal static readonly byte[] ArrEF = MultiplyTable(0xEF);
		internal static readonly byte[] Arr5B = MultiplyTable(0x5B);

		/// <summary>
		/// Rows 0 to 3 are t0 to t3 of q0 and rows 4 to 7 those of q1; each round uses one row for
		/// the high nibble and the next for the low.
		/// </summary>
		private static readonly byte[,] QT = new byte[,]
		{
			{ 0x8, 0x1, 0x7, 0xD, 0x6, 0xF, 0x3, 0x2, 0x0, 0xB, 0x5, 0x9, 0xE, 0xC, 0xA, 0x4 },
			{ 0xE, 0xC, 0xB, 0x8, 0x1, 0x2, 0x3, 0x5, 0xF, 0x4, 0xA, 0x6, 0x7, 0x0, 0x9, 0xD },
			{ 0xB, 0xA, 0x5, 0xE, 0x6, 0xD, 0x9, 0x0, 0xC, 0x8, 0xF, 0x3, 0x2, 0x4, 0x7, 0x1 },
			{ 0xD, 0x7, 0xF, 0x4, 0x1, 0x2, 0x6, 0xE, 0x9, 0xB, 0x3, 0x0, 0x8, 0x5, 0xC, 0xA },
			{ 0x2, 0x8, 0xB, 0xD, 0xF, 0x7, 0x6, 0xE, 0x3, 0x1, 0x9, 0x4, 0x0, 0xA, 0xC, 0x5 },
			{ 0x1, 0xE, 0x2, 0xB, 0x4, 0xC, 0x3, 0x7, 0x6, 0xD, 0xA, 0x5, 0xF, 0x9, 0x0, 0x8 },
			{ 0x4, 0xC, 0x7, 0x5, 0x1, 0x6, 0x9, 0xA, 0x0, 0xE, 0xD, 0x8, 0x2, 0xB, 0x3, 0xF },
			{ 0xB, 0x9, 0x5, 0x1, 0xC, 0x3, 0xD, 0xE, 0x6, 0x4, 0x7, 0xF, 0x2, 0x0, 0x8, 0xA }
		};

		static __Global()
		{
			// P8x8[0] = q0, P8x8[1] = q1, built from the 4-bit tables t0..t3
			P8x8 = new byte[2, 256];
			for (int q = 0; q < 2; q++)
			{
				for (int x = 0; x < 256; x++)
				{
					int A = x >> 4, B = x & 15;
					for (int r = 0; r < 2; r++)
					{
						int A1 = A ^ B;
						// (B >> 1) | (B << 3) masked to four bits rotates B right by one, and 8 *
						// A keeps only A's low bit, moved to the top.
						int B1 = (A ^ ((B >> 1) | (B << 3)) ^ (8 * A)) & 15;
						A = QT[q * 4 + r * 2, A1];
						B = QT[q * 4 + r * 2 + 1, B1];
					}
					P8x8[q, x] = (byte)(B << 4 | A);
				}
			}
			// the Reed-Solomon matrix that makes the S-box key
			MDS = new byte[,]
			{
				{ 0x01, 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E },
				{ 0xA4, 0x56, 0x82, 0xF3, 0x1E, 0xC6, 0x68, 0xE5 },
				{ 0x02, 0xA1, 0xFC, 0xC1, 0x47, 0xAE, 0x3D, 0x19 },
				{ 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E, 0x03 }
			};
		}

		private static byte[] MultiplyTable(int Factor)
		{
			byte[] Result = new byte[256];
			for (int x = 0; x < 256; x++)
			{
				int P = 0, A = x;
				for (int B = Factor; B != 0; B >>= 1)
				{
					if ((B & 1) != 0)
						P ^= A;
					A <<= 1;
					// 0x169 is x^8+x^6+x^5+x^3+1: a carry out of bit 7 is reduced by it, so 0x80
					// times 2 gives 0x69.
					if ((A & 0x100) != 0)
						A ^= 0x169;
				}
				Result[x] = (byte)P;
			}
			return Result;
		}

		// key schedule: 40 round subkeys, the S-box key and the keyed S-boxes; keys are padded with zeros to 128, 192 or 256 bits
		private static void ExpandKey(ref TTwofishContext Context, byte[] Key, byte[] IV)
		{
			// A 20-byte key becomes 24 bytes with four zero bytes; bytes past the 32nd are
			// dropped.
			int Len = Key.Length <= 16 ? 16 : Key.Length <= 24 ? 24 : 32;
			int K = Len / 8;
			byte[] Padded = new byte[Len];
			SBUtils.__Global.Move(Key, 0, Padded, 0, Math.Min(Key.Length, 32));
			uint[] Me = new uint[K], Mo = new uint[K];
			Context.ExpandedKey.Initialize();
			Context.ExpandedKey.KeyLen = Len * 8;
			for (int i = 0; i < K; i++)
			{
				Me[i] = BitConverter.ToUInt32(Padded, i * 8);
				Mo[i] = BitConverter.ToUInt32(Padded, i * 8 + 4);
				// The S-box key words are stored in reverse, the first pair going to the last
				// slot.
				Context.ExpandedKey.SBoxKey[K - 1 - i] = MultiplyMDS(Me[i], Mo[i]);
			}
			for (uint i = 0; i < 20; i++)
			{
				// 2i * 0x01010101 repeats the byte 2i in all four bytes; the sums and rotations
				// wrap modulo 2^32.
				uint A = TwofishH(2 * i * 0x01010101, Me, (uint)(Len * 8));
				uint B = TwofishH((2 * i + 1) * 0x01010101, Mo, (uint)(Len * 8));
				B = B << 8 | B >> 24;
				Context.ExpandedKey.ExpandedKey[2 * i] = A + B;
				A += 2 * B;
				Context.ExpandedKey.ExpandedKey[2 * i + 1] = A << 9 | A >> 23;
			}
			for (uint x = 0; x < 256; x++)
			{
				uint S = TwofishCalculateSBoxes(x * 0x01010101, Context.ExpandedKey.SBoxKey, (uint)(Len * 8));
				for (int j = 0; j < 4; j++)
					Context.ExpandedKey.SBoxes[j, x] = (byte)(S >> (8 * j));
			}
			// The IV is a zero block unless one is given, in which case its first 16 bytes are
			// copied.
			Context.IV = new byte[16];
			if (IV != null)
				SBUtils.__Global.Move(IV, 0, Context.IV, 0, 16);
		}

		public static void InitializeEncryptionCBC(ref TTwofishContext Context, byte[] Key, byte[] IV)
		{
			ExpandKey(ref Context, Key, IV);
		}

		public static void InitializeDecryptionCBC(ref TTwofishContext Context, byte[] Key, byte[] IV)
		{
			ExpandKey(ref Context, Key, IV);
		}
	}
}
