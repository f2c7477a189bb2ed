/*
 * Builds the bit permutations IP and FP and, from them, tables giving each bit of the linear
 * transformation as an XOR of input bits. Runs Serpent's 32 rounds on four 32-bit words: key XOR,
 * S-box and linear transformation, with the last round XORing the 33rd subkey instead. The key
 * schedule stretches the key to 140 words and passes each group of four through an S-box bit by
 * bit. Static field initializers run before the static constructor body, so IPTable and FPTable
 * exist when BuildXorTable uses them.
 */
namespace SBSerpent
{
    using System;

    // Serpent tables and the parts of the reference (table-driven) implementation that SBSerpent.Global.cs calls
    public partial class __Global
    {
        // IP: bit i of the result is bit IPTable[i] of the input; FP is its inverse
        internal static readonly byte[] IPTable = BuildPermutation(4, 32);
        /// <summary>
        /// Result[i] = (i mod Period) * Step + i / Period: IP sends position 1 to 32 and FP sends
        /// 32 back to 1, so each undoes the other.
        /// </summary>
        internal static readonly byte[] FPTable = BuildPermutation(32, 4);

        private static byte[] BuildPermutation(int Period, int Step)
        {
            byte[] Result = new byte[128];
            for (int i = 0; i < 128; i++)
                Result[i] = (byte) ((i % Period) * Step + i / Period);
            return Result;
        }

        // LTTable[i, ..]: the input bits whose XOR gives bit i of LT in the IP domain, ended by MARKER
        static __Global()
        {
            LTTable = BuildXorTable(false);
            LTTableInverse = BuildXorTable(true);
        }

        /// <summary>
        /// The transformation only rotates, shifts and XORs, so it is linear over GF(2): each of
        /// the 128 unit vectors is pushed through it, and output bit i is the XOR of the input bits
        /// j whose image has bit i set.
        /// </summary>
        private static byte[,] BuildXorTable(bool Inverse)
        {
            uint[][] Images = new uint[128][];
            for (int j = 0; j < 128; j++)
            {
                uint[] Unit = new uint[4], X = new uint[4];
                SetBit(Unit, j, 1);
                ApplyPermutation(FPTable, Unit, X);
                if (Inverse)
                    LinearTransformInverse(X);
                else
                    LinearTransform(X);
                Images[j] = new uint[4];
                ApplyPermutation(IPTable, X, Images[j]);
            }
            int Width = 0;
            for (int i = 0; i < 128; i++)
            {
                int Count = 0;
                for (int j = 0; j < 128; j++)
                    Count += GetBit(Images[j], i);
                // Each row needs one slot more than its largest count, for the MARKER that ends
                // it.
                Width = Math.Max(Width, Count + 1);
            }
            byte[,] Result = new byte[128, Width];
            for (int i = 0; i < 128; i++)
            {
                int n = 0;
                for (int j = 0; j < 128; j++)
                    if (GetBit(Images[j], i) != 0)
                        Result[i, n++] = (byte) j;
                Result[i, n] = MARKER;
            }
            return Result;
        }

        // the linear transformation on the four bitslice words
        private static void LinearTransform(uint[] X)
        {
            X[0] = RotateLeft(X[0], 13);
            X[2] = RotateLeft(X[2], 3);
            X[1] = X[1] ^ X[0] ^ X[2];
            X[3] = X[3] ^ X[2] ^ (X[0] << 3);
            X[1] = RotateLeft(X[1], 1);
            X[3] = RotateLeft(X[3], 7);
            X[0] = X[0] ^ X[1] ^ X[3];
            X[2] = X[2] ^ X[3] ^ (X[1] << 7);
            X[0] = RotateLeft(X[0], 5);
            X[2] = RotateLeft(X[2], 22);
        }

