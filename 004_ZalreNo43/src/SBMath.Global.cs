// SBMath.Global.cs
// The big number type and the other half of the SBMath unit: small primes table, hex input,
// prime generation and the RC4 random generator's key set-up.

using System;

namespace SBMath
{
	// A big number: 32-bit digits, least significant first; Sign is true for a non-negative value
	public class TLInt
	{
		public uint[] Digits;
		public int Length;
		public bool Sign;

		public TLInt()
		{
			Digits = new uint[2 * __Global.MAXDIGIT + 8];
		}
	}

	public partial class __Global
	{
		public static readonly uint[] SmallPrimes = MakeSmallPrimes();

		static uint[] MakeSmallPrimes()
		{
			uint[] Result = new uint[SmallPrimesCount];
			int Count = 0;
			for (uint N = 2; Count < SmallPrimesCount; N++)
			{
				bool Prime = true;
				for (int I = 0; I < Count && Result[I] * Result[I] <= N; I++)
				{
					if (N % Result[I] == 0)
					{
						Prime = false;
						break;
					}
				}
				if (Prime)
					Result[Count++] = N;
			}
			return Result;
		}

		public static int Length(Array A)
		{
			return (A == null) ? 0 : A.Length;
		}

		public static string DecToHex(uint Value)
		{
			string Result = "";
			for (int I = 7; I >= 0; I--)
				Result = Result + DecToHexDigit((int)((Value >> (I * 4)) & 0xF));
			return Result;
		}

		// Sets A from a hexadecimal string, most significant digit first
		public static void LInit(ref TLInt A, string Hex)
		{
			if (A == null)
				LCreate(ref A);
			int Len = Hex.Length;
			A.Length = Math.Max(1, (Len + 7) / 8);
			for (int I = 0; I < A.Length; I++)
				A.Digits[I] = 0;
			for (int I = 0; I < Len; I++)
				A.Digits[I >> 3] |= (uint)HexToDecDigit(Hex[Len - 1 - I]) << ((I & 7) << 2);
			A.Sign = true;
			LTrim(ref A);
		}

		// A random prime of Digits 32-bit digits with its top bit set (top two bits for RSA, so that
		// the product of two such primes has all its bits)
		public static void LGenPrime(TLInt P, int Digits, bool ForRSA)
		{
			do
			{
				LGenerate(ref P, Digits);
				P.Digits[Digits - 1] |= ForRSA ? 0xC0000000 : 0x80000000;
				P.Digits[0] |= 1;
			}
			while (!LIsPrime(P));
		}

		// RC4 key schedule keyed by the bytes of Key
		public static void LRC4Randomize(ref TRC4RandomContext Ctx, TLInt Key)
		{
			if (Ctx.S == null || Ctx.S.Length != 256)
				Ctx.Initialize();
			int KeyLen = Key.Length * 4;
			for (int I = 0; I < 256; I++)
				Ctx.S[I] = (byte)I;
			int J = 0;
			for (int I = 0; I < 256; I++)
			{
				J = (J + Ctx.S[I] + (byte)(Key.Digits[(I % KeyLen) >> 2] >> (((I % KeyLen) & 3) << 3))) & 0xFF;
				byte B = Ctx.S[I];
				Ctx.S[I] = Ctx.S[J];
				Ctx.S[J] = B;
			}
			Ctx.I = 0;
			Ctx.J = 0;
			Ctx.RandomInit = true;
		}
	}
}

namespace SBSSHMath
{
	using SBMath;

	public class TSBModExpContext
	{
		public TLInt[] bn;
	}
}
