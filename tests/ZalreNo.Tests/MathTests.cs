/*
 * Checks SBMath's multi-precision integers against System.Numerics.BigInteger. Values cross
 * between the two as hex text: L builds a TLInt from BigInteger's hex form, and B parses LToStr's
 * output back, so every assertion compares BigInteger values. Random operands come from seeded
 * generators and have their top bit set. The tests cover arithmetic, several modular power
 * routines, division by one 32-bit word, GCD with the inverse, primality, prime generation, RC4
 * random bytes and big-endian byte conversion.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using SBMath;
using Xunit;
using M = SBMath.__Global;

namespace ZalreNo.Tests
{
	// SBMath's big numbers against System.Numerics.BigInteger.
	public class MathTests
	{
		static TLInt L(BigInteger V)
		{
			TLInt R = null;
			M.LCreate(ref R);
			// ToString("X") may put a leading 0 before a value whose top hex digit is 8 or above,
			// and LInit must accept that form.
			M.LInit(ref R, V.ToString("X"));
			return R;
		}

		static BigInteger B(TLInt V)
		{
			string S = M.LToStr(V);
			// BigInteger reads hex as two's complement, so the leading 0 keeps a value such as 8F
			// positive; a minus sign from LToStr is stripped here and reapplied below.
			BigInteger R = BigInteger.Parse("0" + S.TrimStart('-'), NumberStyles.HexNumber);
			return S.StartsWith("-") ? -R : R;
		}

		static TLInt New()
		{
			TLInt R = null;
			M.LCreate(ref R);
			return R;
		}

		static BigInteger Rand(Random R, int Bits)
		{
			// Bits / 8 + 1 bytes with the last one zeroed keeps the value non-negative, and bit
			// Bits - 1 is then forced on. With 32 this gives exactly 32 bits; with 41 it gives 40
			// random bits plus bit 40, so 41 bits.
			byte[] Bytes = new byte[Bits / 8 + 1];
			R.NextBytes(Bytes);
			Bytes[Bytes.Length - 1] = 0;
			return new BigInteger(Bytes) | BigInteger.One << (Bits - 1);
		}

		[Theory]
		[InlineData(32, 32)]
		[InlineData(64, 200)]
		[InlineData(1024, 512)]
		public void ArithmeticMatchesBigInteger(int BitsA, int BitsB)
		{
			// The seed depends on both sizes, so each case repeats the same 20 operand pairs on
			// every run.
			Random Rnd = new Random(BitsA * 7 + BitsB);
			for (int I = 0; I < 20; I++)
			{
				BigInteger X = Rand(Rnd, BitsA), Y = Rand(Rnd, BitsB);
				TLInt R = New(), Q = New(), D = New();
				M.LAdd(L(X), L(Y), ref R);
				Assert.Equal(X + Y, B(R));
				// With 64-bit X and 200-bit Y the difference is negative, which checks LSub's sign
				// handling too.
				M.LSub(L(X), L(Y), ref R);
				Assert.Equal(X - Y, B(R));
				M.LMult(L(X), L(Y), ref R);
				Assert.Equal(X * Y, B(R));
				M.LDiv(L(X), L(Y), ref Q, ref D);
				Assert.Equal(BigInteger.Divide(X, Y), B(Q));
				Assert.Equal(X % Y, B(D));
				M.LMod(L(X), L(Y), ref R);
				Assert.Equal(X % Y, B(R));
			}
		}

		// Odd moduli of RSA size and the small ones whose Montgomery forms are shorter than the modulus
		[Theory]
		[InlineData("4294967311")]
		[InlineData("170141183460469231731687303715884105727")]
		[InlineData("0")]
		public void ModularPowerMatchesBigInteger(string Modulus)
		{
			Random Rnd = new Random(Modulus.Length);
			for (int I = 0; I < 10; I++)
			{
				// The modulus "0" selects a fresh random 1024-bit modulus on each pass, made odd
				// with | 1.
				BigInteger N = (Modulus == "0") ? Rand(Rnd, 1024) | 1 : BigInteger.Parse(Modulus);
				// X is first reduced below N, and the exponent grows from 40 bits by one bit on
				// each pass.
				BigInteger X = Rand(Rnd, 1000) % N, E = Rand(Rnd, 40 + I);
				TLInt R = New();
				M.LMModPower(L(X), L(E), L(N), ref R);
				Assert.Equal(BigInteger.ModPow(X, E, N), B(R));
				M.LModPower(L(X), L(E), L(N), ref R);
				Assert.Equal(BigInteger.ModPow(X, E, N), B(R));
				R = New();
				// R is replaced by a fresh TLInt before this call instead of being reused.
				M.LMModPower2(L(X), L(E), L(N), ref R);
				Assert.Equal(BigInteger.ModPow(X, E, N), B(R));
			}
		}

		// Barrett's power from exponent 0 up, of 2 (whose powers end in zero digits), of N - 1 and of random bases
		[Theory]
		[InlineData("4294967311")]
		[InlineData("170141183460469231731687303715884105727")]
		[InlineData("0")]
		public void BarrettPowerMatchesBigInteger(string Modulus)
		{
			Random Rnd = new Random(Modulus.Length + 1);
			for (int I = 0; I < 10; I++)
			{
				BigInteger N = (Modulus == "0") ? Rand(Rnd, 1024) | 1 : BigInteger.Parse(Modulus);
				// Bases cycle through 2, N - 1 and a random value. Pass 0 uses base 2 with
				// exponent 0, so it expects 1; pass 1 uses N - 1 with exponent 1, so it expects N
				// - 1. Later exponents are odd.
				BigInteger X = (I % 3 == 0) ? 2 : (I % 3 == 1) ? N - 1 : Rand(Rnd, 1000) % N, E = (I < 2) ? I : Rand(Rnd, 40 + I) | 1;
				TLInt R = New();
				M.LBPowMod(L(X), L(E), L(N), ref R, New());
				Assert.Equal(BigInteger.ModPow(X, E, N), B(R));
			}
		}

		[Fact]
		public void TheModulusReducesToZeroAlsoAsABase()
		{
			BigInteger N = BigInteger.Parse("170141183460469231731687303715884105727");
			TLInt R = New();
			// N mod N is 0 and N^3 mod N is 0, so the power routines must handle a base equal to
			// the modulus.
			M.LMod(L(N), L(N), ref R);
			Assert.Equal(BigInteger.Zero, B(R));
			M.LMModPower(L(N), L(3), L(N), ref R);
			Assert.Equal(BigInteger.Zero, B(R));
			M.LBPowMod(L(N), L(3), L(N), ref R, New());
			Assert.Equal(BigInteger.Zero, B(R));
		}

		[Fact]
		public void ShortDivisionTrimsItsQuotient()
		{
			BigInteger A = BigInteger.Parse("123456789012345678901");
			TLInt Q = New(), R = New();
			// 0xFFFFFFF0 fits in one 32-bit word. The quotient is compared with LEqual, and LToStr
			// of Q is shown if the comparison fails.
			M.LDivSh(L(A), 0xFFFFFFF0, Q, R);
			Assert.True(M.LEqual(L(A / 0xFFFFFFF0), Q), M.LToStr(Q));
		}

		[Fact]
		public void GCDGivesTheInverse()
		{
			BigInteger A = BigInteger.Parse("170141183460469231731687303715884105727"), X = BigInteger.Parse("123456789012345678901234567");
			TLInt G = New(), D = New();
			M.LGCD(L(X), L(A), ref G, ref D);
			Assert.Equal(BigInteger.One, B(G));
			// G = 1 means X and A share no factor, and D must then be X's inverse: X * D leaves
			// remainder 1 modulo A.
			Assert.Equal(BigInteger.One, (X * B(D)) % A);
		}

		[Theory]
		[InlineData("4294967311", true)]
		[InlineData("170141183460469231731687303715884105727", true)]
		[InlineData("18446744073709551617", false)]
		[InlineData("3825123056546413051", false)]
		[InlineData("4294967291", true)]
		public void PrimalityMatchesKnownNumbers(string Number, bool Prime)
		{
			// Both primality routines must give the expected answer for the same number.
			Assert.Equal(Prime, M.LIsPrime(L(BigInteger.Parse(Number))));
			Assert.Equal(Prime, M.LIsPrimeEx(L(BigInteger.Parse(Number))));
		}

		[Theory]
		[InlineData(4, true)]
		[InlineData(3, false)]
		public void GeneratedPrimesHaveTheirSizeAndPassFermat(int Digits, bool ForRSA)
		{
			TLInt P = New();
			M.LGenPrime(P, Digits, ForRSA);
			BigInteger V = B(P);
			// Digits counts 32-bit words, so 4 gives a 128-bit prime, and the bit length taken
			// from the logarithm must be 128.
			Assert.Equal(Digits * 32, (int)Math.Ceiling(BigInteger.Log(V + 1, 2)));
			if (ForRSA)
				Assert.True(V >> (Digits * 32 - 2) == 3);
			// Fermat's check with small bases: a^(V-1) mod V is 1 whenever V is prime.
			foreach (int Base in new[] { 2, 3, 5, 7, 11, 13 })
				Assert.Equal(BigInteger.One, BigInteger.ModPow(Base, V - 1, V));
			// P is reused for 20 more generations, each of which must pass LIsPrimeEx.
			for (int I = 0; I < 20; I++)
			{
				M.LGenPrime(P, Digits, ForRSA);
				Assert.True(M.LIsPrimeEx(P), M.LToStr(P));
			}
		}

		// RFC 6229, 64-bit key 0102030405060708, keystream at offset 0
		[Fact]
		public void RC4RandomGeneratorKeyedByANumberGivesTheRC4Keystream()
		{
			TRC4RandomContext Ctx = default;
			// The number's bytes are the reverse of the key named above, so the expected key
			// stream comes out only if the number's least significant byte is taken first.
			M.LRC4Randomize(ref Ctx, L(BigInteger.Parse("0807060504030201", NumberStyles.HexNumber)));
			byte[] Stream = Enumerable.Range(0, 16).Select(I => M.LRC4RandomByte(ref Ctx)).ToArray();
			Assert.Equal("97ab8a1bf0afb96132f2f67258da15a8", string.Concat(Stream.Select(X => X.ToString("x2"))));
		}

		[Fact]
		public void BytesAreBigEndianBothWays()
		{
			byte[] Bytes = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };
			TLInt V = null;
			// Offset 1 and length 6 take bytes 01 to 06, so the first array element is skipped.
			SBUtils.__Global.PointerToLInt(ref V, Bytes, 1, 6);
			// The hex form is padded to 16 digits, a whole number of 32-bit words, and
			// LIntToPointer likewise gives 8 bytes with two leading zeros.
			Assert.Equal("0000010203040506", M.LToStr(V));
			byte[] Out = null;
			int Size = 0;
			SBUtils.__Global.LIntToPointer(V, ref Out, ref Size);
			Assert.Equal(8, Size);
			Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4, 5, 6 }, Out);
			Assert.Equal(Convert.ToBase64String(Out), M.LToBase64(V));
		}
	}
}
