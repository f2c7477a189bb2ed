using System;
using System.Runtime.InteropServices;

namespace SBRC4
{
	/// <summary>
	/// A structure to represent the cryptographic context
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public struct TRC4Context
	{
		/// <summary>
		///  Index
		/// </summary>
		public byte L;
		/// <summary>
		/// Index
		/// </summary>
		public byte K;
		/// <summary>
		/// Expanded key
		/// </summary>
		public byte[] TK;

		/// <summary>
		/// This resets the indices and allocates an unkeyed state. The Initialize in __Global fills
		/// it.
		/// </summary>
		public void Initialize()
		{
			L = 0;
			K = 0;
			TK = new byte[256];
		}

	}

	/// <summary>
	/// Implements methods for the RC4 cryptographic algorithm
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// Key scheduling: the initial permutation of the state for Key
		/// </summary>
		internal static void ExpandKey(byte[] Key, out byte[] S256)
		{
			S256 = new byte[256];
			int I;
			byte J = 0;
			byte Temp;
			for (I = 0; I < 256; I++)
				S256[I] = (byte)I;
			for (I = 0; I < 256; I++)
			{
				// J wraps mod 256 as a byte. Key must not be empty, since I % Key.Length divides
				// by zero.
				J = (byte)(J + S256[I] + Key[I % Key.Length]);
				Temp = S256[I];
				S256[I] = S256[J];
				S256[J] = Temp;
			}
		}

		/// <summary>
		///  Cipher preprocessing
		/// </summary>
		/// <param name="Context">Encryption context</param>
		/// <param name="Key">User key</param>
		public static void Initialize(ref TRC4Context Context, byte[] Key)
		{
			byte[] ExpandedKey;
			// An existing 256-byte state is reused, and the indices are reset so the keystream
			// restarts.
			if ((Context.TK == null) || (Context.TK.GetLength(0) != 256))
			{
				Context.TK = new byte[256];
			}
			ExpandKey(Key, out ExpandedKey);
			Context.L = 0;
			Context.K = 0;
			SBUtils.__Global.Move(ExpandedKey, 0, Context.TK, 0, 256);
		}

		/// <summary>
		/// Encrypts a chunk
		/// </summary>
		/// <param name="Context">Encryption context</param>
		/// <param name="Buf">Data to encrypt</param>
		/// <param name="OutBuf">Encrypted chunk data</param>
		/// <param name="Size">Chunk size</param>
		public static bool Encrypt(ref TRC4Context Context, byte[] Buf, ref byte[] OutBuf, uint Size)
		{
			// OutBuf is replaced unless it is exactly Size bytes long.
			if ((OutBuf == null) || (OutBuf.GetLength(0) != Size))
			{
				OutBuf = new byte[Size];
			}
			int I;
			byte K = Context.K;
			byte L = Context.L;
			byte Temp;

			// For Size 0, (int)(0u - 1) is -1, so the loop does not run.
			for (I = 0; I <= (int) (Size - 1); I++)
			{
				// K and L are bytes, so the state indices wrap mod 256.
				K++;
				Temp = Context.TK[K];
				L += Temp;
				Context.TK[K] = Context.TK[L];
				Context.TK[L] = Temp;
				Temp += Context.TK[K];
				OutBuf[I] = (byte)(Buf[I] ^ Context.TK[Temp]);
			}

			// The indices are written back so the next call continues the same keystream.
			Context.L = L;
			Context.K = K;

			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Encrypts a chunk
		/// </summary>
		/// <param name="Context">Encryption context</param>
		/// <param name="Buf">Data chunk to encrypt</param>
		/// <param name="InSize">Size of data in input buffer</param>
		/// <param name="OutBuf">Encrypted chunk data</param>
		/// <param name="OutSize">Size of output buffer</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool Encrypt(ref TRC4Context Context, byte[] Buf, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			// On a short output, OutSize reports the needed size, and the context is left
			// untouched.
			if (OutSize < InSize)
			{
				OutSize = InSize;
				return false;
			}
			int I;
			byte K;
			byte L;
			byte Temp;

			K = Context.K;
			L = Context.L;

			for (I = 0; I <= (int) (InSize - 1); I++)
			{
				K++;
				Temp = Context.TK[K];
				L += Temp;
				Context.TK[K] = Context.TK[L];
				Context.TK[L] = Temp;
				Temp += Context.TK[K];
				OutBuf[I] = (byte)(Buf[I] ^ Context.TK[Temp]);
			}

			Context.L = L;
			Context.K = K;
			OutSize = InSize;

			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Decrypts a chunk
		/// </summary>
		/// <param name="Context">Decryption context</param>
		/// <param name="Buf">Input chunk of data</param>
		/// <param name="OutBuf">Decrypted chunk</param>
		/// <param name="Size">Chunk size</param>
		public static bool Decrypt(ref TRC4Context Context, byte[] Buf, ref byte[] OutBuf, uint Size)
		{
			// This is the same as Encrypt: XOR with the same keystream reverses it.
			if ((OutBuf == null) || (OutBuf.GetLength(0) != Size))
			{
				OutBuf = new byte[Size];
			}

			int I;
			byte K = Context.K;
			byte L = Context.L;
			byte Temp;

			for (I = 0; I <= (int) (Size - 1); I++)
			{
				K++;
				Temp = Context.TK[K];
				L += Temp;
				Context.TK[K] = Context.TK[L];
				Context.TK[L] = Temp;
				Temp += Context.TK[K];
				OutBuf[I] = (byte)(Buf[I] ^ Context.TK[Temp]);
			}

			Context.L = L;
			Context.K = K;

			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Decrypts a chunk
		/// </summary>
		/// <param name="Context">Decryption context</param>
		/// <param name="Buf">Input chunk of data</param>
		/// <param name="InSize">Size of data in input buffer</param>
		/// <param name="OutBuf">Output buffer</param>
		/// <param name="OutSize">Size of output buffer</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool Decrypt(ref TRC4Context Context, byte[] Buf, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			if (OutSize < InSize)
			{
				OutSize = InSize;
				return false;
			}
			int I;
			byte K;
			byte L;
			byte Temp;

			K = Context.K;
			L = Context.L;

			for (I = 0; I <= (int) (InSize - 1); I++)
			{
				K++;
				Temp = Context.TK[K];
				L += Temp;
				Context.TK[K] = Context.TK[L];
				Context.TK[L] = Temp;
				Temp += Context.TK[K];
				OutBuf[I] = (byte)(Buf[I] ^ Context.TK[Temp]);
			}

			Context.L = L;
			Context.K = K;
			OutSize = InSize;

			bool Result = true;
			return Result;
		}

		/// <summary>
		/// Takes care of whatever is needed to complete RC4 processing
		/// </summary>
		/// <param name="Context">Cryptographic context</param>
		/// <returns>True if successful, false otherwise</returns>
		public static bool NFinalize(ref TRC4Context Context)
		{
			// A stream cipher keeps no pending data, so this always succeeds.
			bool Result = true;
			return Result;
		}
	}
}
