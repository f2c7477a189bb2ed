/*
 * Builds, on first use of the type, eight 64-entry tables that fold each S-box and the P
 * permutation together. Turns a 64-bit key into 16 pairs of round-key words through PC1, the
 * cumulative Shifts and PC2. Runs a block through IPERM, one or three RawProcessBlock passes and
 * FPERM. The CBC routines call that block routine with the context's ExpandedKeyEx and keep the
 * running chaining value in Context.Vector, so a message can be fed over several calls as long as
 * each call holds whole blocks. PrepareCBC checks the sizes and sizes the output before any block
 * is touched.
 */
using System;

namespace SBDES {
	// DES tables (FIPS 46-3), the SP boxes built from them, the key schedule and the CBC mode
	public partial class __Global {
		/// <summary>
		/// Eight S-boxes of 4 rows by 16 columns, stored row after row, so the entry for box i, a
		/// row and a column is at i * 64 + row * 16 + column.
		/// </summary>
		private static readonly byte[] SBoxes = new byte[] {
			14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7, 0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
			4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0, 15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13,
			15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10, 3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
			0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15, 13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9,
			10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8, 13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
			13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7, 1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12,
			7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15, 13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
			10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4, 3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14,
			2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9, 14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
			4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14, 11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3,
			12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11, 10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
			9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6, 4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13,
			4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1, 13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
			1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2, 6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12,
			13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7, 1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
			7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8, 2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 };

		/// <summary>
		/// Bit numbers start at 1 for the most significant bit of a 32-bit word; output bit j + 1
		/// takes input bit PBox[j].
		/// </summary>
		private static readonly byte[] PBox = new byte[] { 16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10,
			2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };

		/// <summary>
		/// Key bit numbers, 1 being the top bit of Key[0]; no entry is a multiple of 8, so the
		/// lowest bit of each key byte is never read.
		/// </summary>
		private static readonly byte[] PC1 = new byte[] { 57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18,
			10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36, 63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38,
			30, 22, 14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };

		/// <summary>
		/// Indices into the rotated 56-bit key: entries 1 to 28 come from the first half and 29 to
		/// 56 from the second, which lets ExpandKey rotate each half on its own.
		/// </summary>
		private static readonly byte[] PC2 = new byte[] { 14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10, 23, 19, 12, 4,
			26, 8, 16, 7, 27, 20, 13, 2, 41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48, 44, 49, 39, 56, 34, 53,
			46, 42, 50, 36, 29, 32 };

		/// <summary>
		/// The shifts add up to 28, so after the last round each half is back at its starting
		/// rotation.
		/// </summary>
		private static readonly byte[] Shifts = new byte[] { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };

		// SpBox[i][v]: S-box i+1 on the 6 expanded bits v, through P, rotated left by one as the rounds keep the halves
		static __Global() {
			SpBox = new uint[8][];
			for (int i = 0; i < 8; i++) {
				SpBox[i] = new uint[64];
				for (int v = 0; v < 64; v++) {
					// The outer bits 5 and 0 of v pick the row and bits 4 to 1 the column; for v =
					// 33 (binary 100001) that is row 3, column 0.
					uint s = SBoxes[i * 64 + (((v >> 4) & 2) | (v & 1)) * 16 + ((v >> 1) & 15)];
					// Places the 4-bit output at S-box i's nibble of the word, counted from the
					// top (i = 0 fills bits 31 to 28), so P can be applied to the word as a whole.
					uint pre = s << (28 - 4 * i), post = 0;
					for (int j = 0; j < 32; j++)
						if ((pre & (0x80000000 >> (PBox[j] - 1))) != 0)
							post |= 0x80000000 >> j;
					SpBox[i][v] = rotlFixed(post, 1);
				}
			}
		}

		/// <summary>
		/// Calls Initialize only while no key schedule is present; a context that already has one
		/// is left as it is.
		/// </summary>
		internal static void CorrectDESContext(ref TDESContext Context) {
			if (Context.ExpandedKeyEx == null)
				Context.Initialize();
		}

		// The 16 round keys as RawProcessBlock takes them: two words a round, 6-bit groups of the
		// odd S-boxes in the first, of the even ones in the second; kept little-endian in the first 128 bytes
		private static void ExpandKey(byte[] Key, bool Decrypt, out byte[,] ExpandedKey) {
			// pc1m holds one key bit per byte after PC1: entries 0 to 27 are the first half, 28 to
			// 55 the second.
			byte[] pc1m = new byte[56];
			uint[] words = new uint[32];
			// PC1[0] = 57 gives index 56, that is Key[7] shifted right by 7, its top bit.
			for (int j = 0; j < 56; j++)
				pc1m[j] = (byte)((Key[(PC1[j] - 1) >> 3] >> (7 - ((PC1[j] - 1) & 7))) & 1);
			int rot = 0;
			for (int i = 0; i < 16; i++) {
				rot += Shifts[i];
				uint k0 = 0, k1 = 0;
				for (int j = 0; j < 48; j++) {
					int l = PC2[j] - 1;
					int half = l < 28 ? 0 : 28;
					// Rotates the half by indexing instead of moving bits: with rot = 1, position
					// 0 reads pc1m[1] and position 27 wraps to pc1m[0].
					if (pc1m[half + (l - half + rot) % 28] == 0)
						continue;
					int group = j / 6;
					// Each 6-bit group lands in the low six bits of one byte; groups 0 and 1 go to
					// the top byte of k0 and k1 (shift 29 for their first bit), groups 2 and 3 to
					// the next byte down, and so on.
					uint bit = 1u << (24 - 8 * (group >> 1) + 5 - j % 6);
					if ((group & 1) == 0)
						k0 |= bit;
					else
						k1 |= bit;
				}
				// For decryption the same round keys are stored in reverse order, which is all
				// that distinguishes the two schedules.
				int r = Decrypt ? 15 - i : i;
				words[2 * r] = k0;
				words[2 * r + 1] = k1;
			}
			// Only the first 128 bytes (32 words) are filled; the rest of the 768-byte array stays
			// zero.
			ExpandedKey = new byte[16, 48];
			Buffer.BlockCopy(words, 0, ExpandedKey, 0, 128);
		}

