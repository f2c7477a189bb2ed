/*
 * Builds triple-DES key schedules and prepares 3DES contexts for CBC and CFB8 use. The two
 * expansion methods fill three 16 by 48 DES schedules in the order needed for
 * encrypt-decrypt-encrypt, or the reverse. The CBC initializers expand the key, copy the three
 * schedules into the context's ExpandedKeyEx slots, load the vector and empty the tail. The CFB8
 * initializers reuse the CBC encryption setup and then encrypt the IV to form the first keystream
 * block.
 */
using System;
using System.Runtime.InteropServices;


namespace SB3DES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Key1 and Key3 are expanded for DES encryption and Key2 for DES decryption, giving the
		/// encrypt-decrypt-encrypt order of triple DES.
		/// </summary>
		public static void ExpandKeyForEncryption(byte[] Key1,
		byte[] Key2, byte[] Key3, ref T3DESExpandedKey ExpandedKey)
		{
			byte[,] e1 = ExpandedKey.Key1;
			// Only Key1 is checked, so all three schedules are reallocated together whenever Key1
			// is null or not TDESExpandedKeySize bytes.
			if (e1 == null || e1.Length != SBDES.__Global.TDESExpandedKeySize)
			{
				ExpandedKey.Key1 = new byte[16 - 1 + 1, 48 - 1 + 1];
				ExpandedKey.Key2 = new byte[16 - 1 + 1, 48 - 1 + 1];
				ExpandedKey.Key3 = new byte[16 - 1 + 1, 48 - 1 + 1];
			}
			// The schedules are cleared before being refilled.
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key1, 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key2, 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key3, 0, SBDES.__Global.TDESExpandedKeySize);
			SBDES.__Global.ExpandKeyForEncryption(Key1, out ExpandedKey.Key1);
			SBDES.__Global.ExpandKeyForDecryption(Key2, out ExpandedKey.Key2);
			SBDES.__Global.ExpandKeyForEncryption(Key3, out ExpandedKey.Key3);
		}

		/// <summary>
		/// This is the mirror of the encryption expansion: Key1 and Key3 are expanded for
		/// decryption and Key2 for encryption.
		/// </summary>
		public static void ExpandKeyForDecryption(byte[] Key1,
		byte[] Key2, byte[] Key3, ref T3DESExpandedKey ExpandedKey)
		{
			byte[,] e1 = ExpandedKey.Key1;
			if (e1 == null || e1.Length != SBDES.__Global.TDESExpandedKeySize)
			{
				ExpandedKey.Key1 = new byte[16 - 1 + 1, 48 - 1 + 1];
				ExpandedKey.Key2 = new byte[16 - 1 + 1, 48 - 1 + 1];
				ExpandedKey.Key3 = new byte[16 - 1 + 1, 48 - 1 + 1];
			}
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key1, 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key2, 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.ZeroMemory(ExpandedKey.Key3, 0, SBDES.__Global.TDESExpandedKeySize);
			SBDES.__Global.ExpandKeyForDecryption(Key1, out ExpandedKey.Key1);
			SBDES.__Global.ExpandKeyForEncryption(Key2, out ExpandedKey.Key2);
			SBDES.__Global.ExpandKeyForDecryption(Key3, out ExpandedKey.Key3);
		}

		public static void InitializeEncryptionCBC(ref T3DESContext Context, byte[] Key, byte[] InitVector)
		{
			Correct3DESContext(ref Context);
			ExpandKeyForEncryption(Key, ref Context.ExpandedKey);
			// Encrypt reads its schedules from ExpandedKeyEx, so all three must be copied there
			// after expansion.
			SBUtils.__Global.Move(Context.ExpandedKey.Key1, 0, Context.ExpandedKeyEx[0], 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.Move(Context.ExpandedKey.Key2, 0, Context.ExpandedKeyEx[1], 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.Move(Context.ExpandedKey.Key3, 0, Context.ExpandedKeyEx[2], 0, SBDES.__Global.TDESExpandedKeySize);
			// Only the first 8 bytes of InitVector are used, and Buffer.BlockCopy throws
			// ArgumentException if it is shorter.
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			// A zero TailLen means no partial block is held over from earlier data.
			Context.TailLen = 0;
		}

		public static void InitializeDecryptionCBC(ref T3DESContext Context, byte[] Key, byte[] InitVector)
		{
			Correct3DESContext(ref Context);
			ExpandKeyForDecryption(Key, ref Context.ExpandedKey);
			SBUtils.__Global.Move(Context.ExpandedKey.Key1, 0, Context.ExpandedKeyEx[0], 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.Move(Context.ExpandedKey.Key2, 0, Context.ExpandedKeyEx[1], 0, SBDES.__Global.TDESExpandedKeySize);
			SBUtils.__Global.Move(Context.ExpandedKey.Key3, 0, Context.ExpandedKeyEx[2], 0, SBDES.__Global.TDESExpandedKeySize);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
			Context.TailLen = 0;
		}

		/// <summary>
		/// Vector becomes E(IV) and acts as the keystream register, and BytesLeft counts the
		/// keystream bytes still unused in it.
		/// </summary>
		public static bool InitializeEncryptionCFB8(ref T3DESContext Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			Encrypt(InitVector, Context.ExpandedKeyEx, ref Context.Vector);
			Context.BytesLeft = 8;
			Result = true;
			return Result;
		}

		/// <summary>
		/// This uses the encryption setup as well, because CFB runs the block cipher forward in
		/// both directions.
		/// </summary>
		public static bool InitializeDecryptionCFB8(ref T3DESContext Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			InitializeEncryptionCBC(ref Context, Key, InitVector);
			Encrypt(InitVector, Context.ExpandedKeyEx, ref Context.Vector);
			Context.BytesLeft = 8;
			Result = true;
			return Result;
		}

		/// <summary>
		/// No data is buffered, so OutBuf and OutSize are left untouched and the result is true.
		/// </summary>
		public static bool FinalizeEncryptionCFB8(ref T3DESContext Context, ref byte[] OutBuf, ref uint OutSize)
		{
			bool Result = true;
			return Result;
		}

		public static bool FinalizeDecryptionCFB8(ref T3DESContext Context, ref byte[] OutBuf, ref uint OutSize)
		{
			bool Result = true;
			return Result;
		}
	}
}
