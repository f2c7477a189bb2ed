using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using SBUtils;
using static SBUtils.__Global;

namespace SBUtils
{
	public class TSBControlBase : Component
	{
		public void Dispose()
		{
			Dispose(true);
		}
	}
}

namespace SBAES
{
	public partial class __Global
	{
		/// <summary>
		/// AES block size in bytes; used as the IV copy length and as the starting BytesLeft for
		/// CFB-8.
		/// </summary>
		public const int TAESBufferSize  = 16;
		
		/**
		 * Expands the key for encrypting using 128-bit AES.
		 * @param Key Key buffer.
		 * @param ExpandedKey Key schedule buffer.
		 */
		public static void ExpandKeyForEncryption128
			(byte[] Key, out uint[] ExpandedKey)
		{
			// Key must hold at least 16 bytes, or the loads below throw IndexOutOfRangeException;
			// bytes past 16 are ignored. The 44 words are 11 round keys of 4 words each, for the
			// 10 rounds of AES-128.
			ExpandedKey = new uint[11*4];

			//loading the encryption key
			ExpandedKey[0] = SwapUInt32((uint)(
				Key[0] << 24 | Key[1] << 16 | Key[2] << 8 | Key[3]));
			ExpandedKey[1] = SwapUInt32((uint)(
				Key[4] << 24 | Key[5] << 16 | Key[6] << 8 | Key[7]));
			ExpandedKey[2] = SwapUInt32((uint)(
				Key[8] << 24 | Key[9] << 16 | Key[10] << 8 | Key[11]));
			ExpandedKey[3] = SwapUInt32((uint)(
				Key[12] << 24 | Key[13] << 16 | Key[14] << 8 | Key[15]));

			//expanded key index
			var exKeyIdx = 0;

			//loop iterator
			var i = 1;

			// exKeyIdx runs 0, 4, ..., 36: ten iterations, the last one writing words 40 to 43.
			while(exKeyIdx  < 10*4)
			{
				// Rotates the last word of the previous round key by 8 bits. The rotation
				// direction matches the word layout produced by the SwapUInt32 loads above;
				// changing one without the other breaks the schedule.
				var temp1 = 
					(ExpandedKey[exKeyIdx+3] << 24) | (ExpandedKey[exKeyIdx+3] >> 8);

				// Each byte is looked up separately. Below, the results are rotated by 0, 8, 16
				// and 24 bits to return each to the byte position it came from.
				var temp2 = LastForwardTable[(byte)(temp1)];
				var temp3 = LastForwardTable[(byte)(temp1 >> 8)];
				var temp4 = LastForwardTable[(byte)(temp1 >> 16)];
				var temp5 = LastForwardTable[(byte)(temp1 >> 24)];

				// The first word of each new round key is word 0 of the previous one XOR the
				// substituted, rotated word XOR the round constant. Since i starts at 1, Rcon is
				// read at indexes 0 through 9 over the ten iterations.
				ExpandedKey[exKeyIdx+4] =
					ExpandedKey[exKeyIdx] ^
						(temp2 ^ (temp3 << 8 | temp3 >> 24) ^
						(temp4 << 16 | temp4 >> 16) ^
						(temp5 << 24 | temp5 >> 8)) ^ Rcon[(byte)(i-1)];

				i++;
				// Each remaining word chains on the word written just before it, so these three
				// lines must run in this order.
				ExpandedKey[exKeyIdx+5] = ExpandedKey[exKeyIdx+1] ^ ExpandedKey[exKeyIdx+4];
				ExpandedKey[exKeyIdx+6] = ExpandedKey[exKeyIdx+2] ^ ExpandedKey[exKeyIdx+5];
				ExpandedKey[exKeyIdx+7] = ExpandedKey[exKeyIdx+3] ^ ExpandedKey[exKeyIdx+6];

				exKeyIdx+=4;
			}
		}

