using System;
using System.Runtime.InteropServices;

namespace SBIDEA
{
	/// <summary>
	/// Implements methods used for IDEA encryption
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)] 
	public class __Global
	{
		public const int TIDEABufferSize = 8;
		/// <summary>
		/// Eight rounds of six subkeys plus four for the output transform: 8 * 6 + 4 = 52 words, or
		/// 104 bytes.
		/// </summary>
		public const int TIDEAExpandedKeyLength = 52;
		public const int TIDEAExpandedKeySize = 104;
		/// <summary>
		/// Expands user key for encryption
		/// </summary>
		/// <param name="Key">User key</param>
		/// <param name="ExpandedKey">IDEA expanded key</param>
		public static void ExpandKeyForEncryption(byte[] Key, out ushort[] ExpandedKey)
		{
			int I = 0;

			ExpandedKey = new ushort[TIDEAExpandedKeyLength];
			
			// The first eight subkeys are the 16-byte key read as big-endian word pairs. Key must
			// hold at least 16 bytes.
			for (I = 0; I <= 7; I++) 
				ExpandedKey[I] = (ushort) (((Key[I * 2] << 8) & 0xff00) | (Key[I * 2 + 1] & 0xff));
			
			// Each group of eight words is the previous group's 128 bits rotated left by 25. For
			// example, word 8 = (word 1 << 9) | (word 2 >> 7), and the ushort cast drops the
			// overflow. The & 7 wraps within the group, so I = 6 reads words 7 and 0.
			for (I = 0; I <= 39; I++) 
				ExpandedKey[I + 8] = (ushort) ((ExpandedKey[((I) & 56) + (((I) + 1) & 7)] << 9) |
					(ExpandedKey[((I) & 56) + (((I) + 2) & 7)] >> 7));

			// This finishes the last group with the same rotation. Only four words (48..51) are
			// needed, so the loop stops at index 51.
			for (I = 41; I <= 44; I++) 
				ExpandedKey[I + 7] = (ushort) ((ExpandedKey[I] << 9) | (ExpandedKey[I + 1] >> 7));
		}

		/// <summary>
		/// Expands user key for decryption
		/// </summary>
		/// <param name="CipherKey">User key</param>
		/// <param name="DecipherKey">IDEA expanded key</param>
		public static void ExpandKeyForDecryption(ushort[] CipherKey, out ushort[] DecipherKey)
		{
			int I = 0;
			int J = 0;
			int K = 0;
			ushort T1 = 0;
			ushort T2 = 0;
			ushort T3 = 0;

			DecipherKey = new ushort[TIDEAExpandedKeyLength];
			
			// Decryption subkeys are the encryption ones in reverse round order. Multiplicative
			// keys are inverted mod 65537 and additive keys are negated mod 65536.
			T1 = Invert(CipherKey[0]);
			// 0x10000 - x is the additive inverse mod 65536. For x = 0 the cast gives 0.
			T2 = (ushort) (0x10000 - CipherKey[1]);
			T3 = (ushort) (0x10000 - CipherKey[2]);
			DecipherKey[TIDEAExpandedKeyLength - 1] = Invert(CipherKey[3]);
			DecipherKey[TIDEAExpandedKeyLength - 2] = T3;
			DecipherKey[TIDEAExpandedKeyLength - 3] = T2;
			DecipherKey[TIDEAExpandedKeyLength - 4] = T1;
			
			J = 4;
			K = TIDEAExpandedKeyLength - 4;
			for (I = 0; I <= 7; I++) 
			{
				// K steps back from 48 by six per round and ends at 0 after eight rounds.
				K -= 6;
				T1 = CipherKey[J];
				DecipherKey[K + 5] = CipherKey[J + 1];
				DecipherKey[K + 4] = T1;
				
				T1 = Invert(CipherKey[J + 2]);
				T2 = (ushort) (0x10000 - CipherKey[J + 3]);
				T3 = (ushort) (0x10000 - CipherKey[J + 4]);
				DecipherKey[K + 3] = Invert(CipherKey[J + 5]);
				// The two additive keys are stored swapped, because each round of Encrypt
				// exchanges X2 and X3 at its end.
				DecipherKey[K + 2] = T2;
				DecipherKey[K + 1] = T3;
				DecipherKey[K] = T1;
				J += 6;
			}		
			
			// The first decryption round takes its additive keys from the output transform. That
			// transform does not swap, so the loop's swap is undone here.
			T1 = DecipherKey[K + 2];
			DecipherKey[K + 2] = DecipherKey[K + 1];
			DecipherKey[K + 1] = T1;
		}
		
		/// <summary>
		/// Initializes CFB encryption
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <param name="Key">Encryption key</param>
		/// <param name="InitVector">Initialization vector</param>
		public static void InitializeEncryptionCFB(ref TIDEAContext Context, byte[] Key, byte[] InitVector)
		{
			// This sets up the expanded key and the vector. The first keystream block is then the
			// encrypted IV.
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			Encrypt(InitVector, Context.ExpandedKey, out Context.Vector);
		}

		/// <summary>
		/// Initializes CFB decryption
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <param name="Key">Encryption key</param>
		/// <param name="InitVector">Initialization vector</param>
		public static void InitializeDecryptionCFB(ref TIDEAContext Context, byte[] Key, byte[] InitVector)
		{
			// Decryption also uses the encryption key schedule, because CFB only runs the block
			// cipher forward.
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			Encrypt(InitVector, Context.ExpandedKey, out Context.Vector);
		}

		/// <summary>
		/// Encrypts a chunk of data using CFB mode
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <param name="Chunk">Data to encrypt</param>
		/// <param name="OutBuf">Buffer for encrypted output</param>
		/// <param name="OutSize">Size of the buffer (the actual size of the output will be written there upon return)</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool EncryptCFB(ref TIDEAContext Context, byte[] Chunk, ref byte[] OutBuf, ref uint OutSize)
		{
			uint I = 0;
			long Temp = 0;
			long Temp2 = 0;
			uint ChunkSize = (uint) (Chunk != null ? Chunk.GetLength(0) : 0);

			bool Result = false;
			
			// Lengths that are not a multiple of 8 are rejected with OutSize 0. A null or empty
			// chunk passes and returns true with OutSize 0.
			if (((ChunkSize % 8) != 0) || (OutSize < ChunkSize))
			{
				Result = false;
				OutSize = 0;
				return Result;
			}
			
			Result = true;
			
			// Process one block at a time, no padding here
			I = 0;
			while (I < ChunkSize)
			{
				Temp = BitConverter.ToInt64(Chunk, (int) I);
				
				// The XOR through 64-bit integers does not depend on byte order, because GetBytes
				// writes back in the order ToInt64 read.
				Temp2 = Temp ^ BitConverter.ToInt64(Context.Vector, 0);
				
				Context.Vector = BitConverter.GetBytes(Temp2);
				
				// The ciphertext must be copied out before the next line overwrites Vector with
				// its encryption, which becomes the next keystream block.
				SBUtils.__Global.Move(Context.Vector, 0, OutBuf, (int) I, 8);
				
				Encrypt(Context.Vector, Context.ExpandedKey, out Context.Vector);
				
				I += 8;
			}
			
			OutSize = ChunkSize;
			return Result;
		}

		/// <summary>
		/// Initializes CFB8 encryption
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		public static void InitializeEncryptionCFB8(ref TIDEAContext Context, byte[] Key, byte[] InitVector)
		{
			InitializeEncryptionCFB(ref Context, Key, InitVector);
			// A full block of keystream is available right after initialization.
			Context.BytesLeft = TIDEABufferSize;
		}

		/// <summary>
		/// Initializes CFB8 decryption
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		public static void InitializeDecryptionCFB8(ref TIDEAContext Context, byte[] Key, byte[] InitVector)
		{
			InitializeDecryptionCFB(ref Context, Key, InitVector);
			Context.BytesLeft = TIDEABufferSize;
		}

		/// <summary>
		/// Performs 'final' actions for encryption in CFB8 mode
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool FinalizeEncryptionCFB8(ref TIDEAContext Context)
		{
			// Nothing is buffered, so this always succeeds.
			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Performs 'final' actions for decryption in CFB8 mode
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool FinalizeDecryptionCFB8(ref TIDEAContext Context)
		{
			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Initializes CBC encryption: expands the key and keeps the initialization vector
		/// </summary>
		public static void InitializeEncryptionCBC(ref TIDEAContext Context, byte[] Key, byte[] InitVector)
		{
			ExpandKeyForEncryption(Key, out Context.ExpandedKey);
			Context.Vector = new byte[TIDEABufferSize];
			Context.Tail = new byte[TIDEABufferSize];
			Context.TailLen = 0;
			// InitVector must hold at least 8 bytes. The tail buffer starts empty.
			SBUtils.__Global.Move(InitVector, 0, Context.Vector, 0, TIDEABufferSize);
		}

		/// <summary>
		/// Encrypts (or, with a decryption key, decrypts) one 8-byte block
		/// </summary>
		public static void Encrypt(byte[] InBuf, ushort[] Key, out byte[] OutBuf)
		{
			// Input is read as four big-endian 16-bit words.
			ushort X1 = (ushort) (InBuf[0] << 8 | InBuf[1]);
			ushort X2 = (ushort) (InBuf[2] << 8 | InBuf[3]);
			ushort X3 = (ushort) (InBuf[4] << 8 | InBuf[5]);
			ushort X4 = (ushort) (InBuf[6] << 8 | InBuf[7]);
			ushort S2, S3;
			int K = 0;

			for (int R = 0; R < 8; R++)
			{
				X1 = Multiply(X1, Key[K++]);
				X2 += Key[K++];
				X3 += Key[K++];
				X4 = Multiply(X4, Key[K++]);
				S3 = X3;
				X3 ^= X1;
				X3 = Multiply(X3, Key[K++]);
				S2 = X2;
				X2 ^= X4;
				X2 += X3;
				X2 = Multiply(X2, Key[K++]);
				X3 += X2;
				X1 ^= X2;
				X4 ^= X3;
				// This swaps the middle words through the saved S2 and S3.
				X2 ^= S3;
				X3 ^= S2;
			}
			X1 = Multiply(X1, Key[K++]);
			// X3 and X2 take the keys in this order and are written out as X1, X3, X2, X4. This
			// undoes the swap from the last round.
			X3 += Key[K++];
			X2 += Key[K++];
			X4 = Multiply(X4, Key[K]);
			OutBuf = new byte[] { (byte) (X1 >> 8), (byte) X1, (byte) (X3 >> 8), (byte) X3,
				(byte) (X2 >> 8), (byte) X2, (byte) (X4 >> 8), (byte) X4 };
		}

		internal static ushort Multiply(ushort X, ushort Y)
		{
			ushort Lo = 0;
			ushort Hi = 0;
			// Multiplication mod 65537, where 0 stands for 65536. 2^16 is congruent to -1, so Hi *
			// 65536 + Lo becomes Lo - Hi, plus one on borrow. Example: 2 * 0x8000 gives Hi = 1 and
			// Lo = 0, so 0xFFFF + 1 = 0, which stands for 65536.
			uint T = (uint) X * Y;
			
			if (T != 0)
			{
				Hi = (ushort) (T >> 16);
				Lo = (ushort) (T << 16 >> 16);
				Hi = (ushort) (Lo - Hi);
				if (Lo < Hi)
					Hi++;
				return Hi;

			}
			else return (ushort) (0x10001 - X - Y);
		}

		internal static ushort Invert(ushort X) 
		{
			// 1 and 0 (65536, which is -1) are their own inverses.
			if (X <= 1) 
				return X;

			// Extended Euclid on 65537. Example: Invert(2) gives T1 = 32768 and Y = 1, so it
			// returns (ushort)(1 - 32768) = 32769, and 2 * 32769 = 65538, which is 1 mod 65537.
			ushort T1 = (ushort) (0x10001 / X);
			ushort T0 = 1;
			ushort Q = 0;
			ushort Y = (ushort) (0x10001 % X);
			while (Y != 1) 
			{
				Q = (ushort) (X / Y);
				X = (ushort) (X % Y);
				T0 = (ushort) (T0 + T1 * Q);
				if (X == 1)
					return T0;
				Q = (ushort) (Y / X);
				Y = (ushort) (Y % X);
				T1 = (ushort) (T1 + T0 * Q);
			}
			return (ushort) (1 - T1);
		}
		
	
		public static bool IdeaEnabled = true;
	}
}
