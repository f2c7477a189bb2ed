/*
 * Implements the Twofish block cipher on 16-byte blocks using a precomputed expanded key, plus ECB
 * loops, CBC decryption and CFB8 setup on a shared TTwofishContext. The block routines read a
 * block as four little-endian 32-bit words and whiten them with key words 0 to 3, or 4 to 7 when
 * decrypting. They then run sixteen unrolled rounds that each call TwofishH twice, whiten again
 * and write the words back with the halves swapped. TwofishH has a table form that reads per-key
 * S-boxes and a key-word form that builds the byte substitution itself through P8x8;
 * TwofishCalculateSBoxes is that substitution without the final mixing. RSMDSMul and MultiplyMDS
 * combine eight bytes into one word by reduced carry-less multiplication against the MDS table,
 * and the mode routines need Context.ExpandedKey filled before use.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBTwofish
{
	public partial class __Global
	{
		/// <summary>
		/// Two-row lookup table indexed by a row selector of 0 or 1 and a byte value; the
		/// substitution chains in TwofishH and TwofishCalculateSBoxes pick a fixed row for each
		/// byte position at each stage.
		/// </summary>
		internal static readonly byte[,] P8x8;
		/// <summary>
		/// Coefficient table that MultiplyMDS reads as four rows of eight bytes, one row for each
		/// output byte.
		/// </summary>
		internal static readonly byte[,] MDS;

		/// <summary>
		/// Decrypts InSize bytes of InBuffer in CBC mode into OutBuffer, chaining from Context.IV
		/// and leaving the last ciphertext block there so a following call continues the same
		/// stream. InSize must be a multiple of 16 and OutSize at least InSize, or an exception is
		/// raised before anything is written; on success OutSize becomes InSize. InBuffer and
		/// OutBuffer may be the same array, since each ciphertext block is saved in PrevIV before
		/// its plaintext overwrites it.
		/// </summary>
		public static void DecryptCBC(ref TTwofishContext Context, byte[] InBuffer, uint InSize, byte[] OutBuffer, ref uint OutSize)
		{
			int I;
			byte[] Decrypted = null;
			uint Offset;
			byte[] PrevIV = null;
			byte[] Block = null;

			// Rejects a partial trailing block before any work is done: 20 bytes throws, while 32
			// bytes decrypts two blocks.
			if (InSize % 16 != 0)
			{
				throw new Exception("The input size must be a multiple of cipher block size");
			}

			// Only the byte counts are compared here, so the arrays themselves must really hold
			// InSize bytes.
			if (OutSize < InSize)
			{
				throw new Exception("Output buffer too small");
			}

			// The three 16-byte scratch blocks are allocated once and reused for every block of
			// the call.
			SBUtils.__Global.SetLength(ref PrevIV, 16);
			SBUtils.__Global.SetLength(ref Block, 16);
			SBUtils.__Global.SetLength(ref Decrypted, 16);

			Offset = 0;
			// Runs InSize / 16 times; for InSize 48 the offsets are 0, 16 and 32, and for InSize 0
			// the upper bound is -1, so the loop is skipped and OutSize becomes 0.
			for (I = 0; I <= (int)(InSize / 16) - 1; I++)
			{
				// PrevIV holds this ciphertext block: it is the input to DecryptBlock and, after
				// the XOR, becomes the chaining value for the next block.
				SBUtils.__Global.Move(InBuffer, (int)(Offset), PrevIV, 0, 16);
				DecryptBlock(Context.ExpandedKey, PrevIV, ref Decrypted);
                
				// XOR the decrypted data with the Initialization Vector.
				for (int J = 0; J <= 15; J++)
				{
					// The plaintext is the cipher output XORed with the previous ciphertext block,
					// or with the caller's IV for the first block of a stream.
					Block[J] = (byte)(Decrypted[J] ^ Context.IV[J]);
				}

				// Context.IV is replaced only after the XOR, because the XOR needs the previous
				// ciphertext and the next iteration needs this one.
				SBUtils.__Global.Move(PrevIV, 0, Context.IV, 0, 16);
				SBUtils.__Global.Move(Block, 0, OutBuffer, (int)(Offset), 16);
				Offset += 16;
			}

			OutSize = InSize;
		}

		/// <summary>
		/// Sets up the context through InitializeEncryptionCBC, which must fill Context.ExpandedKey
		/// before EncryptBlock can use it. It then stores the encryption of the IV argument in
		/// Context.IV and sets BytesLeft to the full block size of 16. Always returns true;
		/// exceptions from the callees propagate.
		/// </summary>
		public static bool InitializeEncryptionCFB8(ref TTwofishContext Context, byte[] Key, byte[] IV)
		{
			bool result = false;
			InitializeEncryptionCBC(ref Context, Key, IV);
			EncryptBlock(Context.ExpandedKey, IV, ref Context.IV);
			Context.BytesLeft = 16;

			result = true;
			return result;
		}

		/// <summary>
		/// Mirrors InitializeEncryptionCFB8 with the decryption initializer, yet still calls
		/// EncryptBlock on the IV, since CFB runs the block cipher forward in both directions.
		/// </summary>
		public static bool InitializeDecryptionCFB8(ref TTwofishContext Context, byte[] Key, byte[] IV)
		{
			bool result = false;
			InitializeDecryptionCBC(ref Context, Key, IV);
			EncryptBlock(Context.ExpandedKey, IV, ref Context.IV);
			Context.BytesLeft = 16;

			result = true;
			return result;
		}

		/// <summary>
		/// Encrypts Chunk block by block, each block separately under the same expanded key. A null
		/// Chunk counts as length 0 and succeeds with OutSize 0, and a length that is not a
		/// multiple of 16 throws. If OutSize is below the needed length, nothing is written:
		/// OutSize is set to that length and false is returned. For a 32-byte Chunk and OutSize 16,
		/// the call returns false with OutSize 32. OutBuf is written in place and must already hold
		/// the needed bytes.
		/// </summary>
		public static bool EncryptECB(ref TTwofishContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			bool result = false;
			int I;
			byte[] Block;
			byte[] Res;

			uint Len = Chunk == null ? 0 : (uint)Chunk.Length;

			if (Len % 16 != 0)
			{
				throw new Exception("The input size must be a multiple of cipher block size");
			}

			if (OutSize < Len)
			{
				OutSize = Len;
				result = false;
				return result;
			}

			// Copying each block into Block lets the overload without index arguments work on it
			// at offset 0.
			Block = new byte[16];
			Res = new byte[16];

			for (I = 0; I <= (int)(Len / 16) - 1; I++)
			{
				SBUtils.__Global.Move(Chunk, 16 * I, Block, 0, 16);
				EncryptBlock(Context.ExpandedKey, Block, ref Res);
				SBUtils.__Global.Move(Res, 0, OutBuf, 16 * I, 16);
			}

			OutSize = Len;
			result = true;
			return result;
		}

		/// <summary>
		/// Same contract as EncryptECB, including the size answer for a short OutSize, but runs
		/// DecryptBlock on each block.
		/// </summary>
		public static bool DecryptECB(ref TTwofishContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			bool result = false;
			int I;
			byte[] Block;
			byte[] Res;

            uint Len = Chunk == null ? 0 : (uint)Chunk.Length;

			if (Len % 16 != 0)
			{
				throw new Exception("The input size must be a multiple of cipher block size");
			}

			if (OutSize < Len)
			{
				OutSize = Len;
				result = false;
				return result;
			}

			Block = new byte[16];
			Res = new byte[16];

			for (I = 0; I <= (int)(Len / 16) - 1; I++)
			{
				SBUtils.__Global.Move(Chunk, 16 * I, Block, 0, 16);
				DecryptBlock(Context.ExpandedKey, Block, ref Res);
				SBUtils.__Global.Move(Res, 0, OutBuf, 16 * I, 16);
			}

			OutSize = Len;
			result = true;
			return result;
		}

		public static bool FinalizeEncryptionCFB8(ref TTwofishContext Context)
		{
			bool result = false;

			result = true;
			return result;
		}

		public static bool FinalizeDecryptionCFB8(ref TTwofishContext Context)
		{
			bool result = false;

			result = true;
			return result;
		}

		/// <summary>
		/// Encrypts one 16-byte block from InBuffer[0..15] into OutBuffer[0..15]. OutBuffer is only
		/// indexed, never replaced, so it must already hold 16 bytes. Every input byte is read in
		/// the whitening step before any output byte is written, so InBuffer and OutBuffer may be
		/// the same array. Key words 0 to 3 whiten the input, 4 to 7 whiten the output, and words 8
		/// to 39 give two subkeys to each of the sixteen rounds.
		/// </summary>
		public static void EncryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuffer, [In, Out] ref byte[] OutBuffer)
		{
			uint X;
			uint Y;
			uint Z;
			uint W;
			uint T0;
			uint T1;
			uint Temp1;
			uint Temp2;

			// Input whitening
			X = (uint)(InBuffer[0] | (InBuffer[1] << 8) | (InBuffer[2] << 16) | (InBuffer[3] << 24)) ^ ExpandedKey.ExpandedKey[0];
			// As with X, bytes are packed low byte first: input bytes 01 02 03 04 give the word
			// 0x04030201 before the key XOR.
			Y = (uint)(InBuffer[4] | (InBuffer[5] << 8) | (InBuffer[6] << 16) | (InBuffer[7] << 24)) ^ ExpandedKey.ExpandedKey[1];
			Z = (uint)(InBuffer[8] | (InBuffer[9] << 8) | (InBuffer[10] << 16) | (InBuffer[11] << 24)) ^ ExpandedKey.ExpandedKey[2];
			W = (uint)(InBuffer[12] | (InBuffer[13] << 8) | (InBuffer[14] << 16) | (InBuffer[15] << 24)) ^ ExpandedKey.ExpandedKey[3];

			// Processing
			T0 = TwofishH(X, ExpandedKey);
			// Y is rotated left by 8 bits before its H lookup. Round r, counted from 0, adds key
			// words 8+2r and 9+2r.
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			// Both sums wrap modulo 2^32 in C#'s default unchecked uint arithmetic; Temp2 counts
			// T1 twice through the shift.
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[8];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[9];
			Z = (Z ^ Temp1);
			// Z is XORed first and then rotated right by one bit, while W is rotated left by one
			// bit and then XORed; DecryptBlock undoes each step in the opposite order.
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			// The roles swap in the next round: the just-changed Z and W feed H, and X and Y are
			// modified, so the sixteen rounds alternate between the two pairs.
			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[10];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[11];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[12];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[13];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[14];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[15];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[16];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[17];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[18];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[19];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[20];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[21];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[22];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[23];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[24];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[25];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[26];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[27];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[28];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[29];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[30];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[31];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[32];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[33];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[34];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[35];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[36];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[37];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[38];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[39];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			// Output whitening
			Temp1 = Z;
			// Z and W, the pair changed in the last round, are whitened with words 4 and 5 and
			// written first, so the two halves leave in swapped order.
			Z = Temp1 ^ ExpandedKey.ExpandedKey[4];
			Temp1 = W;
			W = Temp1 ^ ExpandedKey.ExpandedKey[5];
			Temp1 = X;
			X = Temp1 ^ ExpandedKey.ExpandedKey[6];
			Temp1 = Y;
			Y = Temp1 ^ ExpandedKey.ExpandedKey[7];

			// Convert result to little endian bytes.
			OutBuffer[0] = (byte)(Z & 0xff);
			OutBuffer[1] = (byte)((Z >> 8) & 0xff);
			OutBuffer[2] = (byte)((Z >> 16) & 0xff);
			OutBuffer[3] = (byte)(Z >> 24);

			OutBuffer[4] = (byte)(W & 0xff);
			OutBuffer[5] = (byte)((W >> 8) & 0xff);
			OutBuffer[6] = (byte)((W >> 16) & 0xff);
			OutBuffer[7] = (byte)(W >> 24);

			OutBuffer[8] = (byte)(X & 0xff);
			OutBuffer[9] = (byte)((X >> 8) & 0xff);
			OutBuffer[10] = (byte)((X >> 16) & 0xff);
			OutBuffer[11] = (byte)(X >> 24);

			OutBuffer[12] = (byte)(Y & 0xff);
			OutBuffer[13] = (byte)((Y >> 8) & 0xff);
			OutBuffer[14] = (byte)((Y >> 16) & 0xff);
			OutBuffer[15] = (byte)(Y >> 24);
		}

		/// <summary>
		/// Inverts EncryptBlock under the same expanded key. Input whitening uses words 4 to 7,
		/// rounds run from subkeys 38 and 39 down to 8 and 9, and output whitening uses words 0 to
		/// 3. As in EncryptBlock, all input is read before any output is written, and OutBuffer
		/// must already hold 16 bytes.
		/// </summary>
		public static void DecryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuffer, [In, Out] ref byte[] OutBuffer)
		{
			uint X;
			uint Y;
			uint Z;
			uint W;
			uint T0;
			uint T1;
			uint Temp1;
			uint Temp2;


			// Input whitening
			X = (uint)(InBuffer[0] | (InBuffer[1] << 8) | (InBuffer[2] << 16) | (InBuffer[3] << 24)) ^ ExpandedKey.ExpandedKey[4];
			// X and Y take the Z and W that EncryptBlock wrote first, so the first round here
			// undoes the last encryption round.
			Y = (uint)(InBuffer[4] | (InBuffer[5] << 8) | (InBuffer[6] << 16) | (InBuffer[7] << 24)) ^ ExpandedKey.ExpandedKey[5];
			Z = (uint)(InBuffer[8] | (InBuffer[9] << 8) | (InBuffer[10] << 16) | (InBuffer[11] << 24)) ^ ExpandedKey.ExpandedKey[6];
			W = (uint)(InBuffer[12] | (InBuffer[13] << 8) | (InBuffer[14] << 16) | (InBuffer[15] << 24)) ^ ExpandedKey.ExpandedKey[7];


			// Processing
			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[38];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[39];
			// Reverses the matching encryption round: Z is rotated left and then XORed, and W is
			// XORed and then rotated right.
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[36];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[37];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[34];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[35];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[32];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[33];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[30];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[31];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[28];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[29];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[26];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[27];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[24];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[25];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[22];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[23];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[20];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[21];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[18];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[19];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[16];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[17];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[14];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[15];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[12];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[13];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[10];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[11];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[8];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[9];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			// Output whitening.
			Temp1 = Z;
			Z = Temp1 ^ ExpandedKey.ExpandedKey[0];
			Temp1 = W;
			W = Temp1 ^ ExpandedKey.ExpandedKey[1];
			Temp1 = X;
			X = Temp1 ^ ExpandedKey.ExpandedKey[2];
			Temp1 = Y;
			Y = Temp1 ^ ExpandedKey.ExpandedKey[3];


			// Convert result to little endian bytes.
			OutBuffer[0] = (byte)(Z & 0xff);
			OutBuffer[1] = (byte)((Z >> 8) & 0xff);
			OutBuffer[2] = (byte)((Z >> 16) & 0xff);
			OutBuffer[3] = (byte)(Z >> 24);


			OutBuffer[4] = (byte)(W & 0xff);
			OutBuffer[5] = (byte)((W >> 8) & 0xff);
			OutBuffer[6] = (byte)((W >> 16) & 0xff);
			OutBuffer[7] = (byte)(W >> 24);


			OutBuffer[8] = (byte)(X & 0xff);
			OutBuffer[9] = (byte)((X >> 8) & 0xff);
			OutBuffer[10] = (byte)((X >> 16) & 0xff);
			OutBuffer[11] = (byte)(X >> 24);


			OutBuffer[12] = (byte)(Y & 0xff);
			OutBuffer[13] = (byte)((Y >> 8) & 0xff);
			OutBuffer[14] = (byte)((Y >> 16) & 0xff);
			OutBuffer[15] = (byte)(Y >> 24);
		}

		/// <summary>
		/// Same computation as the 16-byte EncryptBlock, but it reads InBuffer[InIndex..InIndex+15]
		/// and writes OutBuffer[OutIndex..OutIndex+15], so callers can work inside larger buffers
		/// without copying. Both ranges must lie within their arrays. With the same array and equal
		/// indices the block is encrypted in place, since all reads come first.
		/// </summary>
		public static void EncryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuffer, int InIndex, [In, Out] ref byte[] OutBuffer, int OutIndex)
		{
			uint X;
			uint Y;
			uint Z;
			uint W;
			uint T0;
			uint T1;
			uint Temp1;
			uint Temp2;

			// Input whitening
			X = (uint)(InBuffer[0 + InIndex] | (InBuffer[1 + InIndex] << 8) | (InBuffer[2 + InIndex] << 16) | (InBuffer[3 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[0];
			Y = (uint)(InBuffer[4 + InIndex] | (InBuffer[5 + InIndex] << 8) | (InBuffer[6 + InIndex] << 16) | (InBuffer[7 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[1];
			Z = (uint)(InBuffer[8 + InIndex] | (InBuffer[9 + InIndex] << 8) | (InBuffer[10 + InIndex] << 16) | (InBuffer[11 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[2];
			W = (uint)(InBuffer[12 + InIndex] | (InBuffer[13 + InIndex] << 8) | (InBuffer[14 + InIndex] << 16) | (InBuffer[15 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[3];

			// Processing
			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[8];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[9];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[10];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[11];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[12];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[13];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[14];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[15];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[16];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[17];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[18];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[19];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[20];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[21];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[22];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[23];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[24];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[25];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[26];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[27];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[28];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[29];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[30];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[31];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[32];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[33];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[34];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[35];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[36];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[37];
			Z = (Z ^ Temp1);
			Z = (uint)((Z >> 1) | (Z << 31));
			W = ((W << 1) | (W >> 31)) ^ Temp2;


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[38];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[39];
			X = (X ^ Temp1);
			X = (uint)((X >> 1) | (X << 31));
			Y = ((Y << 1) | (Y >> 31)) ^ Temp2;


			// Output whitening
			Temp1 = Z;
			Z = Temp1 ^ ExpandedKey.ExpandedKey[4];
			Temp1 = W;
			W = Temp1 ^ ExpandedKey.ExpandedKey[5];
			Temp1 = X;
			X = Temp1 ^ ExpandedKey.ExpandedKey[6];
			Temp1 = Y;
			Y = Temp1 ^ ExpandedKey.ExpandedKey[7];

			// Convert result to little endian bytes. 
			OutBuffer[0 + OutIndex] = (byte)(Z & 0xff);
			OutBuffer[1 + OutIndex] = (byte)((Z >> 8) & 0xff);
			OutBuffer[2 + OutIndex] = (byte)((Z >> 16) & 0xff);
			OutBuffer[3 + OutIndex] = (byte)(Z >> 24);

			OutBuffer[4 + OutIndex] = (byte)(W & 0xff);
			OutBuffer[5 + OutIndex] = (byte)((W >> 8) & 0xff);
			OutBuffer[6 + OutIndex] = (byte)((W >> 16) & 0xff);
			OutBuffer[7 + OutIndex] = (byte)(W >> 24);

			OutBuffer[8 + OutIndex] = (byte)(X & 0xff);
			OutBuffer[9 + OutIndex] = (byte)((X >> 8) & 0xff);
			OutBuffer[10 + OutIndex] = (byte)((X >> 16) & 0xff);
			OutBuffer[11 + OutIndex] = (byte)(X >> 24);

			OutBuffer[12 + OutIndex] = (byte)(Y & 0xff);
			OutBuffer[13 + OutIndex] = (byte)((Y >> 8) & 0xff);
			OutBuffer[14 + OutIndex] = (byte)((Y >> 16) & 0xff);
			OutBuffer[15 + OutIndex] = (byte)(Y >> 24);
		}

		/// <summary>
		/// Offset form of DecryptBlock, with the same range rules and in-place behaviour as the
		/// offset EncryptBlock.
		/// </summary>
		public static void DecryptBlock(TTwofishExpandedKey ExpandedKey, byte[] InBuffer, int InIndex, [In, Out] ref byte[] OutBuffer, int OutIndex)
		{
			uint X;
			uint Y;
			uint Z;
			uint W;
			uint T0;
			uint T1;
			uint Temp1;
			uint Temp2;


			// Input whitening
			X = (uint)(InBuffer[0 + InIndex] | (InBuffer[1 + InIndex] << 8) | (InBuffer[2 + InIndex] << 16) | (InBuffer[3 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[4];
			Y = (uint)(InBuffer[4 + InIndex] | (InBuffer[5 + InIndex] << 8) | (InBuffer[6 + InIndex] << 16) | (InBuffer[7 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[5];
			Z = (uint)(InBuffer[8 + InIndex] | (InBuffer[9 + InIndex] << 8) | (InBuffer[10 + InIndex] << 16) | (InBuffer[11 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[6];
			W = (uint)(InBuffer[12 + InIndex] | (InBuffer[13 + InIndex] << 8) | (InBuffer[14 + InIndex] << 16) | (InBuffer[15 + InIndex] << 24)) ^ ExpandedKey.ExpandedKey[7];


			// Processing
			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[38];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[39];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[36];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[37];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[34];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[35];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[32];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[33];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[30];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[31];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[28];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[29];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[26];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[27];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[24];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[25];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[22];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[23];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[20];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[21];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[18];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[19];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[16];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[17];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[14];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[15];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[12];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[13];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			T0 = TwofishH(X, ExpandedKey);
			T1 = TwofishH((uint)((Y << 8) | (Y >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[10];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[11];
			Z = ((Z << 1) | (Z >> 31)) ^ Temp1;
			W = (W ^ Temp2);
			W = (uint)((W >> 1) | (W << 31));


			T0 = TwofishH(Z, ExpandedKey);
			T1 = TwofishH((uint)((W << 8) | (W >> 24)), ExpandedKey);
			Temp1 = T0 + T1 + ExpandedKey.ExpandedKey[8];
			Temp2 = T0 + (T1 << 1) + ExpandedKey.ExpandedKey[9];
			X = ((X << 1) | (X >> 31)) ^ Temp1;
			Y = (Y ^ Temp2);
			Y = (uint)((Y >> 1) | (Y << 31));


			// Output whitening.
			Temp1 = Z;
			Z = Temp1 ^ ExpandedKey.ExpandedKey[0];
			Temp1 = W;
			W = Temp1 ^ ExpandedKey.ExpandedKey[1];
			Temp1 = X;
			X = Temp1 ^ ExpandedKey.ExpandedKey[2];
			Temp1 = Y;
			Y = Temp1 ^ ExpandedKey.ExpandedKey[3];


			// Convert result to little endian bytes.
			OutBuffer[0 + OutIndex] = (byte)(Z & 0xff);
			OutBuffer[1 + OutIndex] = (byte)((Z >> 8) & 0xff);
			OutBuffer[2 + OutIndex] = (byte)((Z >> 16) & 0xff);
			OutBuffer[3 + OutIndex] = (byte)(Z >> 24);


			OutBuffer[4 + OutIndex] = (byte)(W & 0xff);
			OutBuffer[5 + OutIndex] = (byte)((W >> 8) & 0xff);
			OutBuffer[6 + OutIndex] = (byte)((W >> 16) & 0xff);
			OutBuffer[7 + OutIndex] = (byte)(W >> 24);


			OutBuffer[8 + OutIndex] = (byte)(X & 0xff);
			OutBuffer[9 + OutIndex] = (byte)((X >> 8) & 0xff);
			OutBuffer[10 + OutIndex] = (byte)((X >> 16) & 0xff);
			OutBuffer[11 + OutIndex] = (byte)(X >> 24);


			OutBuffer[12 + OutIndex] = (byte)(Y & 0xff);
			OutBuffer[13 + OutIndex] = (byte)((Y >> 8) & 0xff);
			OutBuffer[14 + OutIndex] = (byte)((Y >> 16) & 0xff);
			OutBuffer[15 + OutIndex] = (byte)(Y >> 24);
		}

		/// <summary>
		/// Word function used by the rounds. Each byte of X, low byte first, is looked up in its
		/// own row of Key.SBoxes, so the key-dependent substitution costs four table reads, and the
		/// four results are then mixed into a new word.
		/// </summary>
		internal static uint TwofishH(uint X, TTwofishExpandedKey Key)
		{
			uint result;
			byte Z0;
			byte Z1;
			byte Z2;
			byte Z3;
			byte A;
			byte B;
			byte C;
			byte D;

			uint MDSCol;

			// Row i handles byte i: for X = 0x04030201 the lookups are SBoxes[0,1], [1,2], [2,3]
			// and [3,4].
			Z0 = Key.SBoxes[0, X & 0xff];
			Z1 = Key.SBoxes[1, (X >> 8) & 0xff];
			Z2 = Key.SBoxes[2, (X >> 16) & 0xff];
			Z3 = Key.SBoxes[3, X >> 24];

			// Each output byte XORs all four substituted bytes, each taken directly or through
			// ArrEF or Arr5B in a fixed pattern; the key-word form of TwofishH uses the same
			// pattern.
			A = (byte)(Z0 ^ ArrEF[Z1] ^ Arr5B[Z2] ^ Arr5B[Z3]);
			B = (byte)(Arr5B[Z0] ^ ArrEF[Z1] ^ ArrEF[Z2] ^ Z3);
			C = (byte)(ArrEF[Z0] ^ Arr5B[Z1] ^ Z2 ^ ArrEF[Z3]);
			D = (byte)(ArrEF[Z0] ^ Z1 ^ ArrEF[Z2] ^ Arr5B[Z3]);

			// A becomes the low byte of the result and D the high byte.
			MDSCol = (uint)(A | (B << 8) | (C << 16) | (D << 24));

			result = MDSCol;
			return result;
		}

		/// <summary>
		/// Key-word form of TwofishH that runs the substitution chain itself from L instead of
		/// reading precomputed tables. With KeySize above 192 it reads L[0] to L[3], above 128 it
		/// reads L[0] to L[2], and otherwise only L[0] and L[1], so L must be at least that long.
		/// </summary>
		internal static uint TwofishH(uint X, uint[] L, uint KeySize)
		{
			uint result;
			byte A0 = (byte)(X & 0xff);
			byte B0 = (byte)((X >> 8) & 0xff);
			byte C0 = (byte)((X >> 16) & 0xff);
			byte D0 = (byte)(X >> 24);
			uint MDSCol;


			// Each byte passes through a P8x8 row and is XORed with one byte of L[3]. The byte
			// cast keeps only the low 8 bits, so L[3] >> 8 needs no mask.
			if (KeySize > 192)
			{
				A0 = (byte)(P8x8[1, A0] ^ (L[3] & 0xff));
				B0 = (byte)(P8x8[0, B0] ^ (L[3] >> 8));
				C0 = (byte)(P8x8[0, C0] ^ (L[3] >> 16));
				D0 = (byte)(P8x8[1, D0] ^ (L[3] >> 24));
			}


			// With KeySize 192 this is the first stage that runs, and L[3] is never read.
			if (KeySize > 128)
			{
				A0 = (byte)(P8x8[1, A0] ^ (L[2] & 0xff));
				B0 = (byte)(P8x8[1, B0] ^ (L[2] >> 8));
				C0 = (byte)(P8x8[0, C0] ^ (L[2] >> 16));
				D0 = (byte)(P8x8[0, D0] ^ (L[2] >> 24));
			}


			// These last two stages always run, so for a 128-bit key X goes straight into them.
			A0 = (byte)(P8x8[0, A0] ^ (L[1] & 0xff));
			B0 = (byte)(P8x8[1, B0] ^ (L[1] >> 8));
			C0 = (byte)(P8x8[0, C0] ^ (L[1] >> 16));
			D0 = (byte)(P8x8[1, D0] ^ (L[1] >> 24));


			// The final stage nests two lookups: an inner row lookup, an XOR with a byte of L[0],
			// then an outer row lookup with no key byte after it.
			A0 = (byte)(P8x8[1, P8x8[0, A0] ^ (int)(L[0] & 0xff)]);
			B0 = (byte)(P8x8[0, P8x8[0, B0] ^ (int)((L[0] >> 8) & 0xff)]);
			C0 = (byte)(P8x8[1, P8x8[1, C0] ^ (int)((L[0] >> 16) & 0xff)]);
			D0 = (byte)(P8x8[0, P8x8[1, D0] ^ (int)(L[0] >> 24)]);


			// Same mixing as the table form. Because each byte position is substituted
			// independently, the two forms agree whenever SBoxes[i, b] equals this chain's output
			// for byte value b at position i.
			byte A = (byte)(A0 ^ ArrEF[B0] ^ Arr5B[C0] ^ Arr5B[D0]);
			byte B = (byte)(Arr5B[A0] ^ ArrEF[B0] ^ ArrEF[C0] ^ D0);
			byte C = (byte)(ArrEF[A0] ^ Arr5B[B0] ^ C0 ^ ArrEF[D0]);
			byte D = (byte)(ArrEF[A0] ^ B0 ^ ArrEF[C0] ^ Arr5B[D0]);

			MDSCol = (uint)(A | (B << 8) | (C << 16) | (D << 24));

			result = MDSCol;
			return result;
		}

		/// <summary>
		/// Runs the same substitution chain as the key-word TwofishH, with the same KeySize rules
		/// for L, but skips the ArrEF/Arr5B mixing. Byte i of the result depends only on byte i of
		/// X and on the key words.
		/// </summary>
		internal static uint TwofishCalculateSBoxes(uint X, uint[] L, uint KeySize)
		{
			uint result;

			byte A0 = (byte)(X & 0xff);
			byte B0 = (byte)((X >> 8) & 0xff);
			byte C0 = (byte)((X >> 16) & 0xff);
			byte D0 = (byte)(X >> 24);

			if (KeySize > 192)
			{
				A0 = (byte)(P8x8[1, A0] ^ (L[3] & 0xff));
				B0 = (byte)(P8x8[0, B0] ^ (L[3] >> 8));
				C0 = (byte)(P8x8[0, C0] ^ (L[3] >> 16));
				D0 = (byte)(P8x8[1, D0] ^ (L[3] >> 24));
			}


			if (KeySize > 128)
			{
				A0 = (byte)(P8x8[1, A0] ^ (L[2] & 0xff));
				B0 = (byte)(P8x8[1, B0] ^ (L[2] >> 8));
				C0 = (byte)(P8x8[0, C0] ^ (L[2] >> 16));
				D0 = (byte)(P8x8[0, D0] ^ (L[2] >> 24));
			}

			A0 = (byte)(P8x8[0, A0] ^ (L[1] & 0xff));
			B0 = (byte)(P8x8[1, B0] ^ (L[1] >> 8));
			C0 = (byte)(P8x8[0, C0] ^ (L[1] >> 16));
			D0 = (byte)(P8x8[1, D0] ^ (L[1] >> 24));

			A0 = (byte)(P8x8[1, P8x8[0, A0] ^ (int)(L[0] & 0xff)]);
			B0 = (byte)(P8x8[0, P8x8[0, B0] ^ (int)((L[0] >> 8) & 0xff)]);
			C0 = (byte)(P8x8[1, P8x8[1, C0] ^ (int)((L[0] >> 16) & 0xff)]);
			D0 = (byte)(P8x8[0, P8x8[1, D0] ^ (int)(L[0] >> 24)]);

			// For results A0=0x11, B0=0x22, C0=0x33 and D0=0x44, the packed value is 0x44332211.
			result = (uint)(A0 | (B0 << 8) | (C0 << 16) | (D0 << 24));
			return result;
		}

		/// <summary>
		/// Multiplies two bytes as bit polynomials with reduction. For each bit A of Y, from 7 down
		/// to 0, X shifted left by A is XORed into B. Any bit at position 8+A is then cleared by
		/// XORing 333 shifted by A, since 333 has bit 8 set. For X=2 and Y=3 no reduction occurs
		/// and the result is 4^2=6. For X=128 and Y=2 the value 256 reaches bit 8 at A=0, and
		/// 256^333 gives 77.
		/// </summary>
		internal static byte RSMDSMul(byte X, byte Y)
		{
			byte result;
			uint B;
			sbyte A;

			B = 0;

			// A is signed so the loop ends after A reaches 0; an unsigned byte would wrap from 0
			// to 255 and never stop.
			for (A = 7; A >= 0; A--)
			{
				if ((Y & (1 << A)) != 0)
				{
					B ^= (uint)X << A;
				}

				// Checking bit 8+A at each step clears the highest possible overflow bit before
				// the shift shrinks, so at A=0 only bit 8 can remain above the low byte, and it is
				// cleared too.
				if ((B & (1 << (8 + A))) != 0)
				{
					B ^= (uint)(333 << A);
				}
			}

			// The cast keeps the low 8 bits, which hold the whole product once all reductions are
			// done.
			result = (byte)B;
			return result;
		}

		/// <summary>
		/// Treats E and O as eight bytes, with the low byte of E first and the low byte of O fifth.
		/// Each output byte is the XOR of RSMDSMul products of those bytes with one row of MDS, so
		/// MDS needs four rows of eight entries. Zero inputs give zero, since RSMDSMul returns 0
		/// when either byte is 0.
		/// </summary>
		internal static uint MultiplyMDS(uint E, uint O)
		{
			uint result;
			byte A, B, C, D;
			byte F, G, H, I;

			A = (byte)(E & 0xff);
			B = (byte)((E >> 8) & 0xff);
			C = (byte)((E >> 16) & 0xff);
			D = (byte)(E >> 24);

			F = (byte)(O & 0xff);
			G = (byte)((O >> 8) & 0xff);
			H = (byte)((O >> 16) & 0xff);
			I = (byte)(O >> 24);

			byte A0 = (byte)(RSMDSMul(A, MDS[0, 0]) ^ RSMDSMul(B, MDS[0, 1]) ^ RSMDSMul(C, MDS[0, 2]) ^ RSMDSMul(D, MDS[0, 3]) ^ RSMDSMul(F, MDS[0, 4]) ^ RSMDSMul(G, MDS[0, 5]) ^ RSMDSMul(H, MDS[0, 6]) ^ RSMDSMul(I, MDS[0, 7]));
			byte A1 = (byte)(RSMDSMul(A, MDS[1, 0]) ^ RSMDSMul(B, MDS[1, 1]) ^ RSMDSMul(C, MDS[1, 2]) ^ RSMDSMul(D, MDS[1, 3]) ^ RSMDSMul(F, MDS[1, 4]) ^ RSMDSMul(G, MDS[1, 5]) ^ RSMDSMul(H, MDS[1, 6]) ^ RSMDSMul(I, MDS[1, 7]));
			byte A2 = (byte)(RSMDSMul(A, MDS[2, 0]) ^ RSMDSMul(B, MDS[2, 1]) ^ RSMDSMul(C, MDS[2, 2]) ^ RSMDSMul(D, MDS[2, 3]) ^ RSMDSMul(F, MDS[2, 4]) ^ RSMDSMul(G, MDS[2, 5]) ^ RSMDSMul(H, MDS[2, 6]) ^ RSMDSMul(I, MDS[2, 7]));
			byte A3 = (byte)(RSMDSMul(A, MDS[3, 0]) ^ RSMDSMul(B, MDS[3, 1]) ^ RSMDSMul(C, MDS[3, 2]) ^ RSMDSMul(D, MDS[3, 3]) ^ RSMDSMul(F, MDS[3, 4]) ^ RSMDSMul(G, MDS[3, 5]) ^ RSMDSMul(H, MDS[3, 6]) ^ RSMDSMul(I, MDS[3, 7]));

			// A0, from MDS row 0, lands in the low byte and A3 in the high byte.
			result = (uint)(A0 | (A1 << 8) | (A2 << 16) | (A3 << 24));
			return result;
		}
	}
}