		/**
		 * Expands the key for encrypting using 192-bit AES.
		 * @param Key Key buffer.
		 * @param ExpandedKey Key schedule buffer.
		 */
		public static void ExpandKeyForEncryption192
			(byte[] Key, out uint[] ExpandedKey)
		{
			// Key must hold at least 24 bytes, or the loads below throw IndexOutOfRangeException;
			// bytes past 24 are ignored.
			ExpandedKey = new uint[54];

			//loading the encryption key
			ExpandedKey[0] = SwapUInt32((uint)(
				Key[0] << 24 | Key[1] << 16 | Key[2] << 8 | Key[3]));
			ExpandedKey[1] = SwapUInt32((uint)(
				Key[4] << 24 | Key[5] << 16 | Key[6] << 8 | Key[7]));
			ExpandedKey[2] = SwapUInt32((uint)(
				Key[8] << 24 | Key[9] << 16 | Key[10] << 8 | Key[11]));
			ExpandedKey[3] = SwapUInt32((uint)(
				Key[12] << 24 | Key[13] << 16 | Key[14] << 8 | Key[15]));
			ExpandedKey[4] = SwapUInt32((uint)(
				Key[16] << 24 | Key[17] << 16 | Key[18] << 8 | Key[19]));
			ExpandedKey[5] = SwapUInt32((uint)(
				Key[20] << 24 | Key[21] << 16 | Key[22] << 8 | Key[23]));

			//expanded key index
			var exKeyIdx = 0;

			//loop iterator
			var i = 1;

			// exKeyIdx runs 0, 6, ..., 42: eight iterations, Rcon indexes 0 to 7. The last
			// iteration writes words 48 to 53, which is why the array has 54 slots.
			while(exKeyIdx  < 12*4)
			{
				var temp1 = 
					(ExpandedKey[exKeyIdx+5] << 24) | (ExpandedKey[exKeyIdx+5] >> 8);

				var temp2 = LastForwardTable[(byte)(temp1)];
				var temp3 = LastForwardTable[(byte)(temp1 >> 8)];
				var temp4 = LastForwardTable[(byte)(temp1 >> 16)];
				var temp5 = LastForwardTable[(byte)(temp1 >> 24)];

				ExpandedKey[exKeyIdx+6] =
					ExpandedKey[exKeyIdx] ^
						(temp2 ^ (temp3 << 8 | temp3 >> 24) ^
						(temp4 << 16 | temp4 >> 16) ^
						(temp5 << 24 | temp5 >> 8)) ^ Rcon[(byte)(i-1)];

				i++;
				// Same chaining as in the 128-bit schedule, over six words; each line needs the
				// result of the one before.
				ExpandedKey[exKeyIdx+7] = ExpandedKey[exKeyIdx+1] ^ ExpandedKey[exKeyIdx+6];
				ExpandedKey[exKeyIdx+8] = ExpandedKey[exKeyIdx+2] ^ ExpandedKey[exKeyIdx+7];
				ExpandedKey[exKeyIdx+9] = ExpandedKey[exKeyIdx+3] ^ ExpandedKey[exKeyIdx+8];
				ExpandedKey[exKeyIdx+10] = ExpandedKey[exKeyIdx+4] ^ ExpandedKey[exKeyIdx+9];
				ExpandedKey[exKeyIdx+11] = ExpandedKey[exKeyIdx+5] ^ ExpandedKey[exKeyIdx+10];

				exKeyIdx+=6;
			}
		}

