/*
 * Implements ElGamal key generation, encryption, decryption, signing and verification on SBMath
 * large integers, with SBSSHMath's modular power for most exponentiations. Each routine fills
 * caller-supplied TLInt values, creates its temporaries with LCreate and releases them with
 * LDestroy before returning. Generate, Encrypt, Decrypt and Sign always return true; only Verify
 * returns a computed result.
 */
using SBMath;
namespace SBElgamal
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// P comes from LGenPrime with Bits / 32 as its size argument, for example 32 when Bits is
		/// 1024, and G is fixed at the single digit 2.
		/// </summary>
		public static bool Generate(int Bits, TLInt P, TLInt G, TLInt X, TLInt Y)
		{
			SBMath.__Global.LGenPrime(P, Bits / 32, false);
			
			TRC4RandomContext Context = new TRC4RandomContext();
			SBMath.__Global.LRC4Init(ref Context);
			G.Digits[0] = 2;
			G.Length = 1;
			SBMath.__Global.LRandom(ref Context, X, Bits / 8);
			// X is halved until it is no longer above P, then made odd so it is never zero.
			while (SBMath.__Global.LGreater(X, P))
				SBMath.__Global.LShr(ref X);
			
			X.Digits[0] = X.Digits[0] | 1;
			// Y receives G raised to X modulo P, the public half of the key pair.
			SBMath.__Global.LMModPower(G, X, P, ref Y);
			return true;
		}
		
		public static bool Encrypt(TLInt Src, TLInt P, TLInt G, TLInt Y, TLInt A, TLInt B)
		{
			TLInt R = default(TLInt);
			SBMath.__Global.LCreate(ref R);
			TLInt K = default(TLInt);
			SBMath.__Global.LCreate(ref K);
			TLInt T = default(TLInt);
			SBMath.__Global.LCreate(ref T);
			TLInt invK = default(TLInt);
			SBMath.__Global.LCreate(ref invK);
			TLInt one = default(TLInt);
			SBMath.__Global.LCreate(ref one);
			// K is redrawn until LGCD of K and T, which is P minus one, gives 1 as its first
			// output; each draw is halved until not above P and forced odd.
			do
			{
				SBMath.__Global.LGenerate(ref K, P.Length);
				while (SBMath.__Global.LGreater(K, P))
					SBMath.__Global.LShr(ref K);
				K.Digits[0] = K.Digits[0] | 1;
				SBMath.__Global.LSub(P, one, ref T);
				SBMath.__Global.LGCD(K, T, ref R, ref invK);
			}
			while (!(R.Length == 1 && R.Digits[0] == 1));
			// A = G^K mod P; R is reused to hold Y^K mod P, and B becomes R times Src modulo P.
			SBSSHMath.__Global.LSSHModPower(G, K, P, A);
			SBSSHMath.__Global.LSSHModPower(Y, K, P, R);
			SBMath.__Global.LMult(R, Src, ref T);
			SBMath.__Global.LModEx(T, P, ref B);
			SBMath.__Global.LDestroy(ref K);
			SBMath.__Global.LDestroy(ref R);
			SBMath.__Global.LDestroy(ref T);
			SBMath.__Global.LDestroy(ref invK);
			SBMath.__Global.LDestroy(ref one);
			return true;
		}
		
		public static bool Decrypt(TLInt P, TLInt G, TLInt X, TLInt A, TLInt B, TLInt Dest)
		{
			TLInt R = default(TLInt);
			SBMath.__Global.LCreate(ref R);
			TLInt T = default(TLInt);
			SBMath.__Global.LCreate(ref T);
			// The second output of LGCD on A and P is raised to X, and Dest is B times that power
			// modulo P; T is then reused as the product buffer.
			SBMath.__Global.LGCD(A, P, ref R, ref T);
			SBSSHMath.__Global.LSSHModPower(T, X, P, R);
			SBMath.__Global.LMult(B, R, ref T);
			SBMath.__Global.LModEx(T, P, ref Dest);
			SBMath.__Global.LDestroy(ref R);
			SBMath.__Global.LDestroy(ref T);
			return true;
		}
		
		public static bool Sign(TLInt Src, TLInt P, TLInt G, TLInt X, TLInt A, TLInt B)
		{
			TLInt R = default(TLInt);
			SBMath.__Global.LCreate(ref R);
			TLInt K = default(TLInt);
			SBMath.__Global.LCreate(ref K);
			TLInt T = default(TLInt);
			SBMath.__Global.LCreate(ref T);
			TLInt D = default(TLInt);
			SBMath.__Global.LCreate(ref D);
			TLInt XA = default(TLInt);
			SBMath.__Global.LCreate(ref XA);
			TLInt one = default(TLInt);
			SBMath.__Global.LCreate(ref one);
			// D, P minus one, is the modulus for all the signature arithmetic after A is formed.
			SBMath.__Global.LSub(P, one, ref D);
			do
			{
				SBMath.__Global.LGenerate(ref K, P.Length);
				while (SBMath.__Global.LGreater(K, P))
					SBMath.__Global.LShr(ref K);
				
				K.Digits[0] = K.Digits[0] | 1;
				// The loop ends once LGCD of K and D gives 1 first; its second output R later
				// multiplies the difference.
				SBMath.__Global.LGCD(K, D, ref T, ref R);
			}
			while (!(T.Length == 1 && T.Digits[0] == 1));
			SBSSHMath.__Global.LSSHModPower(G, K, P, A);
			SBMath.__Global.LMult(A, X, ref T);
			// XA is A times X reduced modulo D, so it is always below D.
			SBMath.__Global.LModEx(T, D, ref XA);
			
			// Adding D when Src is not above XA keeps T minus XA from going below zero. Example: D
			// 10, XA 7, Src 3 gives T 13 and difference 6.
			if (!SBMath.__Global.LGreater(Src, XA))
				SBMath.__Global.LAdd(Src, D, ref T);
			else
				SBMath.__Global.LCopy(ref T, Src);
			SBMath.__Global.LSub(T, XA, ref B);
			SBMath.__Global.LMult(B, R, ref T);
			// B = (T - XA) * R mod D, the second half of the signature.
			SBMath.__Global.LModEx(T, D, ref B);
			SBMath.__Global.LDestroy(ref K);
			SBMath.__Global.LDestroy(ref R);
			SBMath.__Global.LDestroy(ref T);
			SBMath.__Global.LDestroy(ref D);
			SBMath.__Global.LDestroy(ref XA);
			SBMath.__Global.LDestroy(ref one);
			return true;
		}
		
		public static bool Verify(TLInt Src, TLInt P, TLInt G, TLInt Y, TLInt A, TLInt B)
		{
			bool result;
			TLInt D = default(TLInt);
			SBMath.__Global.LCreate(ref D);
			TLInt R = default(TLInt);
			SBMath.__Global.LCreate(ref R);
			TLInt T = default(TLInt);
			SBMath.__Global.LCreate(ref T);
			// Checks Y^A * A^B mod P against G^Src mod P; D ends with the left side and R with the
			// right side.
			SBSSHMath.__Global.LSSHModPower(Y, A, P, D);
			SBSSHMath.__Global.LSSHModPower(A, B, P, R);
			SBMath.__Global.LMult(D, R, ref T);
			SBMath.__Global.LModEx(T, P, ref D);
			SBSSHMath.__Global.LSSHModPower(G, Src, P, R);
			result = SBMath.__Global.LEqual(R, D);
			SBMath.__Global.LDestroy(ref D);
			SBMath.__Global.LDestroy(ref R);
			SBMath.__Global.LDestroy(ref T);
			return result;
		}
	}
}
