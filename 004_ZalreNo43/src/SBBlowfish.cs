/*
 * Implements Blowfish with a key schedule, single-block encryption and decryption, and ECB, CBC
 * and CFB8 modes over a TSBBlowfishContext. The context holds the P array and S-boxes built by
 * Initialize, plus OldL and OldR, which carry the chaining or keystream value across calls.
 * BytesLeft counts the unused CFB8 keystream bytes. Each 8-byte block is read big-endian into two
 * 32-bit halves. An Initialize variant must run before any mode is used, because every block
 * operation reads P and S.
 */
using System;
using System.Runtime.InteropServices;


namespace SBBlowfish
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// N is the number of rounds, and P holds N + 2 = 18 entries.
		/// </summary>
		internal const int N = 16;
		// The maximum number of bytes allowed as a key.
		public const int MAX_KEY_BYTES = 56;

		/// <summary>
		/// These S-box values are copied into each context before the key is mixed in.
		/// </summary>
		internal static readonly uint[,] ORIG_S;


		// ==========================================
		public static void EncryptCBC(ref TSBBlowfishContext Context, byte[] InBuffer, uint InSize,
	byte[] OutBuffer, ref uint OutSize)
		{
			int i;
			uint L;
			uint R;
			// The length must be a multiple of 8, or the call throws before anything is written.
			// OutBuffer must hold InSize bytes.
			if ((InSize % 8) != 0)
				throw new Exception("Invalid chunk size");
			for (i = 0; i < InSize; i += 8)
			{
				// Byte 0 is the most significant byte, so bytes 01 02 03 04 give L = 0x01020304.
				L = (uint)((InBuffer[0 + i] << 24) | (InBuffer[1 + i] << 16) | (InBuffer[2 + i] << 8) | InBuffer[3 + i]);
				R = (uint)((InBuffer[4 + i] << 24) | (InBuffer[5 + i] << 16) | (InBuffer[6 + i] << 8) | InBuffer[7 + i]);
				// Each plaintext block is XORed with the previous ciphertext, or with the IV after
				// InitializeCBC, before it is encrypted.
				L ^= Context.OldL;
				R ^= Context.OldR;
				EncryptBlock(ref Context, ref L, ref R);
				// The ciphertext is kept as the next chaining value, so a stream may be split
				// across calls, provided each piece is a multiple of 8 bytes.
				Context.OldL = L;
				Context.OldR = R;
				OutBuffer[0 + i] = (byte)(L >> 24);
				OutBuffer[1 + i] = (byte)((L >> 16) & 0xFF);
				OutBuffer[2 + i] = (byte)((L >> 8) & 0xFF);
				OutBuffer[3 + i] = (byte)(L & 0xFF);
				OutBuffer[4 + i] = (byte)(R >> 24);
				OutBuffer[5 + i] = (byte)((R >> 16) & 0xFF);
				OutBuffer[6 + i] = (byte)((R >> 8) & 0xFF);
				OutBuffer[7 + i] = (byte)(R & 0xFF);
			}
			OutSize = InSize;
		}

		public static void DecryptCBC(ref TSBBlowfishContext Context, byte[] InBuffer, uint InSize,
	ref byte[] OutBuffer, ref uint OutSize)
		{
			int i;
			uint L;
			uint R;
			uint SaveOldL;
			uint SaveOldR;
			if ((InSize % 8) != 0)
				throw new Exception("Invalid chunk size");
			for (i = 0; i < InSize; i += 8)
			{
				L = (uint)((InBuffer[0 + i] << 24) | (InBuffer[1 + i] << 16) | (InBuffer[2 + i] << 8) | InBuffer[3 + i]);
				R = (uint)((InBuffer[4 + i] << 24) | (InBuffer[5 + i] << 16) | (InBuffer[6 + i] << 8) | InBuffer[7 + i]);
				// The incoming ciphertext is saved before decryption because it, not the recovered
				// plaintext, chains into the next block.
				SaveOldL = L;
				SaveOldR = R;
				DecryptBlock(ref Context, ref L, ref R);
				L ^= Context.OldL;
				R ^= Context.OldR;
				Context.OldL = SaveOldL;
				Context.OldR = SaveOldR;
				OutBuffer[0 + i] = (byte)(L >> 24);
				OutBuffer[1 + i] = (byte)((L >> 16) & 0xFF);
				OutBuffer[2 + i] = (byte)((L >> 8) & 0xFF);
				OutBuffer[3 + i] = (byte)(L & 0xFF);
				OutBuffer[4 + i] = (byte)(R >> 24);
				OutBuffer[5 + i] = (byte)((R >> 16) & 0xFF);
				OutBuffer[6 + i] = (byte)((R >> 8) & 0xFF);
				OutBuffer[7 + i] = (byte)(R & 0xFF);
			}
			OutSize = InSize;
		}

		/// <summary>
		/// The first 8 IV bytes are loaded big-endian as the first chaining value.
		/// </summary>
		public static void InitializeCBC(ref TSBBlowfishContext Context, byte[] Key, byte[] IV)
		{
			Initialize(ref Context, Key);
			Context.OldL = (uint)((IV[0] << 24) | (IV[1] << 16) | (IV[2] << 8) | IV[3]);
			Context.OldR = (uint)((IV[4] << 24) | (IV[5] << 16) | (IV[6] << 8) | IV[7]);
		}

		public static void EncryptCBCSwap(ref TSBBlowfishContext Context, byte[] InBuffer, uint InSize,
	byte[] OutBuffer, ref uint OutSize)
		{
			// EncryptCBC reads and writes OutBuffer in place between the two SwapBytes calls, so
			// OutBuffer must hold at least InSize bytes.
			SwapBytes(InBuffer, ref OutBuffer, InSize);
			EncryptCBC(ref Context, OutBuffer, InSize, OutBuffer, ref OutSize);
			SwapBytes(OutBuffer, ref OutBuffer, OutSize);
		}

		public static void DecryptCBCSwap(ref TSBBlowfishContext Context, byte[] InBuffer, uint InSize,
	byte[] OutBuffer, ref uint OutSize)
		{
			SwapBytes(InBuffer, ref OutBuffer, InSize);
			DecryptCBC(ref Context, OutBuffer, InSize, ref OutBuffer, ref OutSize);
			SwapBytes(OutBuffer, ref OutBuffer, OutSize);
		}

		/// <summary>
		/// The size comes from InBuffer's length, and a null input counts as zero bytes and returns
		/// true. If OutSize is too small, the method writes nothing, sets OutSize to the needed
		/// length and returns false, so the caller can retry. No chaining state is used or changed.
		/// </summary>
		public static bool EncryptECB(ref TSBBlowfishContext Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize)
		{
			bool Result;
			uint L;
			uint R;
			int i;
			uint InSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			if ((InSize % 8) != 0)
				throw new Exception("Invalid chunk size");
			if (OutSize < InSize)
			{
				OutSize = InSize;
				Result = false;
				return Result;
			}
			i = 0;
			while (i < InSize)
			{
				L = (uint)((InBuffer[0 + i] << 24) | (InBuffer[1 + i] << 16) | (InBuffer[2 + i] << 8) | InBuffer[3 + i]);
				R = (uint)((InBuffer[4 + i] << 24) | (InBuffer[5 + i] << 16) | (InBuffer[6 + i] << 8) | InBuffer[7 + i]);
				EncryptBlock(ref Context, ref L, ref R);
				OutBuffer[0 + i] = (byte)(L >> 24);
				OutBuffer[1 + i] = (byte)((L >> 16) & 0xFF);
				OutBuffer[2 + i] = (byte)((L >> 8) & 0xFF);
				OutBuffer[3 + i] = (byte)(L & 0xFF);
				OutBuffer[4 + i] = (byte)(R >> 24);
				OutBuffer[5 + i] = (byte)((R >> 16) & 0xFF);
				OutBuffer[6 + i] = (byte)((R >> 8) & 0xFF);
				OutBuffer[7 + i] = (byte)(R & 0xFF);
				i += 8;
			}
			OutSize = InSize;
			Result = true;
			return Result;
		}

		/// <summary>
		/// This has the same size and buffer contract as EncryptECB, but applies DecryptBlock to
		/// each block.
		/// </summary>
		public static bool DecryptECB(ref TSBBlowfishContext Context, byte[] InBuffer,
	ref byte[] OutBuffer, ref uint OutSize)
		{
			bool Result;
			uint L;
			uint R;
			int i;
			uint InSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			if ((InSize % 8) != 0)
				throw new Exception("Invalid chunk size");
			if (OutSize < InSize)
			{
				Result = false;
				OutSize = InSize;
				return Result;
			}
			i = 0;
			while (i < InSize)
			{
				L = (uint)((InBuffer[0 + i] << 24) | (InBuffer[1 + i] << 16) | (InBuffer[2 + i] << 8) | InBuffer[3 + i]);
				R = (uint)((InBuffer[4 + i] << 24) | (InBuffer[5 + i] << 16) | (InBuffer[6 + i] << 8) | InBuffer[7 + i]);
				DecryptBlock(ref Context, ref L, ref R);
				OutBuffer[0 + i] = (byte)(L >> 24);
				OutBuffer[1 + i] = (byte)((L >> 16) & 0xFF);
				OutBuffer[2 + i] = (byte)((L >> 8) & 0xFF);
				OutBuffer[3 + i] = (byte)(L & 0xFF);
				OutBuffer[4 + i] = (byte)(R >> 24);
				OutBuffer[5 + i] = (byte)((R >> 16) & 0xFF);
				OutBuffer[6 + i] = (byte)((R >> 8) & 0xFF);
				OutBuffer[7 + i] = (byte)(R & 0xFF);
				i += 8;
			}
			OutSize = InSize;
			Result = true;
			return Result;
		}

		// This is CFB mode encryption byte by byte, with a whole block (64 bits) fed back
		public static bool EncryptCFB8(ref TSBBlowfishContext Context, byte[] InBuffer, ref byte[] OutBuffer, ref uint OutSize)
		{
			bool Result;
			uint InSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			int i;
			if (OutSize < InSize)
			{
				Result = false;
				OutSize = InSize;
				return Result;
			}
			Result = true;
			i = 0;
			while (i < InSize)
			{
				// The output byte is the input XOR the top byte of OldL. The 64-bit register then
				// shifts left 8 bits and takes the ciphertext byte at its low end. For example,
				// OldL 0xAABBCCDD, OldR 0x11223344 and output 0x55 become 0xBBCCDD11 and
				// 0x22334455.
				OutBuffer[i] = (byte)(InBuffer[i] ^ ((Context.OldL >> 24) & 0xFF));
				Context.OldL = (Context.OldL << 8) | ((Context.OldR >> 24) & 0xFF);
				Context.OldR = (Context.OldR << 8) | OutBuffer[i];
				Context.BytesLeft--;
				// After 8 bytes, the register holds the last 8 ciphertext bytes. It is encrypted
				// in place to make the next keystream block.
				if (Context.BytesLeft == 0)
				{
					EncryptBlock(ref Context, ref Context.OldL, ref Context.OldR);
					Context.BytesLeft = 8;
				}
				i++;
			}
			OutSize = InSize;
			return Result;
		}

		public static bool DecryptCFB8(ref TSBBlowfishContext Context, byte[] InBuffer, ref byte[] OutBuffer,
	ref uint OutSize)
		{
			bool Result;
			uint InSize = (uint)(InBuffer == null ? 0 : InBuffer.Length);
			int i;
			if (OutSize < InSize)
			{
				Result = false;
				OutSize = InSize;
				return Result;
			}
			Result = true;
			i = 0;
			while (i < InSize)
			{
				OutBuffer[i] = (byte)(InBuffer[i] ^ ((Context.OldL >> 24) & 0xFF));
				Context.OldL = (Context.OldL << 8) | ((Context.OldR >> 24) & 0xFF);
				// The incoming ciphertext byte is fed back here, as in encryption, so both sides
				// keep identical registers. The keystream still comes from EncryptBlock.
				Context.OldR = (Context.OldR << 8) | InBuffer[i];
				Context.BytesLeft--;
				if (Context.BytesLeft == 0)
				{
					EncryptBlock(ref Context, ref Context.OldL, ref Context.OldR);
					Context.BytesLeft = 8;
				}
				i++;
			}
			OutSize = InSize;
			return Result;
		}

		public static bool InitializeCFB8(ref TSBBlowfishContext Context, byte[] Key, byte[] IV)
		{
			bool Result;
			Result = true;
			Initialize(ref Context, Key);
			Context.OldL = (uint)((IV[0] << 24) | (IV[1] << 16) | (IV[2] << 8) | IV[3]);
			Context.OldR = (uint)((IV[4] << 24) | (IV[5] << 16) | (IV[6] << 8) | IV[7]);
			// The IV is encrypted at once, so the first data byte already uses E(IV).
			EncryptBlock(ref Context, ref Context.OldL, ref Context.OldR);
			Context.BytesLeft = 8;
			return Result;
		}

		/// <summary>
		/// CFB8 keeps no partial block, so finalization has nothing to emit.
		/// </summary>
		public static bool FinalizeCFB8(ref TSBBlowfishContext Context)
		{
			bool Result = true;
			return Result;
		}


		/// <summary>
		/// X is split into bytes a (most significant) through d. The result is ((S0[a] + S1[b]) XOR
		/// S2[c]) + S3[d], with the additions wrapping modulo 2^32 in C#'s default unchecked
		/// context.
		/// </summary>
		internal static uint F(ref TSBBlowfishContext Context, uint X)
		{
			uint Result;
			ushort a, b, c, d;
			uint y;
			d = (ushort)(X & 0xFF);
			X >>= 8;
			c = (ushort)(X & 0xFF);
			X >>= 8;
			b = (ushort)(X & 0xFF);
			X >>= 8;
			a = (ushort)(X & 0xFF);
			y = Context.S[0, a] + Context.S[1, b];
			y = y ^ Context.S[2, c];
			y = y + Context.S[3, d];
			Result = y;
			return Result;
		}

		/// <summary>
		/// Each of the 16 rounds XORs L with P[i], mixes F(L) into R, then swaps the halves. The
		/// extra swap after the loop cancels the last one before P[16] and P[17] are applied.
		/// </summary>
		public static void EncryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			uint S1;
			ushort i;
			ushort i_2;
			for (i = 0, i_2 = N - 1; i <= i_2; i++)
			{
				L = L ^ Context.P[i];
				R = F(ref Context, L) ^ R;

				// swap L and R
				S1 = L;
				L = R;
				R = S1;
			}

			// swap L and R, since they are swapped again
			S1 = L;
			L = R;
			R = S1;

			R = R ^ Context.P[N];
			L = L ^ Context.P[N + 1];
		}

		public static void DecryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			uint S1;
			ushort i;
			ushort i_2;
			// Decryption walks P backwards from P[17] to P[2], then finishes with P[1] and P[0].
			for (i = N + 1, i_2 = 2; i >= i_2; i--)
			{
				L = L ^ Context.P[i];
				R = F(ref Context, L) ^ R;
				S1 = L;
				L = R;
				R = S1;
			}
			S1 = L;
			L = R;
			R = S1;
			R = R ^ Context.P[1];
			L = L ^ Context.P[0];
		}

		public static void Initialize(ref TSBBlowfishContext Context, byte[] Key)
		{
			ushort i, j;
			int k;
			uint data, L, R;
			// The arrays are reallocated only when missing or the wrong size, so reinitializing a
			// context reuses them.
			if (Context.P == null || Context.P.Length != 18)
				Context.P = new uint[18];
			if (Context.S == null || Context.S.Length != 1024)
				Context.S = new uint[4, 256];

			// initialize S-boxes

			for (i = 0; i <= 3; i++)
			{
				for (j = 0; j <= 255; j++)
				{
					Context.S[i, j] = ORIG_S[i, j];
				}
			}
			j = 0;

			// init P
			ushort i_2;
			// Key bytes are taken cyclically, four per P entry and big-endian. A 3-byte key k0 k1
			// k2 gives k0k1k2k0 for P[0] and k1k2k0k1 for P[1]. A null or empty Key fails at
			// Key[j].
			for (i = 0, i_2 = 17; i <= i_2; i++)
			{
				data = 0;
				for (k = 0; k <= 3; k++)
				{
					data = (data << 8) | Key[j];
					j++;
					if (j >= (Key == null ? 0 : Key.Length))
						j = 0;
				}
				Context.P[i] = ORIG_P[i] ^ data;
			}
			L = 0;
			R = 0;

			// Starting from an all-zero block, each encryption runs through the partly rebuilt
			// schedule. Its output replaces P two entries at a time (9 encryptions), then the
			// S-boxes (512 encryptions).
			i = 0;
			while (i < 18)
			{
				EncryptBlock(ref Context, ref L, ref R);
				Context.P[i] = L;
				Context.P[i + 1] = R;
				i += 2;
			}
			ushort i_3;
			for (i = 0, i_2 = 3; i <= i_2; i++)
			{
				i_3 = 0;
				while (i_3 < 256)
				{
					EncryptBlock(ref Context, ref L, ref R);
					Context.S[i, i_3] = L;
					Context.S[i, i_3 + 1] = R;
					i_3 += 2;
				}
			}
		}
	}
}