		/**
		 * Expands the key for encrypting using 256-bit AES.
		 * @param Key Key buffer.
		 * @param ExpandedKey Key schedule buffer.
		 */
		public static void ExpandKeyForEncryption256
			(byte[] Key, out uint[] ExpandedKey)
		{
			// Key must hold at least 32 bytes, or the loads below throw IndexOutOfRangeException;
			// bytes past 32 are ignored.
			ExpandedKey = new uint[64];

			//loading the encryption key
			
			ExpandedKey[0] = SwapUInt32((uint)(
				Key[0] << 24 | Key[1] << 16 | Key[2] << 8 | Key[3]));
			ExpandedKey[1] = SwapUInt32((uint)(
				Key[4] << 24 | Key[5] << 16 | Key[6] << 8 | Key[7]));
			ExpandedKey[2] = SwapUInt32((uint)(
				Key[8] << 24 | Key[9] << 16 | Key[10] << 8 | Key[11]));
			ExpandedKey[3] = SwapUInt32((uint)(
				Key[12] << 24 | Key[13] << 16 | Key[14] << 8 | Key[15]));
			ExpandedKey[4] = SwapUInt32((uint)(
				Key[16] << 24 | Key[17] << 16 | Key[18] << 8 | Key[19]));
			ExpandedKey[5] = SwapUInt32((uint)(
				Key[20] << 24 | Key[21] << 16 | Key[22] << 8 | Key[23]));
			ExpandedKey[6] = SwapUInt32((uint)(
				Key[24] << 24 | Key[25] << 16 | Key[26] << 8 | Key[27]));
			ExpandedKey[7] = SwapUInt32((uint)(
				Key[28] << 24 | Key[29] << 16 | Key[30] << 8 | Key[31]));

			int exKeyIdx = 0;
			int i = 1;

			// exKeyIdx runs 0, 8, ..., 48: seven iterations, Rcon indexes 0 to 6, the last one
			// writing words 56 to 63.
			while(exKeyIdx  < 14*4)
			{
				var temp1 = 
					(ExpandedKey[exKeyIdx+7] << 24) | (ExpandedKey[exKeyIdx+7] >> 8);

				var temp2 = LastForwardTable[(byte)(temp1)];
				var temp3 = LastForwardTable[(byte)(temp1 >> 8)];
				var temp4 = LastForwardTable[(byte)(temp1 >> 16)];
				var temp5 = LastForwardTable[(byte)(temp1 >> 24)];

				ExpandedKey[exKeyIdx+8] =
					ExpandedKey[exKeyIdx] ^
						(temp2 ^ (temp3 << 8 | temp3 >> 24) ^
						(temp4 << 16 | temp4 >> 16) ^
						(temp5 << 24 | temp5 >> 8)) ^ Rcon[(byte)(i-1)];

				i++;
				// Chains on the word just written; the substituted word at exKeyIdx+12 below needs
				// exKeyIdx+11 from this run.
				ExpandedKey[exKeyIdx+9] = ExpandedKey[exKeyIdx+1] ^ ExpandedKey[exKeyIdx+8];
				ExpandedKey[exKeyIdx+10] = ExpandedKey[exKeyIdx+2] ^ ExpandedKey[exKeyIdx+9];
				ExpandedKey[exKeyIdx+11] = ExpandedKey[exKeyIdx+3] ^ ExpandedKey[exKeyIdx+10];

				// AES-256 rule: the fifth word of each 8-word cycle gets the byte substitution
				// without the rotation and without a round constant.
				temp2 = LastForwardTable[(byte)(ExpandedKey[exKeyIdx+11])];
				temp3 = LastForwardTable[(byte)(ExpandedKey[exKeyIdx+11] >> 8)];
				temp4 = LastForwardTable[(byte)(ExpandedKey[exKeyIdx+11] >> 16)];
				temp5 = LastForwardTable[(byte)(ExpandedKey[exKeyIdx+11] >> 24)];

				ExpandedKey[exKeyIdx+12] =
					ExpandedKey[exKeyIdx+4] ^
						(temp2 ^ (temp3 << 8 | temp3 >> 24) ^
						(temp4 << 16 | temp4 >> 16) ^
						(temp5 << 24 | temp5 >> 8));
				ExpandedKey[exKeyIdx+13] = ExpandedKey[exKeyIdx+5] ^ ExpandedKey[exKeyIdx+12];
				ExpandedKey[exKeyIdx+14] = ExpandedKey[exKeyIdx+6] ^ ExpandedKey[exKeyIdx+13];
				ExpandedKey[exKeyIdx+15] = ExpandedKey[exKeyIdx+7] ^ ExpandedKey[exKeyIdx+14];

				exKeyIdx+=8;
			}
		}