		public static void ExpandKeyForEncryption(byte[] Key, out byte[,] ExpandedKey) {
			ExpandKey(Key, false, out ExpandedKey);
		}

		public static void ExpandKeyForDecryption(byte[] Key, out byte[,] ExpandedKey) {
			ExpandKey(Key, true, out ExpandedKey);
		}

		// one block through one (DES) or three (3DES EDE) key schedules
		internal static void ProcessBlock(byte[] InBuf, int InIndex, byte[] OutBuf, int OutIndex, uint[] Key1, uint[] Key2, uint[] Key3) {
			// Both halves are read big-endian from the eight bytes at InIndex.
			uint l = (uint)(InBuf[InIndex] << 24 | InBuf[InIndex + 1] << 16 | InBuf[InIndex + 2] << 8 | InBuf[InIndex + 3]);
			uint r = (uint)(InBuf[InIndex + 4] << 24 | InBuf[InIndex + 5] << 16 | InBuf[InIndex + 6] << 8 | InBuf[InIndex + 7]);
			IPERM(ref l, ref r);
			RawProcessBlock(ref l, ref r, Key1);
			// A null Key2 means one single-DES pass; Key3 is read only along with Key2, and the
			// middle pass takes the halves in swapped order.
			if (Key2 != null) {
				RawProcessBlock(ref r, ref l, Key2);
				RawProcessBlock(ref l, ref r, Key3);
			}
			FPERM(ref l, ref r);
			// r is written before l, so the halves leave in swapped order.
			for (int i = 0; i < 4; i++) {
				OutBuf[OutIndex + i] = (byte)(r >> (24 - 8 * i));
				OutBuf[OutIndex + 4 + i] = (byte)(l >> (24 - 8 * i));
			}
		}

		public static bool EncryptCBC(ref TDESContext Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize) {
			return EncryptCBC(ref Context, InBuffer, (uint)(InBuffer == null ? 0 : InBuffer.Length), ref OutBuffer, ref OutSize);
		}

		public static bool EncryptCBC(ref TDESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize) {
			if (!PrepareCBC(InSize, ref OutBuffer, ref OutSize))
				return false;
			// InSize 0 runs no block and still succeeds; the 8-byte stepping relies on PrepareCBC
			// having accepted InSize.
			for (int i = 0; i < InSize; i += 8) {
				// The plaintext is XORed into the vector, which is then encrypted in place, so the
				// vector becomes both the output block and the chaining value for the next block.
				for (int j = 0; j < 8; j++)
					Context.Vector[j] ^= InBuffer[i + j];
				ProcessBlock(Context.Vector, 0, Context.Vector, 0, Context.ExpandedKeyEx, null, null);
				Buffer.BlockCopy(Context.Vector, 0, OutBuffer, i, 8);
			}
			return true;
		}

		public static bool DecryptCBC(ref TDESContext Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize) {
			return DecryptCBC(ref Context, InBuffer, (uint)(InBuffer == null ? 0 : InBuffer.Length), ref OutBuffer, ref OutSize);
		}

		public static bool DecryptCBC(ref TDESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize) {
			byte[] Block = new byte[8];
			if (!PrepareCBC(InSize, ref OutBuffer, ref OutSize))
				return false;
			for (int i = 0; i < InSize; i += 8) {
				// Decrypts into a separate Block because the result must still be XORed with the
				// previous ciphertext held in Vector.
				ProcessBlock(InBuffer, i, Block, 0, Context.ExpandedKeyEx, null, null);
				for (int j = 0; j < 8; j++) {
					// The ciphertext byte is saved before OutBuffer is written, so decrypting in
					// place (OutBuffer the same array as InBuffer) still chains on the ciphertext,
					// not on the plaintext just written over it.
					byte c = InBuffer[i + j];
					OutBuffer[i + j] = (byte)(Block[j] ^ Context.Vector[j]);
					Context.Vector[j] = c;
				}
			}
			return true;
		}

		// whole blocks only; OutSize gets the size needed, false if the buffer is smaller
		private static bool PrepareCBC(uint InSize, ref byte[] OutBuffer, ref uint OutSize) {
			// OutSize is the caller's stated capacity; when it is below InSize, or InSize is not a
			// whole number of blocks, it is set to InSize and nothing is processed, so both
			// failures look alike to the caller.
			if ((InSize % TDESBufferSize) != 0 || OutSize < InSize) {
				OutSize = InSize;
				return false;
			}
			// The array length is checked apart from OutSize: a missing or shorter array is
			// replaced by a new one of InSize bytes.
			if (OutBuffer == null || OutBuffer.Length < InSize)
				OutBuffer = new byte[InSize];
			OutSize = InSize;
			return true;
		}
	}
}
