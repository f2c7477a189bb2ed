/*
 * Computes A^E mod N for odd N: LSSHModPower derives N0 = −N⁻¹ mod 2^32 and RR = R² mod N, brings
 * A and One into Montgomery form with LMModMult, runs left-to-right square-and-multiply over E,
 * and LFromMont takes the result back out. Mont.N and Mont.N0 must be set before the first
 * LMModMult, and Ctx.bn[1] is scratch for LFromMont's final subtraction.
 */
using System;
using SBMath;

namespace SBSSHMath
{
    public partial class __Global
    {
        /// <summary>
        /// Montgomery reduction: Res = T * R^-1 mod N, R = 2^(32 * N.Length), N odd.
        /// </summary>
        internal static void LFromMont(SBMath.TLInt T, SBMath.TLInt Res, TSBModExpContextMont Mont, TSBModExpContext Ctx)
        {
            int i, j;
            int n = Mont.N.Length;
            uint[] r = new uint[2 * n + 2];
            // At most 2n digits of T are taken; r has two spare words for carries.
            Array.Copy(T.Digits, r, Math.Min(T.Length, 2 * n));
            for (i = 0; i < n; i++)
            {
                // m = r[i] * N0 mod 2^32; because N0 is −N⁻¹ mod 2^32, adding m * N at word i
                // makes word i zero, and the returned carry is rippled up from word i + n.
                uint c = LMulAddWords(r, Mont.N.Digits, n, unchecked(r[i] * Mont.N0), i);
                for (j = i + n; c != 0; j++)
                {
                    ulong s = (ulong)r[j] + c;
                    r[j] = (uint)s;
                    c = (uint)(s >> 32);
                }
            }
            // After n steps the low n words are zero, so the value divided by R is words n to 2n.
            Array.Copy(r, n, Res.Digits, 0, n + 1);
            Res.Length = n + 1;
            Res.Sign = true;
            SBMath.__Global.LTrim(ref Res);
            // One conditional subtraction brings a result in [N, 2N) below N.
            if (!SBMath.__Global.LGreater(Mont.N, Res))
            {
                SBMath.TLInt D = Ctx.bn[1];
                SBMath.__Global.LSub(Res, Mont.N, ref D);
                SBMath.__Global.LCopy(ref Res, D);
            }
        }

        /// <summary>
        /// Res = A^E mod N by Montgomery multiplication (N odd).
        /// </summary>
        public static void LSSHModPower(SBMath.TLInt A, SBMath.TLInt E, SBMath.TLInt N, SBMath.TLInt Res)
        {
            int i;
            TSBModExpContextMont Mont = new TSBModExpContextMont();
            TSBModExpContext Ctx = new TSBModExpContext();
            SBMath.TLInt X = null, One = null;
            LCreateExp(Mont);
            SBMath.__Global.LCreate(ref X);
            SBMath.__Global.LCreate(ref One);
            Ctx.bn = new SBMath.TLInt[2];
            SBMath.__Global.LCreate(ref Ctx.bn[0]);
            SBMath.__Global.LCreate(ref Ctx.bn[1]);
            try
            {
                SBMath.__Global.LCopy(ref Mont.N, N);
                uint Inv = 1;
                // Newton's iteration: 1 is N's inverse modulo 2 for odd N, and each step doubles
                // the correct low bits (2, 4, 8, 16, 32), so five steps reach 32.
                for (i = 0; i < 5; i++)
                    Inv = unchecked(Inv * (2 - N.Digits[0] * Inv));
                Mont.N0 = unchecked(0 - Inv);
                // RR = R^2 mod N
                Mont.Ri = N.Length * 32;
                for (i = 0; i < 2 * N.Length; i++)
                    X.Digits[i] = 0;
                X.Digits[2 * N.Length] = 1;
                X.Length = 2 * N.Length + 1;
                SBMath.__Global.LMod(X, N, ref Mont.RR);
                SBMath.__Global.LMod(A, N, ref X);
                LMModMult(X, Mont.RR, Mont, Ctx, X);
                LMModMult(One, Mont.RR, Mont, Ctx, Res);
                // From the top bit down: for E = 5 (binary 101) the steps give x, then x², then
                // x⁵, each kept in Montgomery form.
                for (i = (int)SBMath.__Global.LBitCount(E) - 1; i >= 0; i--)
                {
                    LMModMult(Res, Res, Mont, Ctx, Res);
                    if (((E.Digits[i >> 5] >> (i & 31)) & 1) != 0)
                        LMModMult(Res, X, Mont, Ctx, Res);
                }
                LFromMont(Res, Res, Mont, Ctx);
            }
            finally
            {
                LDestroyExp(Mont);
                SBMath.__Global.LDestroy(ref X);
                SBMath.__Global.LDestroy(ref One);
            }
        }
    }
}
