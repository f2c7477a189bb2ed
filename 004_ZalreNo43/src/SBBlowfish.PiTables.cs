using System;
using System.Numerics;

namespace SBBlowfish
{
	public partial class __Global
	{
		// P-array and S-boxes start as the hexadecimal digits of the fraction of pi:
		// ORIG_P[0..17] then ORIG_S[0, 0..255] ... ORIG_S[3, 0..255]
		internal static readonly uint[] ORIG_P = new uint[N + 2];

		/// <summary>
		/// Static field initializers in both partial files run before this body, so ORIG_P already
		/// exists here. BlockCopy fills ORIG_S row by row, ORIG_S[0, *] first.
		/// </summary>
		static __Global()
		{
			uint[] Digits = PiFractionWords(N + 2 + 4 * 256);
			Array.Copy(Digits, ORIG_P, N + 2);
			ORIG_S = new uint[4, 256];
			Buffer.BlockCopy(Digits, (N + 2) * 4, ORIG_S, 0, 4 * 256 * 4);
		}

		// the first Count 32-bit words of the fraction of pi, from pi = 16 arctan(1/5) - 4 arctan(1/239)
		private static uint[] PiFractionWords(int Count)
		{
			// 64 guard bits absorb the truncation of each integer division in the series before
			// the words are taken.
			int Bits = Count * 32 + 64;
			BigInteger Unity = BigInteger.One << Bits;
			// Scaling by 2^Bits makes pi a fixed-point integer; subtracting 3 leaves only the
			// fraction.
			BigInteger Pi = 16 * ArcTanInverse(5, Unity) - 4 * ArcTanInverse(239, Unity) - 3 * Unity;
			uint[] Result = new uint[Count];
			for (int i = 0; i < Count; i++)
				Result[i] = (uint)((Pi >> (Bits - 32 * (i + 1))) & uint.MaxValue);
			return Result;
		}

		private static BigInteger ArcTanInverse(int X, BigInteger Unity)
		{
			BigInteger Sum = BigInteger.Zero;
			BigInteger Term = Unity / X;
			int XX = X * X;
			// Sums 1/X − 1/(3X³) + 1/(5X⁵) − …; (K & 2) == 0 holds for K = 1, 5, 9, which gives
			// the plus signs. The loop ends once the integer term truncates to zero.
			for (int K = 1; !Term.IsZero; K += 2)
			{
				Sum += ((K & 2) == 0) ? Term / K : -(Term / K);
				Term /= XX;
			}
			return Sum;
		}

		// reverses the byte order within each 32-bit word of In[0..Size-1], into Out
		internal static void SwapBytes(byte[] In, ref byte[] Out, uint Size)
		{
			if (Out == null)
				Out = new byte[Size];
			// Only whole words are converted. In-place use works because In[i] and In[i+1] are
			// saved before they are overwritten. Example: 01 02 03 04 becomes 04 03 02 01.
			for (int i = 0; i + 3 < Size; i += 4)
			{
				byte B0 = In[i], B1 = In[i + 1];
				Out[i] = In[i + 3];
				Out[i + 1] = In[i + 2];
				Out[i + 2] = B1;
				Out[i + 3] = B0;
			}
		}
	}
}
