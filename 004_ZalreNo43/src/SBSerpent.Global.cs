/*
 * Serpent block-cipher helpers that treat a 128-bit block as four uint words, with bit P in word
 * P/32 at bit P%32. Key expansion runs the bitslice schedule and passes each of its 33 four-word
 * rows through the initial permutation IP. Substitution (SHat), the linear transform (LT) and the
 * permutations are table-driven and built on the bit and nibble accessors. The word-array and ECB
 * entry points convert to bytes and delegate to the byte-array EncryptGivenKHat and
 * DecryptGivenKHat.
 */
namespace SBSerpent
{
    using SBUtils;
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public partial class __Global
    {
        /// <summary>
        /// Eight substitution tables of 16 entries each, indexed [box, 4-bit input] and read
        /// through S.
        /// </summary>
        internal static readonly byte[,] SBox = { 
            { 3, 8, 15, 1, 10, 6, 5, 11, 14, 13, 4, 2, 7, 0, 9, 12 }, { 15, 12, 2, 7, 9, 0, 5, 10, 1, 11, 14, 8, 6, 13, 3, 4 }, { 8, 6, 7, 9, 3, 12, 10, 15, 13, 1, 14, 4, 0, 11, 5, 2 }, { 0, 15, 11, 8, 12, 9, 6, 3, 13, 1, 2, 4, 10, 7, 5, 14 }, { 1, 15, 8, 3, 12, 0, 11, 6, 2, 5, 4, 10, 9, 14, 7, 13 }, { 15, 5, 2, 11, 4, 10, 9, 12, 0, 3, 14, 8, 13, 6, 7, 1 }, { 7, 2, 12, 5, 8, 4, 6, 11, 14, 9, 1, 15, 13, 3, 10, 0 }, { 1, 13, 15, 0, 14, 8, 2, 11, 7, 4, 12, 10, 9, 3, 5, 6 }
         };
        /// <summary>
        /// Row b inverts SBox row b, for example SBox[0,0] is 3 and SBoxInverse[0,3] is 0.
        /// </summary>
        internal static readonly byte[,] SBoxInverse = { 
            { 13, 3, 11, 0, 10, 6, 5, 12, 1, 14, 4, 7, 15, 9, 8, 2 }, { 5, 8, 2, 14, 15, 6, 12, 3, 11, 4, 7, 9, 1, 13, 10, 0 }, { 12, 9, 15, 4, 11, 14, 1, 2, 0, 3, 6, 13, 5, 8, 10, 7 }, { 0, 9, 10, 7, 11, 14, 6, 13, 3, 5, 12, 2, 4, 8, 15, 1 }, { 5, 0, 8, 3, 10, 9, 7, 14, 2, 12, 11, 6, 4, 15, 13, 1 }, { 8, 15, 2, 9, 4, 1, 13, 14, 11, 6, 5, 3, 7, 12, 10, 0 }, { 15, 10, 1, 13, 5, 3, 6, 0, 4, 9, 14, 7, 2, 12, 8, 11 }, { 3, 0, 6, 13, 9, 14, 15, 8, 5, 12, 11, 7, 10, 1, 4, 2 }
         };
        internal static readonly byte[,] LTTable;
        internal static readonly byte[,] LTTableInverse;
        internal const uint PHI = 2654435769;
        /// <summary>
        /// Ends each row of an XOR table, so rows can list different numbers of input bits.
        /// </summary>
        internal const int MARKER = 255;

        /// <summary>
        /// Keys over 32 bytes leave ExpandedKey unchanged, while a null key counts as length 0 and
        /// is still expanded. The target is reallocated unless it already holds 0x84 elements (33
        /// round keys of 4 words). Each round key is taken from the matching bitslice row, permuted
        /// by IP and stored in the same row.
        /// </summary>
        public static void ExpandKeyForEncryption(byte[] Key, ref uint[,] ExpandedKey)
        {
            if (((Key != null) ? Key.Length : 0) <= 0x20)
            {
                if (((ExpandedKey != null) ? ExpandedKey.Length : 0) != 0x84)
                {
                    ExpandedKey = new uint[0x21, 4];
                }
                uint[,] bitsliceKey = null;
                ExpandKeyBitslice(Key, ref bitsliceKey);
                uint[] block = new uint[4];
                uint[] permuted = new uint[4];
                int lastRound = 0x20;
                for (int i = 0; i <= lastRound; i++)
                {
                    int lastWord = 3;
                    for (int j = 0; j <= lastWord; j++)
                    {
                        block[j] = bitsliceKey[i, j];
                    }
                    IP(block, permuted);
                    for (int k = 0; k <= lastWord; k++)
                    {
                        ExpandedKey[i, k] = permuted[k];
                    }
                }
            }
        }

        /// <summary>
        /// P is reduced mod 32; for P = 0 the right shift count is 32, which C# also masks to 0, so
        /// the result is X itself.
        /// </summary>
        internal static uint RotateLeft(uint X, int P) => 
            ((X << (P & 0x1f)) | (X >> (0x20 - (P & 0x1f)))) & 0xffffffff;

        /// <summary>
        /// Bit0 becomes the lowest bit, so (1,0,1,1) gives 1 + 4 + 8 = 13.
        /// </summary>
        internal static byte MakeNibble(byte Bit0, byte Bit1, byte Bit2, byte Bit3) => 
            ((byte) (((Bit0 | (Bit1 << 1)) | (Bit2 << 2)) | (Bit3 << 3)));

        internal static byte GetBit(uint X, int P) => 
            ((byte) ((X & (1 << P)) >> P));

        internal static byte GetBit(byte X, int P) => 
            ((byte) ((X & (1 << P)) >> P));

        /// <summary>
        /// Reads bit P of a multi-word block, so P = 37 reads word 1, bit 5.
        /// </summary>
        internal static byte GetBit(uint[] X, int P) => 
            ((byte) ((X[P / 0x20] & (((uint) 1) << (P % 0x20))) >> (P % 0x20)));

        /// <summary>
        /// Any nonzero Bit sets the bit and zero clears it, leaving all other bits untouched.
        /// </summary>
        internal static void SetBit(uint[] X, int P, byte Bit)
        {
            if (Bit != 0)
            {
                X[P / 0x20] |= ((uint) 1) << (P % 0x20);
            }
            else
            {
                X[P / 0x20] &= ~(((uint) 1) << (P % 0x20));
            }
        }

        /// <summary>
        /// Nibble P counts from the low end of X, so P ranges 0 to 7 for a 32-bit word.
        /// </summary>
        internal static byte GetNibble(uint X, int P) => 
            ((byte) (0xf & (X >> (P * 4))));

        /// <summary>
        /// Each word is read before it is written, so Output may be the same array as either input.
        /// </summary>
        internal static void XorBlock(uint[] In1, uint[] In2, uint[] Output)
        {
            for (int i = 0; i <= 3; i++)
            {
                Output[i] = In1[i] ^ In2[i];
            }
        }

        /// <summary>
        /// Keys shorter than 32 bytes are padded to 32 with zero bytes, and the byte right after
        /// the original key is set to 1. A 16-byte key gets Key[16] = 1 and zeros in 17..31, and a
        /// null key becomes 32 bytes with Key[0] = 1. Longer keys pass through unchanged.
        /// </summary>
        internal static void CanonizeKey(ref byte[] Key)
        {
            int length = (Key != null) ? Key.Length : 0;
            if (length < 0x20)
            {
                if (Key != null)
                {
                    SBUtils.__Global.SetLength(ref Key, 0x20);
                }
                else
                {
                    Key = new byte[0x20];
                }
                SBUtils.__Global.FillChar(Key, 0x20 - length, 0, length);
                Key[length] = 1;
            }
        }

        internal static byte S(int SBoxNum, byte Input) => 
            SBox[SBoxNum, Input];

        internal static byte SInverse(int SBoxNum, byte Input) => 
            SBoxInverse[SBoxNum, Input];

        /// <summary>
        /// Applies box SBoxNum to each of the 32 nibbles, keeping every result at its nibble
        /// position. Output[i] is cleared before Input[i] is read, so Output must be a different
        /// array from Input.
        /// </summary>
        internal static void SHat(int SBoxNum, uint[] Input, uint[] Output)
        {
            for (int i = 0; i <= 3; i++)
            {
                Output[i] = 0;
                for (int j = 0; j <= 7; j++)
                {
                    Output[i] |= ((uint) S(SBoxNum, GetNibble(Input[i], j))) << (j * 4);
                }
            }
        }

        /// <summary>
        /// Works like SHat with the inverse box, but here Output is the source and Input the
        /// destination.
        /// </summary>
        internal static void SHatInverse(int SBoxNum, uint[] Output, uint[] Input)
        {
            for (int i = 0; i <= 3; i++)
            {
                Input[i] = 0;
                for (int j = 0; j <= 7; j++)
                {
                    Input[i] |= ((uint) SInverse(SBoxNum, GetNibble(Output[i], j))) << (j * 4);
                }
            }
        }

        /// <summary>
        /// Output bit i is the XOR of the Input bits listed in Table row i up to MARKER, and a row
        /// that starts with MARKER yields 0. Output bits are written while Input is still being
        /// read, so the two arrays must differ.
        /// </summary>
        internal static void ApplyXorTable(byte[,] Table, uint[] Input, uint[] Output)
        {
            for (int i = 0; i <= 0x7f; i++)
            {
                byte Bit = 0;
                for (int j = 0; Table[i, j] != MARKER; j++)
                {
                    Bit = (byte) (Bit ^ GetBit(Input, Table[i, j]));
                }
                SetBit(Output, i, Bit);
            }
        }

        internal static void LT(uint[] Input, uint[] Output)
        {
            ApplyXorTable(LTTable, Input, Output);
        }

        internal static void LTInverse(uint[] Output, uint[] Input)
        {
            ApplyXorTable(LTTableInverse, Output, Input);
        }

        /// <summary>
        /// Output bit n takes the value of Input bit Table[n] for all 128 bits; Output is zeroed
        /// first, so it must not share storage with Input.
        /// </summary>
        internal static void ApplyPermutation(byte[] Table, uint[] Input, uint[] Output)
        {
            int num;
            for (num = 0; num <= 3; num++)
            {
                Output[num] = 0;
            }
            for (num = 0; num <= 0x7f; num++)
            {
                SetBit(Output, num, GetBit(Input, Table[num]));
            }
        }

        internal static void IP(uint[] Input, uint[] Output)
        {
            ApplyPermutation(IPTable, Input, Output);
        }

        /// <summary>
        /// Permutes with FPTable into Output.Length/4 words and writes them as bytes in
        /// BitConverter's platform byte order; Output needs at least 16 bytes.
        /// </summary>
        internal static void FP(uint[] Input, byte[] Output)
        {
            uint[] words = new uint[((Output != null) ? Output.Length : 0) / 4];
            ApplyPermutation(FPTable, Input, words);
            int index = ((words != null) ? words.Length : 0) - 1;
            for (int i = 0; i <= index; i++)
            {
                SBUtils.__Global.Move(BitConverter.GetBytes(words[i]), 0, Output, i * 4, 4);
            }
        }

        /// <summary>
        /// Applies FPTable exactly as FP does, writing the bytes into Input.
        /// </summary>
        internal static void IPInverse(uint[] Output, byte[] Input)
        {
            uint[] words = new uint[((Input != null) ? Input.Length : 0) / 4];
            ApplyPermutation(FPTable, Output, words);
            int index = ((words != null) ? words.Length : 0) - 1;
            for (int i = 0; i <= index; i++)
            {
                SBUtils.__Global.Move(BitConverter.GetBytes(words[i]), 0, Input, i * 4, 4);
            }
        }

        /// <summary>
        /// Reads Output as 4-byte words in BitConverter's byte order, then applies IPTable into
        /// Input.
        /// </summary>
        internal static void FPInverse(byte[] Output, uint[] Input)
        {
            uint[] words = new uint[((Output != null) ? Output.Length : 0) / 4];
            int index = ((words != null) ? words.Length : 0) - 1;
            for (int i = 0; i <= index; i++)
            {
                words[i] = BitConverter.ToUInt32(Output, i * 4);
            }
            ApplyPermutation(IPTable, words, Input);
        }

        /// <summary>
        /// Decryption uses the same round-key table as encryption.
        /// </summary>
        internal static void ExpandKeyForDecryption(byte[] Key, ref uint[,] ExpandedKey)
        {
            ExpandKeyForEncryption(Key, ref ExpandedKey);
        }

        /// <summary>
        /// Copies the words into a byte buffer, four bytes per word, calls the byte-array overload,
        /// and reads CipherText back from its result; array lengths set the buffer sizes.
        /// </summary>
        internal static void EncryptGivenKHat(uint[] PlainText, uint[,] ExpandedKey, uint[] CipherText)
        {
            byte[] plainBytes = new byte[((PlainText != null) ? PlainText.Length : 0) * 4];
            byte[] cipherBytes = new byte[((CipherText != null) ? CipherText.Length : 0) * 4];
            int index = ((PlainText != null) ? PlainText.Length : 0) - 1;
            for (int i = 0; i <= index; i++)
            {
                SBUtils.__Global.Move(BitConverter.GetBytes(PlainText[i]), 0, plainBytes, i << 2, 4);
            }
            EncryptGivenKHat(plainBytes, ExpandedKey, cipherBytes);
            int lastWord = ((CipherText != null) ? CipherText.Length : 0) - 1;
            for (int j = 0; j <= lastWord; j++)
            {
                CipherText[j] = BitConverter.ToUInt32(cipherBytes, j << 2);
            }
        }

        /// <summary>
        /// Mirrors the word-array EncryptGivenKHat, routing through the byte-array
        /// DecryptGivenKHat.
        /// </summary>
        internal static void DecryptGivenKHat(uint[] CipherText, uint[,] ExpandedKey, uint[] PlainText)
        {
            byte[] plainBytes = new byte[((PlainText != null) ? PlainText.Length : 0) * 4];
            byte[] cipherBytes = new byte[((CipherText != null) ? CipherText.Length : 0) * 4];
            int index = ((CipherText != null) ? CipherText.Length : 0) - 1;
            for (int i = 0; i <= index; i++)
            {
                SBUtils.__Global.Move(BitConverter.GetBytes(CipherText[i]), 0, cipherBytes, i << 2, 4);
            }
            DecryptGivenKHat(cipherBytes, ExpandedKey, plainBytes);
            int lastWord = ((PlainText != null) ? PlainText.Length : 0) - 1;
            for (int j = 0; j <= lastWord; j++)
            {
                PlainText[j] = BitConverter.ToUInt32(plainBytes, j << 2);
            }
        }

        /// <summary>
        /// Always reports success; the result is whatever the byte-array EncryptGivenKHat writes
        /// into Output.
        /// </summary>
        internal static bool EncryptBlockECB(byte[] Input, byte[] Output, uint[,] ExpandedKey)
        {
            EncryptGivenKHat(Input, ExpandedKey, Output);
            return true;
        }

        internal static bool DecryptBlockECB(byte[] Input, byte[] Output, uint[,] ExpandedKey)
        {
            DecryptGivenKHat(Input, ExpandedKey, Output);
            return true;
        }
    }
}