        /// <summary>
        /// Undoes LinearTransform step by step in reverse order; each rotation by k becomes one by
        /// 32 − k, such as 22 to 10 and 13 to 19.
        /// </summary>
        private static void LinearTransformInverse(uint[] X)
        {
            X[2] = RotateLeft(X[2], 10);
            X[0] = RotateLeft(X[0], 27);
            X[2] = X[2] ^ X[3] ^ (X[1] << 7);
            X[0] = X[0] ^ X[1] ^ X[3];
            X[3] = RotateLeft(X[3], 25);
            X[1] = RotateLeft(X[1], 31);
            X[3] = X[3] ^ X[2] ^ (X[0] << 3);
            X[1] = X[1] ^ X[0] ^ X[2];
            X[2] = RotateLeft(X[2], 29);
            X[0] = RotateLeft(X[0], 19);
        }

        // the 33 subkeys in bitslice form from the key padded to 256 bits
        internal static void ExpandKeyBitslice(byte[] Key, ref uint[,] K33x4)
        {
            byte[] UserKey = Key;
            CanonizeKey(ref UserKey);
            uint[] W = new uint[140];
            for (int i = 0; i < 8; i++)
                W[i] = BitConverter.ToUInt32(UserKey, i * 4);
            for (int i = 8; i < 140; i++)
                W[i] = RotateLeft(W[i - 8] ^ W[i - 5] ^ W[i - 3] ^ W[i - 1] ^ PHI ^ (uint) (i - 8), 11);
            K33x4 = new uint[33, 4];
            for (int i = 0; i < 33; i++)
            {
                // Subkey i uses S-box (3 − i) mod 8: subkey 0 uses box 3, subkey 3 box 0 and
                // subkey 4 box 7.
                int WhichS = (32 + 3 - i) % 8;
                for (int j = 0; j < 32; j++)
                {
                    // Bit j of four consecutive prekey words forms the S-box input, and bit l of
                    // its output goes to bit j of subkey word l.
                    byte Output = S(WhichS, MakeNibble(GetBit(W[8 + 4 * i], j), GetBit(W[9 + 4 * i], j),
                        GetBit(W[10 + 4 * i], j), GetBit(W[11 + 4 * i], j)));
                    for (int l = 0; l < 4; l++)
                        K33x4[i, l] |= (uint) GetBit(Output, l) << j;
                }
            }
        }

        private static uint[] Row(uint[,] ExpandedKey, int I)
        {
            return new uint[] { ExpandedKey[I, 0], ExpandedKey[I, 1], ExpandedKey[I, 2], ExpandedKey[I, 3] };
        }

        internal static void EncryptGivenKHat(byte[] PlainText, uint[,] ExpandedKey, byte[] CipherText)
        {
            uint[] BHat = new uint[4], Xored = new uint[4], SHati = new uint[4];
            FPInverse(PlainText, BHat);
            for (int i = 0; i < 32; i++)
            {
                XorBlock(BHat, Row(ExpandedKey, i), Xored);
                SHat(i & 7, Xored, SHati);
                // Rounds 0 to 30 end with the linear transformation; round 31 XORs subkey 32
                // instead.
                if (i < 31)
                    LT(SHati, BHat);
                else
                    XorBlock(SHati, Row(ExpandedKey, 32), BHat);
            }
            FP(BHat, CipherText);
        }

        internal static void DecryptGivenKHat(byte[] CipherText, uint[,] ExpandedKey, byte[] PlainText)
        {
            uint[] BHat = new uint[4], Xored = new uint[4], SHati = new uint[4];
            FPInverse(CipherText, BHat);
            for (int i = 31; i >= 0; i--)
            {
                if (i < 31)
                    LTInverse(BHat, SHati);
                else
                    XorBlock(BHat, Row(ExpandedKey, 32), SHati);
                SHatInverse(i & 7, SHati, Xored);
                XorBlock(Xored, Row(ExpandedKey, i), BHat);
            }
            IPInverse(BHat, PlainText);
        }
    }
}