		/**
		 * Expands the key for decrypting using 128-bit AES.
		 * @param ExpandedKey [IN, OUT] Key schedule buffer.
		 */
		public static void ExpandKeyForDecryption128(ref uint[] ExpandedKey)
		{
			// Works in place on the schedule from ExpandKeyForEncryption128. A null or wrongly
			// sized array is replaced by a new zeroed one, so callers must pass that schedule.
			if(ExpandedKey?.Length != 44)
				ExpandedKey = new uint[11*4];

			// Only round keys 1 to 9 (words 4 to 39) are transformed. Words 0..3 and 40..43, the
			// first and last round keys, stay as in the encryption schedule.
			for (var i = 1; i <= 9; i++)
			{
				var temp = ExpandedKey[i * 4];
				var temp1 = temp & 0x80808080;
				// Doubles all four bytes in GF(2^8) at once. Masking with 0x7F7F7F7F before the
				// shift stops bits crossing into the next byte. temp1 - (temp1 >> 7) turns each
				// set top bit 0x80 into 0x7F, so the 0x1B reduction is applied only to bytes that
				// overflowed. Example: byte 0x80 becomes 0x00 ^ 0x1B = 0x1B, and byte 0x57 becomes
				// 0xAE.
				var temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				var temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				var temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				// temp2, temp3 and temp4 now hold 2x, 4x and 8x of each byte; after this line temp
				// holds 9x.
				temp ^= temp4;
				// Combines the multiples into the coefficients 14 (2x^4x^8x), 11 (2x^9x), 13
				// (4x^9x) and 9, each rotated to its column position. This applies the inverse
				// column mix to a stored round key, so decryption can use the same round structure
				// as encryption.
				ExpandedKey[i * 4] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 1];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 1] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 2];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 2] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 3];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 3] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));
			}
		}

		/**
		 * Expands the key for decrypting using 192-bit AES.
		 * @param ExpandedKey [IN, OUT] Key schedule buffer.
		 */
		public static void ExpandKeyForDecryption192(ref uint[] ExpandedKey)
		{
			if(ExpandedKey?.Length != 54)
				ExpandedKey = new uint[54];

			// Rounds 1 to 11 cover words 4 to 47; the first four words and the words from 48 on
			// are left as they are.
			for (var i = 1; i <= 11; i++)
			{
				var temp = ExpandedKey[i * 4];
				var temp1 = temp & 0x80808080;
				var temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				var temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				var temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 1];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 1] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 2];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 2] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 3];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 3] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));
			}
		}

		/**
		 * Expands the key for decrypting using 256-bit AES.
		 * @param ExpandedKey [IN, OUT] Key schedule buffer.
		 */
		public static void ExpandKeyForDecryption256(ref uint[] ExpandedKey)
		{
			if(ExpandedKey?.Length != 64)
				ExpandedKey = new uint[64];

			// Rounds 1 to 13 cover words 4 to 55; words 0..3 and 56..63 are left as they are.
			for (var i = 1; i <= 13; i++)
			{
				var temp = ExpandedKey[i * 4];
				var temp1 = temp & 0x80808080;
				var temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				var temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				var temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 1];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 1] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 2];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 2] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));

				temp = ExpandedKey[i * 4 + 3];
				temp1 = temp & 0x80808080;
				temp2 = ((temp & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp2 & 0x80808080;
				temp3 = ((temp2 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp1 = temp3 & 0x80808080;
				temp4 = ((temp3 & 0x7F7F7F7F) << 1) ^ (((temp1) - (temp1 >> 7)) & 0x1B1B1B1B);
				temp ^= temp4;
				ExpandedKey[i * 4 + 3] = temp2 ^ temp3 ^ temp4 ^ ((temp2 ^ temp) << 24 | (temp2 ^ temp) >> 8) ^
					((temp3 ^ temp) << 16 | (temp3 ^ temp) >> 16) ^ ((temp << 8) | (temp >> 24));
			}
		}

		/**
		 * Initializes 128-bit AES context for encryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeEncryptionCBC128(
			ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext128(ref Context);
			ExpandKeyForEncryption128(Key, out Context.ExpandedKey);
			// InitVector must hold at least 16 bytes, or Buffer.BlockCopy throws
			// ArgumentException; only the first 16 are copied.
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 128-bit AES context for decryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeDecryptionCBC128(ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext128(ref Context);
			ExpandKeyForEncryption128(Key, out Context.ExpandedKey);
			// Order matters: the decryption schedule is derived in place from the encryption
			// schedule, so the forward expansion must run first.
			ExpandKeyForDecryption128(ref Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 192-bit AES context for encryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeEncryptionCBC192(
			ref TAESContext192 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext192(ref Context);
			ExpandKeyForEncryption192(Key, out Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 192-bit AES context for decryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeDecryptionCBC192(
			ref TAESContext192 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext192(ref Context);
			ExpandKeyForEncryption192(Key, out Context.ExpandedKey);
			ExpandKeyForDecryption192(ref Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 256-bit AES context for encryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeEncryptionCBC256
			(ref TAESContext256 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext256(ref Context);
			ExpandKeyForEncryption256(Key, out Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 256-bit AES context for decryption in CBC mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 */
		public static void InitializeDecryptionCBC256(
			ref TAESContext256 Context, byte[] Key, byte[] InitVector)
		{
			CorrectAESContext256(ref Context);
			ExpandKeyForEncryption256(Key, out Context.ExpandedKey);
			ExpandKeyForDecryption256(ref Context.ExpandedKey);
			Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, TAESBufferSize);
			Context.TailLen = 0;
		}

		/**
		 * Initializes 128-bit AES context for encryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeEncryptionCFB8128
			(ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			InitializeEncryptionCBC128(ref Context, Key, InitVector);
			// Context.Vector is replaced by the encryption of InitVector, so the first keystream
			// block is E(IV), not IV itself.
			Encrypt128(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Initializes 192-bit AES context for encryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeEncryptionCFB8192(
			ref TAESContext192 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			InitializeEncryptionCBC192(ref Context, Key, InitVector);
			Encrypt192(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Initializes 256-bit AES context for encryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeEncryptionCFB8256(
			ref TAESContext256 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			InitializeEncryptionCBC256(ref Context, Key, InitVector);
			Encrypt256(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Initializes 128-bit AES context for decryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeDecryptionCFB8128(ref TAESContext128 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			// Decryption also uses the encryption schedule, because CFB runs the block cipher only
			// in the forward direction both ways. For that reason no ExpandKeyForDecryption128
			// call follows.
			InitializeEncryptionCBC128(ref Context, Key, InitVector);
			Encrypt128(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Initializes 192-bit AES context for decryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeDecryptionCFB8192(
			ref TAESContext192 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;

			InitializeEncryptionCBC192(ref Context, Key, InitVector);
			Encrypt192(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Initializes 256-bit AES context for decryption in CFB-8 mode.
		 * @param Context Generic AES context as returned by TElAESCipher.CreateAESDecryptionContext().
		 * @param Key Key buffer.
		 * @param InitVector Initial vector for encryption buffer.
		 * @return True if OK, false otherwise.
		 */
		public static bool InitializeDecryptionCFB8256(
			ref TAESContext256 Context, byte[] Key, byte[] InitVector)
		{
			bool Result;
			// Uses the encryption schedule for the same reason as the other CFB-8 decryption
			// initializers.
			ExpandKeyForEncryption256(Key, out Context.ExpandedKey);
			Encrypt256(InitVector, Context.ExpandedKey, out Context.Vector);
			Context.BytesLeft = TAESBufferSize;
			Result = true;
			return Result;
		}

		/**
		 * Finalizes 128-bit AES encryption in CFB-8 mode.
		 * @param Context EAS context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @return True if OK, false otherwise.
		 */
		public static bool FinalizeCFB8128(ref TAESContext128 Context)
		{
			bool Result;
			// Nothing to flush: CFB-8 works one byte at a time, so no partial block is left over.
			Result = true;
			return Result;
		}

		/**
		 * Finalizes 192-bit AES encryption in CFB-8 mode.
		 * @param Context EAS context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @return True if OK, false otherwise.
		 */
		public static bool FinalizeCFB8192(ref TAESContext192 Context)
		{
			bool Result;
			Result = true;
			return Result;
		}

		/**
		 * Finalizes 256-bit AES encryption in CFB-8 mode.
		 * @param Context EAS context as returned by TElAESCipher.CreateAESEncryptionContext().
		 * @return True if OK, false otherwise.
		 */
		public static bool FinalizeCFB8256(ref TAESContext256 Context)
		{
			bool Result;
			Result = true;
			return Result;
		}
	}
}
