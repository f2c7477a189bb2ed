/*
 * Holds Montgomery modular-arithmetic helpers: setting up and releasing a context's big numbers, a
 * 32-bit multiply-add with carry, a multiply-accumulate over word arrays, and a modular product
 * that multiplies and then reduces through LFromMont.
 */
using System.Runtime.InteropServices;
using SBMath;
using SBUserAuth;

namespace SBSSHMath
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class __Global
    {
        internal static void LCreateExp(TSBModExpContextMont MontCtx)
        {
            // Resets Ri and Ni and creates RR and N, which are the two numbers LDestroyExp later
            // releases.
            MontCtx.Ri = 0;
            SBMath.__Global.LCreate(ref MontCtx.RR);
            SBMath.__Global.LCreate(ref MontCtx.N);
            MontCtx.Ni = null;
        }

        internal static void LDestroyExp(TSBModExpContextMont MontCtx)
        {
            SBMath.__Global.LDestroy(ref MontCtx.RR);
            SBMath.__Global.LDestroy(ref MontCtx.N);
        }

        internal static void LMulAdd(ref uint R, uint A, uint W, ref uint C)
        {
            unchecked
            {
                // The 64-bit sum cannot overflow, because (2^32-1)^2 plus two 32-bit terms is at
                // most 2^64-1. For example, A=0xFFFFFFFF, W=2 and R=C=0 give R=0xFFFFFFFE and C=1.
                ulong Temp = W * (ulong)A + R + C;
                R = (uint)(Temp & 0xffffffff);
                C = (uint)((Temp >> 32) & 0xffffffff);
            }
        }

        internal static uint LMulAddWords(uint[] rp, uint[] ap, int Num, uint W, [System.Runtime.InteropServices.DefaultParameterValueAttribute(0)] // ARpi
        int ARpi)
        {
            unchecked
            {
                uint Carry = 0;
                int ApIndex = 0;
                int RpIndex = ARpi;
                // Adds ap[k]*W into rp[ARpi+k] for k from 0 to Num-1, four words per pass,
                // carrying between words and returning the final carry. Num must be at least 1,
                // because one word is processed before the first count check.
                for (;;)
                {
                    LMulAdd(ref rp[RpIndex], ap[ApIndex], W, ref Carry);
                    Num--;
                    if (Num == 0) break;
                    LMulAdd(ref rp[RpIndex + 1], ap[ApIndex + 1], W, ref Carry);
                    Num--;
                    if (Num == 0) break;
                    LMulAdd(ref rp[RpIndex + 2], ap[ApIndex + 2], W, ref Carry);
                    Num--;
                    if (Num == 0) break;
                    LMulAdd(ref rp[RpIndex + 3], ap[ApIndex + 3], W, ref Carry);
                    Num--;
                    if (Num == 0) break;
                    ApIndex += 4;
                    RpIndex += 4;
                }
                return Carry;
            }
        }

        internal static bool LMModMult(
            SBMath.TLInt A, 
            SBMath.TLInt B, 
            TSBModExpContextMont Mont, 
            TSBModExpContext Ctx, 
            SBMath.TLInt Res)
        {
            // The product goes into the scratch number bn[0] of Ctx, overwriting its value; equal
            // operands use the squaring call.
            SBMath.TLInt T = Ctx.bn[0];
            if (SBMath.__Global.LEqual(A, B))
            {
                SBMath.__Global.LMult(A, A, ref T);
            }
            else
            {
                SBMath.__Global.LMult(A, B, ref T);
            }
            LFromMont(T, Res, Mont, Ctx);
            return true;
        }
    }
}
