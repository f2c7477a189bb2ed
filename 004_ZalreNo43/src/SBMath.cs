/*
 * Arbitrary-precision integers are stored as TLInt objects, each a little-endian array of 32-bit
 * limbs with a used-limb Length and a Sign flag that is true for non-negative values. Shifts,
 * signed addition and subtraction and schoolbook multiplication feed several remainder and
 * division routines. Those in turn feed several styles of modular exponentiation: recursive with
 * LMod, Barrett through LBM and LBMod, word-level Montgomery through LMMulN0 and LMMulN0Ex, and
 * bit-serial Montgomery, with the binary extended GCD supplying the inverses Montgomery needs.
 * Primality tests join trial division to Miller–Rabin rounds, and an RC4 generator yields random
 * limbs. Results go into caller-supplied objects; LSwap exchanges references, so a variable passed
 * by ref may name another object afterwards, and LCreate gives the value one.
 */
using System;
using System.Threading;

namespace SBMath
{
    public partial class __Global
    {
        /// <summary>
        /// Thread data slots for the three scratch integers LBMod reuses; the slots are allocated
        /// once, and each thread then stores its own TLInt objects in them.
        /// </summary>
        internal static LocalDataStoreSlot ss_Q1;
        internal static LocalDataStoreSlot ss_R1;
        internal static LocalDataStoreSlot ss_R2;
        /// <summary>
        /// Set by LBMod after it has allocated the three slots, so later calls reuse the slots
        /// instead of allocating new ones.
        /// </summary>
        internal static bool SlotsAllocated;
        /// <summary>
        /// Limb bound used by LBMul, which zeroes limbs up to this index in both operands and the
        /// product, and by LBMod as the limb limit for a full product; arrays passed there are
        /// written up to this many limbs.
        /// </summary>
        public const int MAXDIGIT = 768;
        /// <summary>
        /// Number of 32-bit random limbs LRC4Init generates as the key it hands to LRC4Randomize.
        /// </summary>
        public const int RandKeyLength = 2;
        internal const int SmallPrimesCount = 2048;

        /// <summary>
        /// Doubles the magnitude in place by shifting every limb left one bit; Sign is untouched.
        /// </summary>
        public static void LShl(ref TLInt Num)
        {
            // Clearing the spare limb above the top lets the loop shift a zero into it, so a bit
            // carried out of the top limb lands there; the array must have room for Length + 1
            // limbs.
            Num.Digits[Num.Length + 1 - 1] = 0;
            // Walking from the top down reads every limb before the one below it is changed; each
            // limb takes its own bits moved up one place plus the top bit of the limb below.
            for (var A = Num.Length + 1; A >= 2; A--)
            {
                Num.Digits[A - 1] = (Num.Digits[A - 1] << 1) + (Num.Digits[A - 1 - 1] >> 31);
            }

            Num.Digits[0] = Num.Digits[0] << 1;
            // At most one bit can spill over, so the length grows by at most one. Example: a
            // single limb 0x80000000 becomes limbs [0, 1] with length 2.
            if (Num.Digits[Num.Length + 1 - 1] != 0)
            {
                Num.Length = Num.Length + 1;
            }
        }
        /// <summary>
        /// Writes Src multiplied by 2^Bits into Dest, moving one bit of a copy of Src at a time;
        /// Src itself and Dest.Sign are left unchanged.
        /// </summary>
        public static void LShlNum(TLInt Src, TLInt Dest, Int32 Bits)
        {
            UInt32 A;
            TLInt B, C=default(TLInt);
            LCreate(ref C);
            LCopy(ref C,Src);
            B = Dest;
            // D counts the whole limbs of the shift and F the remaining bits; for Bits = 33, D = 1
            // and F = 1.
            var D = (UInt32)(Bits >> 5);
            var F = (UInt32)(Bits % 32);
            UInt32 H, I, K;
            // Dest needs room for the shifted value plus one carry limb, so M = D + Src.Length + 1
            // limbs are cleared before bits are ORed in.
            var M = D + (UInt32)(Src.Length) + 1;
            for (A = 1; A <= M; A++)
            {
                B.Digits[A - 1] = 0;
            }

            A = 0;
            // Each pass takes the low bit of C, which is bit A of Src, sets bit A + Bits of Dest,
            // then shifts C right; the loop ends when C reaches zero, so its cost grows with bit
            // count times limb count.
            while(true) {
                if (LNull(C))
                {
                    break;
                }

                H = C.Digits[0] & 1;
                I = ((A >> 5) + D) + 1;
                // When the in-limb bit position passes 31 it wraps into the next limb. Example:
                // Src = 1 and Bits = 33 give I = 2 and K = 1, so Dest.Digits[1] = 2, which is
                // 2^33.
                K = (A % 32) + F;
                if (K >= 32)
                {
                    K = K - 32;
                    I = I + 1;
                }

                B.Digits[I - 1] = B.Digits[I - 1] | (H << (Int32)(K));
                LShr(ref C);
                A = A + 1;
            }

            // Length is set to the widest possible result, and LTrim then drops the leading zero
            // limbs.
            B.Length = Src.Length + (Int32)(D) + 1;
            LTrim(ref B);
            LDestroy(ref C);
        }
        /// <summary>
        /// Halves the magnitude in place, dropping the low bit; Sign is untouched.
        /// </summary>
        public static void LShr(ref TLInt Num)
        {
            // Zeroing the limb above the top makes the top limb receive zero bits from above; the
            // array must have room for it.
            Num.Digits[Num.Length + 1 - 1] = 0;
            var B = Num.Length;
            for (var A = 1; A <= B; A++)
            {
                Num.Digits[A - 1] = (Num.Digits[A - 1] >> 1) | (Num.Digits[A + 1 - 1] << 31);
            }

            // A one-bit shift can empty only the top limb, so a single length check is enough.
            // Example: limbs [0, 1] become [0x80000000, 0] and the length drops to 1.
            if ((Num.Digits[Num.Length - 1] == 0) && (Num.Length > 1))
            {
                Num.Length = Num.Length - 1;
            }
        }
        /// <summary>
        /// Writes X shifted right by Bits into Res; X keeps its value but its spare limb above the
        /// top is cleared, and Res.Sign is untouched.
        /// </summary>
        public static void LShrNum(TLInt X, ref TLInt Res, UInt32 Bits)
        {
            X.Digits[(X.Length) + 1 - 1] = 0;
            UInt32 A;
            // B is the number of limbs left after dropping Bits / 32 whole limbs.
            var B = (UInt32)(X.Length - (Int32)(Bits >> 5));
            for (A = 1; (Int32)A <= (Int32)B; A++)
            {
                // C# masks shift counts to five bits for 32-bit operands, so both shifts and the
                // mask act on Bits mod 32; when Bits is a multiple of 32 the mask is zero and each
                // limb is copied unchanged. Example: Bits = 1 on [1, 1] gives [0x80000000, 0].
                Res.Digits[A - 1] = (UInt32)((X.Digits[A + (Bits >> 5) - 1] >> (Int32)(Bits)) | unchecked((UInt32)((X.Digits[(A + (Bits >> 5)) + 1 - 1] & ((1 << (Int32)(Bits)) - 1)) << (32 - (Int32)(Bits & 31)))));
            }

            Res.Length = (Int32)(X.Length - (Bits / 32));
            // Leading zero limbs are stripped, keeping at least one; in the example the length
            // falls to 1, giving 2^31.
            while(true) {
                if (!((Res.Digits[Res.Length - 1] == 0) && (Res.Length > 1)))
                {
                    break;
                }

                Res.Length = Res.Length - 1;
            }
        }
        /// <summary>
        /// Multiplies A in place by 2^(32·N) by moving every limb up N places and zero-filling the
        /// bottom; the array needs room for Length + N limbs.
        /// </summary>
        public static void LShiftLeft(ref TLInt A, UInt32 N)
        {
            UInt32 I;
            // Copying from the top limb down keeps source limbs from being overwritten before they
            // move. Example: [5] with N = 2 becomes [0, 0, 5].
            for (I = (UInt32)(A.Length); I >= 1; I--)
            {
                A.Digits[N + I - 1] = A.Digits[I - 1];
            }

            for (I = 1; I <= N; I++)
            {
                A.Digits[I - 1] = 0;
            }

            A.Length = A.Length + (Int32)(N);
        }
        /// <summary>
        /// Adds signed A and B into C; mixed signs are handed to LSub as a magnitude subtraction,
        /// and like signs are added limb by limb with a carry.
        /// </summary>
        public static void LAdd(TLInt A, TLInt B, ref TLInt C)
        {
            var Positive = true;
            // For A + (−|B|), B is made positive so LSub computes A − |B|, then B's sign is
            // restored; when B and C are the same object, C already carries the sign LSub set and
            // must keep it.
            if ((!B.Sign) && (A.Sign == Positive))
            {
                B.Sign = true;
                LSub(A, B, ref C);
                if ((object)B != (object)C)
                {
                    B.Sign = false;
                }
            }
            else if ((!A.Sign) && (B.Sign == Positive))
            {
                // The mirror case (−|A|) + B is computed as B − |A|, with the same rule for
                // restoring A's sign.
                A.Sign = true;
                LSub(B, A, ref C);
                if ((object)A != (object)C)
                {
                    A.Sign = false;
                }
            }
            else
            {
                var I = default(Int32);
                var J = default(Int32);
                ulong Tmp64;
                // tmpC refers to the same object as C, so the sum is written straight into the
                // caller's integer.
                var tmpC = C;
                // The limb loops expect A to be the longer operand, so a shorter A is handled by
                // calling again with the operands swapped.
                if (A.Length < B.Length)
                {

                    LAdd(B, A, ref tmpC);
                }
                else
                {
                    J = 0;
                    tmpC.Sign = true;
                    var CountB = B.Length;
                    // Each limb sum fits in 64 bits, and anything above 0xFFFFFFFF is a carry of
                    // one. Limbs are read before the same index of C is written, so C may be A or
                    // B, as in LInc.
                    for (I = 1; I <= CountB; I++)
                    {
                        Tmp64 = (ulong)A.Digits[I - 1] + B.Digits[I - 1] + (UInt32)(J);
                        if (Tmp64 > 0xFFFFFFFF)
                        {
                            Tmp64 = Tmp64 - 0x100000000;
                            J = 1;
                        }
                        else
                        {
                            J = 0;
                        }

                        tmpC.Digits[I - 1] = (UInt32)Tmp64;
                    }

                    var CountA = A.Length;
                    // Limbs of A above B's length only absorb the running carry.
                    for (I = B.Length + 1; I <= CountA; I++)
                    {
                        Tmp64 = (ulong)A.Digits[I - 1] + (UInt32)(J);
                        if (Tmp64 > 0xFFFFFFFF)
                        {
                            Tmp64 = Tmp64 - 0x100000000;
                            J = 1;
                        }
                        else
                        {
                            J = 0;
                        }

                        tmpC.Digits[I - 1] = (UInt32)Tmp64;
                    }

                    // A leftover carry becomes a new top limb. Example: [0xFFFFFFFF] + [1] gives
                    // limbs [0, 1] with length 2.
                    if (J > 0)
                    {
                        tmpC.Digits[(A.Length) + 1 - 1] = 1;
                        tmpC.Length = A.Length + 1;
                    }
                    else
                    {
                        tmpC.Length = A.Length;
                    }

                    // Two negative operands give the negated sum of their magnitudes.
                    if ((!A.Sign) && (!B.Sign))
                    {
                        tmpC.Sign = false;
                    }
                }
            }
        }
        /// <summary>
        /// Computes C = A − B for signed values by turning every sign case into a magnitude
        /// addition or into subtracting a smaller magnitude from a larger one.
        /// </summary>
        public static void LSub(TLInt A, TLInt B, ref TLInt C)
        {
            var Positive = true;
            // −|A| − B equals −(|A| + B): the magnitudes are added with A made positive, A is
            // restored, and the result is marked negative.
            if ((!A.Sign) && (B.Sign == Positive))
            {
                A.Sign = true;
                LAdd(A, B, ref C);
                A.Sign = false;
                C.Sign = false;
                return;
            }

            // A − (−|B|) equals A + |B|, which is never negative.
            if ((!B.Sign) && (A.Sign == Positive))
            {
                B.Sign = true;
                LAdd(A, B, ref C);
                B.Sign = false;
                C.Sign = true;
                return;
            }

            // −|A| − (−|B|) equals |B| − |A|, so the operands are swapped with both made positive;
            // as in LAdd, an operand that is also C keeps the sign the call gave it.
            if ((!B.Sign) && (!A.Sign))
            {
                A.Sign = true;
                B.Sign = true;
                LSub(B, A, ref C);
                if ((object)B != (object)C)
                {
                    B.Sign = false;
                }

                if ((object)A != (object)C)
                {
                    A.Sign = false;
                }

                return;
            }
            UInt32 I;
            ulong J, Tmp64;
            UInt32 TmpDest;
            TLInt TmpC;
            // When B's magnitude is larger, B − A is computed and negated, so the limb loop below
            // always subtracts the smaller magnitude from the larger.
            if (LGreater(B, A) && (!LEqual(B, A)))
            {
                TmpC = C;
                LSub(B, A, ref TmpC);
                TmpC.Sign = false;
            }

            else
            {
                TmpC = C;

                J = 0;
                var Count = A.Length;
                // Limbs of B past its length count as zero; when A's limb is below the subtrahend
                // plus borrow, 2^32 is added back and a borrow of one moves up. Example: [0, 1] −
                // [1] gives [0xFFFFFFFF, 0], trimmed to one limb.
                for (I = 1; I <= Count; I++)
                {
                    if (I > B.Length)
                    {
                        TmpDest = 0;
                    }

                    else
                    {
                        TmpDest = B.Digits[I - 1];
                    }

                    Tmp64 = A.Digits[I - 1] - (ulong)TmpDest - J;
                    if (A.Digits[I - 1] < (TmpDest + J))
                    {
                        TmpC.Digits[I - 1] = (UInt32)(Tmp64 + 0x100000000);
                        J = 1;
                    }
                    else
                    {
                        TmpC.Digits[I - 1] = (UInt32)Tmp64;
                        J = 0;
                    }
                }

                // A difference can lose several top limbs, so the length is trimmed in a loop
                // while keeping at least one limb.
                TmpC.Length = A.Length;
                while (true)
                {
                    if (!((TmpC.Digits[TmpC.Length - 1] == 0) && (TmpC.Length > 1)))
                    {
                        break;
                    }

                    TmpC.Length = TmpC.Length - 1;
                }

                TmpC.Sign = true;
            }

            if ((!A.Sign) && (!B.Sign))
            {
                TmpC.Sign = !TmpC.Sign;
            }
        }
        /// <summary>
        /// Subtracts one in place: LCreate gives a fresh integer with value one, and LSub may write
        /// into A because it reads each limb before writing it.
        /// </summary>
        public static void LDec(ref TLInt A)
        {
            var B = default(TLInt);
            LCreate(ref B);
            LSub(A, B, ref A);
            LDestroy(ref B);
        }
        /// <summary>
        /// Adds one in place, using the value one that LCreate gives.
        /// </summary>
        public static void LInc(ref TLInt A)
        {
            var B = default(TLInt);
            LCreate(ref B);
            LAdd(A, B, ref A);
            LDestroy(ref B);
        }
        /// <summary>
        /// Multiplies A by the single limb B into Res; Res.Sign is left as it was.
        /// </summary>
        public static void LMultSh(TLInt A, UInt32 B, ref TLInt Res)
        {
            UInt32 I;
            var J = (UInt32)(0);
            var Count = A.Length;
            for (I = 1; I <= Count; I++)
            {
                // A limb times a limb plus a carry is at most (2^32 − 1)^2 + 2^32 − 1 = 2^64 −
                // 2^32, so it fits a ulong, and its high half becomes the next carry.
                var Tmp64 = A.Digits[I - 1] * (ulong)B + J;
                if ((Tmp64 > 0xFFFFFFFF) || (Tmp64 < 0))
                {
                    J = (UInt32)(Tmp64 >> 32);
                    Tmp64 = Tmp64 & 0xFFFFFFFF;
                }
                else
                {
                    J = 0;
                }

                Res.Digits[I - 1] = (UInt32)Tmp64;
            }

            // A final carry adds one limb.
            if (J != 0)
            {
                Res.Digits[(A.Length) + 1 - 1] = J;
                Res.Length = (A.Length) + 1;
            }
            else
            {
                Res.Length = A.Length;
            }

            // Leading zero limbs are trimmed; multiplying by B = 0 leaves a single zero limb.
            I = (UInt32)(Res.Length);
            while(true) {
                if (!((Res.Digits[I - 1] == 0) && (I > 1)))
                {
                    break;
                }

                I = I - 1;
            }

            Res.Length = (Int32)(I);
        }
        /// <summary>
        /// Schoolbook product: for each limb of the shorter operand the longer one is multiplied by
        /// it, shifted up by its position and added to a running sum; the sign is the XOR of the
        /// operand signs. Res is zeroed before the inputs are read, so it must be an object other
        /// than A and B.
        /// </summary>
        public static void LMult(TLInt A, TLInt B, ref TLInt Res)
        {
            var Positive = true;
            // A zero factor gives zero at once, with nothing allocated.
            if (LNull(A) || LNull(B))
            {
                LZero(ref Res);
                return;
            }
            TLInt Q, T, R=default(TLInt);
            // The larger magnitude goes first so the outer loop runs over the fewer limbs of B.
            if (LGreater(B, A) && (!LEqual(A, B)))
            {
                Q = Res;
                LMult(B, A, ref Q);
                Res = Q;
            }
            else
            {
                Q = Res;
                T = new TLInt();
                LCreate(ref R);
                var OrigR = R;
                LZero(ref Q);
                LZero(ref T);
                LZero(ref R);
                var Count = B.Length;
                // Q and R alternate as running sum and scratch: R = Q + T, then the two references
                // are swapped, so no pass copies limbs.
                for (var I = 1; I <= Count; I++)
                {
                    LMultSh(A, B.Digits[I - 1], ref T);
                    LShiftLeft(ref T, (UInt32)(I - 1));
                    LAdd(Q, T, ref R);
                    LSwap(ref Q, ref R);
                }

                Res = Q;
                // After an odd number of swaps Q holds the scratch object and R the caller's; the
                // sum is copied back and swapped again, so Res always ends on the caller's object
                // holding the product.
                if ((object)OrigR != (object)R)
                {
                    LCopy(ref R, Q);
                    LSwap(ref R, ref Q);
                    Res = Q;
                }
                LDestroy(ref R);
            }

            // Differing signs give a negative product, equal signs a non-negative one.
            if ((A.Sign ^ B.Sign) == Positive)
            {
                Q.Sign = false;
            }
            else
            {
                Q.Sign = true;
            }

            LTrim(ref Q);
        }
        /// <summary>
        /// Remainder of A's magnitude by one limb B, worked from the top limb down with the running
        /// remainder in the high half of a 64-bit value and the next limb in the low half. Example:
        /// A = [5, 1], which is 2^32 + 5, with B = 3: the top limb leaves 1, then (2^32 + 5) mod 3
        /// = 0. B = 0 throws DivideByZeroException.
        /// </summary>
        public static void LModSh(TLInt A, UInt32 B, ref UInt32 Res)
        {
            var I = A.Length;
            var Tmp64 = (ulong)A.Digits[I - 1];
            Res = 0;
            while(true) {
                SetHighInt(ref Tmp64, (UInt32)(Tmp64 % B));
                I = I - 1;
                if (!(I > 0))
                {
                    break;
                }

                SetLowInt(ref Tmp64, A.Digits[I - 1]);
            }

            Res = GetHighInt(Tmp64);
        }
        /// <summary>
        /// Remainder of X by N using Fibonacci multiples of N: the first loop climbs pairs (N, 2N),
        /// (2N, 3N), (3N, 5N) until the larger reaches Res, and the second walks back down,
        /// subtracting each smaller multiple at most once. Magnitudes are compared, and Res keeps
        /// X's sign.
        /// </summary>
        public static void LMod(TLInt X, TLInt N, ref TLInt Res)
        {
            var Tx = default(TLInt);
            LCreate(ref Tx);
            var T1 = default(TLInt);
            LCreate(ref T1);
            var T2 = default(TLInt);
            LCreate(ref T2);
            LCopy(ref Tx, N);
            // When X is already below N, this copy is the remainder and both loops are skipped.
            LCopy(ref Res, X);
            if (LGreater(Res, N) || LEqual(Res, N))
            {
                LCopy(ref T1, Tx);
                // Tx and T1 hold consecutive Fibonacci multiples; each pass adds them and keeps
                // the two largest. Example: X = 10, N = 3 stops with Tx = 9 and T1 = 15.
                while(true) {
                    LSwap(ref T1, ref Tx);
                    LAdd(T1, Tx, ref T2);
                    LSwap(ref T2, ref T1);
                    if (!LGreater(Res, T1))
                    {
                        break;
                    }
                }

                // Each step subtracts Tx once if Res is larger, zeroes Res on equality, then moves
                // the pair one Fibonacci place down. Since Res never exceeds T1, one subtraction
                // per level keeps that bound; in the example Res becomes 10 − 9 = 1 and no later
                // multiple fits.
                while(true) {
                    if (LGreater(Res, Tx))
                    {
                        LSub(Res, Tx, ref T2);
                        LSwap(ref T2, ref Res);
                    }

                    else if (LEqual(Res, Tx))
                    {
                        LZero(ref Res);
                    }

                    LSwap(ref Tx, ref T1);
                    LSub(Tx, T1, ref T2);
                    LSwap(ref T2, ref Tx);
                    // The walk ends after the smaller multiple has reached zero, at the step that
                    // leaves Tx = N above T1 = 0.
                    if (LGreater(Tx, T1))
                    {
                        break;
                    }
                }
            }

            LDestroy(ref Tx);
            LDestroy(ref T1);
            LDestroy(ref T2);
        }
        /// <summary>
        /// Long division keeping only the remainder: each bit of X, from the top, is shifted into
        /// Res, and N is subtracted whenever Res reaches it. Res is below N before the shift and so
        /// below 2N after it, so one subtraction is enough; a zero X leaves Res zero.
        /// </summary>
        public static void LModEx(TLInt X, TLInt N, ref TLInt Res)
        {
            Int32 I, L;
            var T = default(TLInt);
            LCreate(ref T);
            LZero(ref Res);
            L = (Int32)(LBitCount(X));
            for (I = L; I >= 1; I--)
            {
                LShl(ref Res);
                Res.Digits[0] = Res.Digits[0] | (UInt32)LGetBit(X, (UInt32)I);
                if (LGreater(Res, N))
                {
                    LSub(Res, N, ref T);
                    LCopy(ref Res, T);
                }

                else if (LEqual(Res, N))
                {
                    LZero(ref Res);
                }
            }

            LDestroy(ref T);
        }
        /// <summary>
        /// Divides A by one limb B, writing the quotient into Q and the one-limb remainder into R,
        /// with the running remainder carried in the high half of each 64-bit dividend.
        /// </summary>
        public static void LDivSh(TLInt A, UInt32 B, TLInt Q, TLInt R)
        {
            Q.Length = A.Length;

            ulong J = 0;
            for (Int32 I = A.Length; I >= 1; I--)
            {
                var Tmp64 = (ulong)A.Digits[I - 1];
                SetHighInt(ref Tmp64, (UInt32)(J));
                Q.Digits[I - 1] = (UInt32)(Tmp64 / B);
                J = Tmp64 % B;
            }

            // B fits in one limb, so the quotient is at most one limb shorter than A and only its
            // top limb needs checking.
            if ((Q.Digits[Q.Length - 1] == 0) && (Q.Length > 1))
            {
                Q.Length = Q.Length - 1;
            }

            R.Digits[0] = (UInt32)(J);
            R.Length = 1;
        }
        public static void LDiv(TLInt A, TLInt B, ref TLInt C, ref TLInt D)
        {
            Int32 I;
            UInt32 J, K;
            var Q = C;
            TLInt R = D, T = default(TLInt), U = default(TLInt);
            LCreate(ref T);
            LCreate(ref U);
            LZero(ref Q);
            LCopy(ref R, A);
            I = (Int32)(LBitCount(A) - LBitCount(B));
            if (I < 0)
            {
                I = 0;
            }

            K = (UInt32)((I >> 5) + 1);
            var Count = K;
            for (J = 1; J <= Count; J++)
            {
                Q.Digits[J - 1] = 0;
            }

            J = (UInt32)(1 << (I % 32));
            Q.Length = (I >> 5) + 1;
            // Example: A = 13, B = 3 gives I = 2; 12 fits, leaving 1 and setting bit 2, then
            // neither 6 nor 3 fits, so the quotient is 4 and the remainder 1.
            while(true) { 
                if (I < 0)
                {
                    break;
                }

                LShlNum(B, T, I);
                if (LGreater(R, T) || LEqual(R, T))
                {
                    Q.Digits[K - 1] = Q.Digits[K - 1] | J;
                    LSub(R, T, ref U);
                    LSwap(ref U, ref R);
                }

                // Moving the mask past bit 0 of a limb wraps it to bit 31 of the limb below.
                J = J >> 1;
                if (J == 0)
                {
                    J = 0x80000000;
                    K = K - 1;
                }

                I = I - 1;
            }

            // The swaps may leave the remainder in the scratch object U, so the caller's D is
            // pointed at that object.
            if ((object)D != (object)R)
            {
                D = R;
            }

            LDestroy(ref T);
            LDestroy(ref U);
        }
        /// <summary>
        /// Computes A^E mod N recursively from the exponent's upper part: an even E squares
        /// A^(E/2), an odd E squares A^((E−1)/2) and multiplies by A, reducing each product with
        /// LMod. Recursion depth equals E's bit length, and E keeps its value because it is copied
        /// first.
        /// </summary>
        public static void LModPower(TLInt A, TLInt E, TLInt N, ref TLInt Res)
        {
            var B = default(TLInt);
            LCreate(ref B);
            var T = default(TLInt);
            LCreate(ref T);
            // Exponent one is the base case, giving A mod N. Example: E = 5 recurses on 2 and then
            // 1, producing A, A^2, A^4 and finally A^4·A.
            if ((E.Length == 1) && (E.Digits[0] == 1))
            {
                LMod(A, N, ref Res);
                LDestroy(ref B);
                LDestroy(ref T);
                return;
            }
            var ECopy = default(TLInt);
            LCreate(ref ECopy);
            var R = default(TLInt);
            LCreate(ref R);
            LCopy(ref ECopy, E);
            if (LEven(ECopy))
            {
                LShr(ref ECopy);
                LModPower(A, ECopy, N, ref B);
                LMult(B, B, ref R);
                LMod(R, N, ref Res);
            }

            else
            {
                LDec(ref ECopy);
                LShr(ref ECopy);
                LModPower(A, ECopy, N, ref B);
                LMult(B, B, ref T);
                LMod(T, N, ref R);
                LMult(R, A, ref B);
                LMod(B, N, ref Res);
            }

            LDestroy(ref ECopy);
            LDestroy(ref B);
            LDestroy(ref T);
            LDestroy(ref R);
        }
        /// <summary>
        /// Bit-serial Montgomery multiplication of A by B modulo N, with the divided-out power of
        /// two added back at the end, so Res is A·B mod N. Adding N whenever the accumulator is odd
        /// makes every halving exact, which needs N to be odd.
        /// </summary>
        public static void LMontgomery(TLInt A, TLInt B, TLInt N, ref TLInt Res)
        {
            var A1 = default(TLInt);
            LCreate(ref A1);
            var T = default(TLInt);
            LCreate(ref T);
            var A2 = default(TLInt);
            LCreate(ref A2);
            LCopy(ref T, A);
            LZero(ref A1);
            Int32 I = 0;
            while(true) {
                if (LNull(T))
                {
                    break;
                }

                I = I + 1;
                if (T.Digits[0] % 2 == 1)
                {
                    LAdd(A1, B, ref A2);
                    LSwap(ref A2, ref A1);
                }

                if (A1.Digits[0] % 2 == 1)
                {
                    LAdd(A1, N, ref A2);
                    LSwap(ref A2, ref A1);
                }

                LShr(ref A1);
                LShr(ref T);
            }

            if (LGreater(A1, N))
            {
                LSub(A1, N, ref A2);
                LSwap(ref A1, ref A2);
            }

            LMod(A1, N, ref Res);
            var Count = I;
            for (I = 1; I <= Count; I++)
            {
                LShl(ref Res);
                if (LGreater(Res, N))
                {
                    LSub(Res, N, ref A2);
                    LSwap(ref Res, ref A2);
                }
            }

            LDestroy(ref A2);
            LDestroy(ref T);
            LDestroy(ref A1);
        }
        /// <summary>
        /// Binary extended GCD with B first: C receives gcd(A, B) and D a non-negative Y with Y·B
        /// congruent to the gcd modulo A, so when the gcd is one D is the inverse of B modulo A. A
        /// and B are copied first and keep their values.
        /// </summary>
        public static void LGCD(TLInt B, TLInt A, ref TLInt C, ref TLInt D)
        {
            TLInt T1 = default(TLInt), T2 = default(TLInt), Tmp = default(TLInt);
            TLInt XP = default(TLInt), YP = default(TLInt), TX = default(TLInt), TY = default(TLInt);
            TLInt X = default(TLInt), Y, G, GP = default(TLInt), YR = default(TLInt);
            LCreate(ref XP);
            LCreate(ref YP);
            LCreate(ref T1);
            LCreate(ref T2);
            LCreate(ref TX);
            LCreate(ref TY);
            LCreate(ref X);
            LCreate(ref Tmp);
            LCreate(ref GP);
            LCreate(ref YR);
            Y = YR;
            LCopy(ref XP, A);
            LCopy(ref YP, B);
            G = GP;
            G.Length = 1;
            G.Digits[0] = 1;
            // Common factors of two are divided out of both numbers and collected in G.
            while(true) {
                if (!(LEven(XP) && LEven(YP)))
                {
                    break;
                }

                LShr(ref XP);
                LShr(ref YP);
                LShl(ref G);
            }

            // From here T1 = TX·XP + TY·YP and T2 = X·XP + Y·YP hold throughout, starting from
            // (TX, TY) = (1, 0), since LCreate gives one, and (X, Y) = (0, 1).
            LCopy(ref T1, XP);
            LCopy(ref T2, YP);
            LZero(ref TY);
            LZero(ref X);
            Y.Length = 1;
            Y.Digits[0] = 1;
            while(true) {
                // To halve T1 and keep its identity, TX and TY are halved directly when both are
                // even; otherwise YP is added to TX and XP taken from TY, which leaves TX·XP +
                // TY·YP unchanged, before halving.
                if (LEven(T1))
                {
                    LShr(ref T1);
                    if (LEven(TX) && LEven(TY))
                    {
                        LShr(ref TX);
                        LShr(ref TY);
                    }
                    else
                    {
                        LAdd(TX, YP, ref Tmp);
                        LSwap(ref TX, ref Tmp);
                        LShr(ref TX);
                        LSub(TY, XP, ref Tmp);
                        LSwap(ref TY, ref Tmp);
                        LShr(ref TY);
                    }
                }

                else
                {
                    // T2 is halved the same way until it is odd, with X and Y adjusted alongside.
                    while(true) {
                        if (!LEven(T2))
                        {
                            break;
                        }

                        LShr(ref T2);
                        if (LEven(X) && LEven(Y))
                        {
                            LShr(ref X);
                            LShr(ref Y);
                        }

                        else
                        {
                            LAdd(X, YP, ref Tmp);
                            LSwap(ref X, ref Tmp);
                            LShr(ref X);
                            LSub(Y, XP, ref Tmp);
                            LSwap(ref Y, ref Tmp);
                            LShr(ref Y);
                        }
                    }

                    // The larger of T1 and T2 becomes their difference and its coefficient pair
                    // the difference of the pairs, which keeps both identities.
                    if (LGreater(T1, T2) || LEqual(T1, T2))
                    {
                        LSub(T1, T2, ref T1);
                        LSub(TX, X, ref Tmp);
                        LSwap(ref TX, ref Tmp);
                        LSub(TY, Y, ref Tmp);
                        LSwap(ref TY, ref Tmp);
                    }
                    else
                    {
                        LSub(T2, T1, ref T2);
                        LSub(X, TX, ref Tmp);
                        LSwap(ref X, ref Tmp);
                        LSub(Y, TY, ref Tmp);
                        LSwap(ref Y, ref Tmp);
                    }

                    // When T1 reaches zero, T2 is the odd part of the gcd and X, Y its
                    // coefficients.
                    if (LNull(T1))
                    {
                        break;
                    }
                }
            }

            // The gcd is G·T2; the swap may leave it in Tmp's object, so GP is pointed at it
            // before the copy to C.
            LMult(G, T2, ref Tmp);
            LSwap(ref G, ref Tmp);
            if ((object)G != (object)GP)
            {
                GP = G;
            }

            // Y may be negative; adding A until it is not keeps Y·B congruent to the gcd modulo A.
            while(true) {
                if (!(Y.Sign == false))
                {
                    break;
                }
                LAdd(Y, A, ref Tmp);
                LSwap(ref Tmp, ref Y);
            }
            if ((object)Y != (object)YR)
            {
                YR = Y;
            }

            LCopy(ref C, GP);
            LCopy(ref D, YR);
        }
        /// <summary>
        /// Exchanges the two references only, so no limbs are copied; callers ping-pong buffers
        /// with it, and a variable passed by ref may afterwards name a different object.
        /// </summary>
        public static void LSwap(ref TLInt A, ref TLInt B)
        {
            TLInt T;
            T = A;
            A = B;
            B = T;
        }
        /// <summary>
        /// Bit length of A's magnitude, found by shifting a copy right until it is zero, one LShr
        /// per bit; zero gives 0 and 5 gives 3.
        /// </summary>
        public static UInt32 LBitCount(TLInt A)
        {
            var T = default(TLInt);
            LCreate(ref T);
            var I = 0;
            LCopy(ref T, A);
            while(true) {
                if (LNull(T))
                {
                    break;
                }

                LShr(ref T);
                I = I + 1;
            }

            LDestroy(ref T);
            var Result = (UInt32)I;
            return Result;
        }
        /// <summary>
        /// Tests bit n counting from 0 at the lowest bit, unlike LGetBit, which counts from 1; a
        /// negative n gives false. Example: n = 33 reads bit 1 of limb 1. There is no check against
        /// Length.
        /// </summary>
        public static bool LBitSet(TLInt A, Int32 n)
        {
            Int32 I, J;
            bool Result;
            if (n < 0)
            {
                Result = false;
            }
            else
            {
                I = n / 32;
                J = n % 32;
                Result = (A.Digits[I + 1 - 1] & (1 << J)) != 0;
            }

            return Result;
        }
        /// <summary>
        /// Compares magnitudes only, ignoring Sign, and returns false on equality; deciding by
        /// length first needs both values trimmed of leading zero limbs.
        /// </summary>
        public static bool LGreater(TLInt A, TLInt B)
        {
            int I;
            var Result = false;
            if (A.Length > B.Length)
            {
                Result = true;
            }
            else if (A.Length < B.Length)
            {
                Result = false;
            }
            else
            {
                var Low = 1;

                // With equal lengths the first differing limb from the top decides.
                for (I = A.Length; I >= Low; I--)
                {
                    if (A.Digits[I - 1] == B.Digits[I - 1])
                    {
                        continue;
                    }

                    if (A.Digits[I - 1] < B.Digits[I - 1])
                    {
                        Result = false;
                    }
                    else
                    {
                        Result = true;
                    }

                    break;
                }
            }

            return Result;
        }
        /// <summary>
        /// Equality of signed values: lengths must match, and differing signs make the values
        /// unequal unless both are zero, so +0 equals −0.
        /// </summary>
        public static bool LEqual(TLInt A, TLInt B)
        {
            var Positive = true;
            Int32 I;
            bool Result;
            if (A.Length != B.Length)
            {
                Result = false;
            }
            else if (((A.Sign ^ B.Sign) == Positive) && ((!LNull(A)) || (!LNull(B))))
            {
                Result = false;
            }
            else
            {
                Result = true;
                var Count = A.Length;
                for (I = 1; I <= Count; I++)
                {
                    if (A.Digits[I - 1] != B.Digits[I - 1])
                    {
                        Result = false;
                        break;
                    }
                }
            }

            return Result;
        }
        /// <summary>
        /// Parity from the lowest limb; the sign does not matter and zero counts as even.
        /// </summary>
        public static bool LEven(TLInt A)
        {
            bool Result;
            if ((A.Digits[0] % 2) == 0)
            {
                Result = true;
            }

            else
            {
                Result = false;
            }

            return Result;
        }
        /// <summary>
        /// Zero test: a length below one or a single zero limb; a zero with extra untrimmed zero
        /// limbs does not count.
        /// </summary>
        public static bool LNull(TLInt A)
        {
            bool Result;
            if (((A.Length < 1) || ((A.Length == 1) && (A.Digits[0] == 0))))
            {
                Result = true;
            }

            else
            {
                Result = false;
            }

            return Result;
        }
        /// <summary>
        /// Copies A's used limbs, length and sign into the existing object P; P's array must be
        /// large enough, and its limbs above the new length are left as they were.
        /// </summary>
        public static void LCopy(ref TLInt P, TLInt A)
        {
            int I;
            var Count = A.Length;
            for (I = 1; I <= Count; I++)
            {
                P.Digits[I - 1] = A.Digits[I - 1];
            }

            P.Length = A.Length;
            P.Sign = A.Sign;
        }
        /// <summary>
        /// Sets the value to a single zero limb; Sign is not changed.
        /// </summary>
        public static void LZero(ref TLInt A)
        {
            A.Digits[0] = 0;
            A.Length = 1;
        }
        /// <summary>
        /// Hexadecimal text from the top limb down, each limb converted by DecToHex, with a leading
        /// '-' when Sign is false.
        /// </summary>
        public static string LToStr(TLInt A)
        {
            int I;
            var Result = "";
            if (!A.Sign)
            {
                Result = "-";
            }

            var Low = 1;
            for (I = A.Length; I >= Low; I--)
            {
                Result = Result + DecToHex(A.Digits[I - 1]);
            }

            return Result;
        }
        /// <summary>
        /// Base64 text of A's bytes: the byte buffer is sized at four bytes per limb, LIntToPointer
        /// reports through L how many it used, and the array is cut to that count.
        /// </summary>
        public static string LToBase64(TLInt A)
        {
            int L;
            L = A.Length * 4;
            var Res = new byte[L];
            SBUtils.__Global.LIntToPointer(A, ref Res, ref L);
            SBUtils.__Global.SetLength(ref Res, L);
            byte[] Encoded = null;
            Int32 EncodedLen = 0;
            // The encoder is called first with no buffer to learn EncodedLen, then again into a
            // buffer of that size.
            SBUtils.__Global.Base64Encode(Res, ref Encoded, ref EncodedLen, false);
            Encoded = new byte[EncodedLen];
            SBUtils.__Global.Base64Encode(Res, ref Encoded, ref EncodedLen, false);
            SBUtils.__Global.SetLength(ref Encoded, EncodedLen);
            var Result = SBUtils.__Global.StringOfBytes(Encoded);
            return Result;
        }
        /// <summary>
        /// Fills the low Len limbs of R from SBRndGenerate and marks R non-negative; the top limb
        /// is not forced non-zero and the result is not trimmed.
        /// </summary>
        public static void LGenerate(ref TLInt R, Int32 Len)
        {
            Int32 I;
            var Count = Len;
            for (I = 1; I <= Count; I++)
            {
                R.Digits[I - 1] = SBUtils.__Global.SBRndGenerate(0);
            }

            R.Length = Len;
            R.Sign = true;
        }
        /// <summary>
        /// Allocates a new integer whose value is one, not zero; LDec, LInc, the prime tests and
        /// the Montgomery setups use this as their starting constant.
        /// </summary>
        public static void LCreate(ref TLInt A)
        {
            A = new TLInt();
            A.Length = 1;
            A.Digits[0] = 1;
            A.Sign = true;
        }
        /// <summary>
        /// Only clears the caller's reference; the object is left to the garbage collector.
        /// </summary>
        public static void LDestroy(ref TLInt P)
        {
            if (P != null)
            {
                P = null;
            }
        }
        /// <summary>
        /// Lowers Length past leading zero limbs, keeping at least one.
        /// </summary>
        public static void LTrim(ref TLInt A)
        {
            Int32 I = A.Length;
            while(true) {
                if (!((I > 1) && (A.Digits[I - 1] == 0)))
                {
                    break;
                }

                I = I - 1;
            }

            A.Length = I;
        }
        /// <summary>
        /// Maps a hexadecimal digit of either case to 0–15 and any other character to −1.
        /// </summary>
        public static int HexToDecDigit(char A)
        {
            A = char.ToUpper(A);
            int Result;
            if ((A >= '0') && (A <= '9'))
            {
                Result = A - '0';
            }

            else if ((A >= 'A') && (A <= 'F'))
            {
                Result = A - 'A' + 10;
            }

            else
            {
                Result = -1;
            }

            return Result;
        }
        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10 upward to 'A' onward.
        /// </summary>
        public static char DecToHexDigit(int A)
        {
            char Result;
            if (A < 10)
            {
                Result = (char)(A + '0');
            }
            else
            {
                Result = (char)(A - 10 + 'A');
            }

            return Result;
        }
        /// <summary>
        /// Writes Src + 2^(32·Bases) into Dest: limbs below position Bases are copied, and a carry
        /// of one enters at limb Bases + 1 and ripples upward; when Bases is at least Src's length,
        /// the value is zero-padded and a top limb of one appended.
        /// </summary>
        public static void LBAddPowB(TLInt Src, TLInt Dest, UInt32 Bases)
        {
            UInt32 A;
            var L = (UInt32)Src.Length;
            for (A = 1; A <= Bases; A += 1)
            {
                Dest.Digits[A - 1] = Src.Digits[A - 1];
            }

            ulong Tmp64 = default(ulong);
            // The high half of Tmp64 holds the carry, which starts at one for the added power.
            SetHighInt(ref Tmp64, 1);
            while(true) {
                if (A > L)
                {
                    break;
                }

                Tmp64 = Src.Digits[A - 1] + (ulong)GetHighInt(Tmp64);
                Dest.Digits[A - 1] = GetLowInt(Tmp64);
                A += 1;
            }

            Dest.Length = (Int32)(L);
            // Example, as LBM uses it: a one-limb zero with Bases = 2k becomes 2k zero limbs
            // followed by a one, which is 2^(64k).
            if (Bases >= Src.Length)
            {
                var Count = Bases;
                for (A = (UInt32)(Src.Length + 1); A <= Count; A += 1)
                {
                    Dest.Length = Dest.Length + 1;
                    Dest.Digits[A - 1] = 0;
                }

                Dest.Length = Dest.Length + 1;
                Dest.Digits[Dest.Length - 1] = 1;
            }
        }
        /// <summary>
        /// Computes the Barrett constant, the quotient of 2^(64k) by SrcMod with k = ceil(Bits /
        /// 32), into Dest; the remainder is dropped. Example: Bits = 1024 gives k = 32 and 2^2048
        /// divided by the modulus.
        /// </summary>
        public static void LBM(TLInt SrcMod, TLInt Dest, UInt32 Bits)
        {
            var C = default(TLInt);
            LCreate(ref C);
            var M = default(TLInt);
            LCreate(ref M);
            LZero(ref C);
            LBAddPowB(C, C, ((Bits + 32 - 1) >> 5) << 1);
            LDiv(C, SrcMod, ref Dest, ref M);
            LDestroy(ref C);
            LDestroy(ref M);
        }
        /// <summary>
        /// Divides by 2^(32·Bases) by dropping the low Bases limbs; Dest may be Src because each
        /// limb is read from a higher index than it is written. Dropping every limb leaves length
        /// zero, which LNull treats as zero.
        /// </summary>
        public static void LBDivPowB(TLInt Src, TLInt Dest, UInt32 Bases)
        {
            UInt32 I;
            var Count = Src.Length - (Int32)Bases;
            for (I = 1; (Int32)I <= Count; I++)
            {
                Dest.Digits[I - 1] = Src.Digits[(I + Bases) - 1];
            }

            Dest.Length = Math.Max(Src.Length - (Int32)(Bases), 0);
        }
        /// <summary>
        /// Keeps the low Bases limbs, the value mod 2^(32·Bases); the length is the smaller of
        /// Bases and Src's length and is not trimmed.
        /// </summary>
        public static void LBModPowB(TLInt Src, TLInt Dest, UInt32 Bases)
        {
            Int32 I;
            var Count = (Int32)SBUtils.__Global.Min(Bases, (UInt32)Src.Length);
            for (I = 1; I <= Count; I++)
            {
                Dest.Digits[I - 1] = Src.Digits[I - 1];
            }

            Dest.Length = (Int32)(Bases);
            if (Dest.Length > Count)
            {
                Dest.Length = Count;
            }
        }
        /// <summary>
        /// Schoolbook multiply into Dest over the low limbs of each operand: with FromBases = 0 the
        /// first ToBases limbs of each are multiplied, and ToBases is capped at the sum of the
        /// operand lengths, so a large ToBases gives the full product. The range sets only how many
        /// limbs are used, not where they start.
        /// </summary>
        public static void LBMul(TLInt SrcA, TLInt SrcB, TLInt Dest, UInt32 FromBases, UInt32 ToBases)
        {
            var tmpLength = (UInt32)SrcA.Length;
            UInt32 A, B;
            ulong Prod, Tmp64;
            Int32 I, J, K, M, Pos;
            LZero(ref Dest);
            if (ToBases > (SrcA.Length + (UInt32)SrcB.Length))
            {
                ToBases = (UInt32)(SrcA.Length + SrcB.Length);
            }
            var Max = (UInt32)MAXDIGIT;
            // Limbs above each length, up to MAXDIGIT, are zeroed in both operands and in Dest, so
            // the loops can read past the used limbs and carries run into cleared limbs; the
            // operands' values do not change.
            for (A = (UInt32)(SBUtils.__Global.Min(SBUtils.__Global.Min((long)SrcA.Length, (long)SrcB.Length), (long)Dest.Length) + 1); A <= Max; A++)
            {
                if (A > SrcA.Length)
                {
                    SrcA.Digits[A - 1] = 0;
                }

                if (A > SrcB.Length)
                {
                    SrcB.Digits[A - 1] = 0;
                }

                if (A > Dest.Length)
                {
                    Dest.Digits[A - 1] = 0;
                }
            }
            SrcA.Digits[SrcA.Length + 1 - 1] = 0;
            SrcB.Digits[SrcB.Length + 1 - 1] = 0;
            Dest.Digits[Dest.Length + 1 - 1] = 0;
            if (FromBases != 0)
            {
                FromBases = FromBases - 1;
            }
            ToBases = ToBases - 1;
            M = 1;
            J = 1;
            for (A = FromBases; A <= ToBases; A++)
            {
                I = J;
                K = 1;
                // Zero limbs of either operand are skipped, since they add nothing.
                if (SrcA.Digits[M - 1] != 0)
                {
                    for (B = FromBases; B <= ToBases; B++)
                    {
                        Pos = I;
                        if (SrcB.Digits[K - 1] != 0)
                        {
                            // The low half of the limb product is added at position M + K − 1, and
                            // its high half plus that sum's carry ripples upward until no carry
                            // remains.
                            Prod = (ulong)SrcA.Digits[M - 1] * SrcB.Digits[K - 1];
                            Tmp64 = (ulong)Dest.Digits[Pos - 1] + GetLowInt(Prod);
                            Dest.Digits[Pos - 1] = GetLowInt(Tmp64);
                            Tmp64 = GetHighInt(Tmp64) + GetHighInt(Prod);
                            while(true) {
                                if (Tmp64 == 0)
                                {
                                    break;
                                }

                                Pos = Pos + 1;
                                Tmp64 = Dest.Digits[Pos - 1] + Tmp64;
                                Dest.Digits[Pos - 1] = GetLowInt(Tmp64);
                                Tmp64 = GetHighInt(Tmp64);
                            }
                        }
                        K = K + 1;
                        I = I + 1;
                    }
                }
                M = M + 1;
                J = J + 1;
            }
            // Length starts at twice the limb count, is capped at the operands' combined length
            // plus one, and is then trimmed.
            Dest.Length = (Int32)(ToBases - FromBases + 1) << 1;
            if (Dest.Length > (Int32)(tmpLength + (UInt32)SrcB.Length + 1))
            {
                Dest.Length = (Int32)(tmpLength + SrcB.Length + 1);
            }
            LTrim(ref Dest);
        }
        /// <summary>
        /// Barrett reduction of Src by SrcMod using the constant SrcM from LBM, with b = 2^32 and k
        /// = ceil(Bits / 32): q = ((Src / b^(k−1))·SrcM) / b^(k+1), r = (Src − q·SrcMod) mod
        /// b^(k+1), then SrcMod is subtracted until r is below it.
        /// </summary>
        public static void LBMod(TLInt Src, TLInt SrcMod, TLInt SrcM, ref TLInt Dest, UInt32 Bits)
        {
            var Positive = true;
            UInt32 Dig, Ws;
            var T1 = default(TLInt);
            var T2 = default(TLInt);
            var T3 = default(TLInt);
            Dig = MAXDIGIT;
            Ws = (Bits + 32 - 1) >> 5;
            // Scratch integers live in thread data slots, so repeated calls on one thread reuse
            // the same three objects; each thread creates its own on first use.
            if (!SlotsAllocated) {
                ss_Q1 = Thread.AllocateDataSlot();
                ss_R1 = Thread.AllocateDataSlot();
                ss_R2 = Thread.AllocateDataSlot();
                SlotsAllocated = true;
            }

            T1 = Thread.GetData(ss_Q1) as TLInt;
            T2 = Thread.GetData(ss_R1) as TLInt;
            T3 = Thread.GetData(ss_R2) as TLInt;
            if (T1 == null)
            {
                LCreate(ref T1);
                Thread.SetData(ss_Q1, T1);
            }

            if (T2 == null)
            {
                LCreate(ref T2);
                Thread.SetData(ss_R1, T2);
            }

            if (T3 == null)
            {
                LCreate(ref T3);
                Thread.SetData(ss_R2, T3);
            }

            LZero(ref T2);
            LZero(ref T3);
            LZero(ref T1);
            // T2 = Src / b^(k−1), and T1 = T2·SrcM / b^(k+1) is the quotient estimate; passing
            // MAXDIGIT as the limb limit makes LBMul form the full product.
            LBDivPowB(Src, T2, Ws - 1);
            LBMul(T2, SrcM, T1, 0, Dig);
            LBDivPowB(T1, T1, Ws + 1);
            // Only the low k+1 limbs of Src and of the estimate times SrcMod matter, so LBMul
            // multiplies k+1 limbs of each and the result is cut to that width.
            LBModPowB(Src, T2, Ws + 1);
            LBMul(T1, SrcMod, T3, 0, Ws + 1);
            LBModPowB(T3, T3, Ws + 1);
            LSub(T2, T3, ref Dest);
            // A negative difference is fixed by adding b^(k+1), built in T3 by LBAddPowB.
            if (Dest.Sign == false)
            {
                LZero(ref T3);
                LBAddPowB(T3, T3, Ws + 1);
                LAdd(T3, Dest, ref Dest);
            }
            // The remainder is brought below SrcMod by repeated subtraction; an exact multiple
            // ends at zero, because LSub marks a zero difference as non-negative.
            LSub(Dest, SrcMod, ref T1);
            if (T1.Sign == Positive)
            {
                // After the swap T1 holds the previous value, and its sign is forced true only so
                // the loop below makes its next subtraction.
                LSwap(ref Dest, ref T1);
                T1.Sign = true;
            }
            while(true) {
                if (!(T1.Sign == Positive))
                {
                    break;
                }
                LSub(Dest, SrcMod, ref T1);
                if (T1.Sign == Positive)
                {
                    LSwap(ref Dest, ref T1);
                }
            }
            // The swaps may have traded scratch objects with the caller's Dest, so whatever T1, T2
            // and T3 now refer to is stored back; the object passed in as Dest can become this
            // thread's scratch while Dest names a former scratch object.
            Thread.SetData(ss_Q1, T1);
            Thread.SetData(ss_R1, T2);
            Thread.SetData(ss_R2, T3);
        }
        /// <summary>
        /// Left-to-right binary exponentiation with Barrett reduction: ModInv receives the constant
        /// from LBM, Dest starts as the base for the exponent's top bit, and each lower bit squares
        /// Dest and, when set, multiplies by SrcA, reducing after every product.
        /// </summary>
        public static void LBPowMod(TLInt SrcA, TLInt SrcB, TLInt SrcMod, ref TLInt Dest, TLInt ModInv)
        {
            Int32 A, B, Idx;
            UInt32 C;
            var T = default(TLInt);
            LCreate(ref T);
            // A is the 0-based index of SrcB's top bit.
            A = (Int32)(LBitCount(SrcB) - 1);
            if (A <= 0)
            {
                LMod((A == 0) ? SrcA : T, SrcMod, ref Dest); // exponent 1 gives the base, 0 gives T, still one
                return;
            }
            // Starting Dest at SrcA accounts for the top bit, so scanning begins one bit lower;
            // Idx is the 1-based limb and C the mask of that bit.
            A = A - 1;
            Idx = 1 + (A >> 5);
            C = (UInt32)(1 << (A % 32));
            LCopy(ref Dest, SrcA);
            B = (Int32)(LBitCount(SrcMod));
            LBM(SrcMod, ModInv, (UInt32)B);
            // Example: SrcB = 5, binary 101, starts with Dest = SrcA; bit 1 is clear, giving
            // SrcA^2; bit 0 is set, giving SrcA^4·SrcA.
            while(true) {
                if (A < 0)
                {
                    break;
                }

                LMult(Dest, Dest, ref T);
                LBMod(T, SrcMod, ModInv, ref Dest, (UInt32)B);
                if ((SrcB.Digits[Idx - 1] & C) != 0)
                {
                    LMult(Dest, SrcA, ref T);
                    LBMod(T, SrcMod, ModInv, ref Dest, (UInt32)B);
                }
                // After bit 0 of a limb the mask moves to bit 31 of the limb below.
                if ((A % 32) == 0)
                {
                    C = 0x80000000;
                    Idx = Idx - 1;
                }
                else
                {
                    C = C >> 1;
                }
                A = A - 1;
            }

            // A negative result is raised by adding the modulus until its sign is non-negative.
            while(true) {
                if (Dest.Sign == true)
                {
                    break;
                }

                LAdd(Dest, SrcMod, ref T);
                LSwap(ref T, ref Dest);
            }

            LDestroy(ref T);
        }
        /// <summary>
        /// Word-by-word Montgomery product of A and B modulo N, for odd N: for each limb a_i of A,
        /// a factor u is chosen so that R + a_i·B + u·N is divisible by 2^32, and the sum is
        /// shifted down one limb, giving A·B·2^(−32·A.Length) mod N.
        /// </summary>
        public static void LMMul(TLInt A, TLInt B, TLInt N, ref TLInt Res)
        {
            var I = default(UInt32);
            TLInt NP, U, V;
            var R = default(TLInt);
            var D = default(ulong);
            long NN;
            NP = default(TLInt);
            LCreate(ref NP);
            U = default(TLInt);
            LCreate(ref U);
            V = default(TLInt);
            LCreate(ref V);
            R = Res;
            // NP is N's lowest limb alone and U is set through LInit, so LGCD places in V the
            // inverse of that limb modulo U's value; the Res object takes the gcd output and then
            // serves as the accumulator.
            NP.Digits[0] = N.Digits[0];
            LInit(ref U, "100000000");
            LGCD(NP, U, ref R, ref V);
            // In C#, int minus uint is computed as long, so this is the negated inverse, which the
            // casts below reduce to 32 bits as the per-step factor.
            NN = (int)(1 - (uint)V.Digits[0] - 1);
            R.Digits[0] = 0;
            R.Length = 1;
            var Count = A.Length;
            for (I = 1; I <= Count; I++)
            {
                NP.Digits[0] = A.Digits[I - 1];
                NP.Length = 1;
                LMultSh(NP, B.Digits[0], ref U);
                NP.Digits[0] = R.Digits[0];
                LAdd(U, NP, ref V);
                LMultSh(V, (UInt32)(NN), ref NP);
                // D is the low limb of (r_0 + a_i·b_0)·NN, the multiple of N that clears the low
                // limb of the sum.
                D = NP.Digits[0];
                LMultSh(B, A.Digits[I - 1], ref NP);
                LMultSh(N, (UInt32)(D), ref U);
                LAdd(R, NP, ref V);
                LAdd(V, U, ref NP);
                // The low limb of NP is zero, so shifting by 32 bits divides exactly.
                LShrNum(NP, ref R, 32);
            }

            // N is subtracted while R exceeds it.
            while(true) {
                if (!LGreater(R, N))
                {
                    break;
                }
                LSub(R, N, ref NP);
                LSwap(ref NP, ref R);
            }
            Res = R;
            LDestroy(ref NP);
            LDestroy(ref U);
            LDestroy(ref V);
        }
        /// <summary>
        /// Modular exponentiation in Montgomery form using LMMulN0Ex with preallocated scratch;
        /// even exponents go to LMModPowerEven, which removes the factors of two and calls back
        /// here with the odd part. N must be odd for the inverse below to exist.
        /// </summary>
        public static void LMModPower(TLInt X, TLInt E, TLInt N, ref TLInt Res)
        {
            if (LEven(E))
            {
                LMModPowerEven(X, E, N, ref Res);
                return;
            }
            var R0 = default(TLInt);
            LCreate(ref R0);
            var R1 = default(TLInt);
            LCreate(ref R1);
            var R = default(TLInt);
            LCreate(ref R);
            int I, L;
            var NDigits = default(TLInt);
            TLInt ECopy, ModD, ModX, ModT, ResT=default(TLInt);
            UInt32 NN;
            L = (int)LBitCount(E);
            // E is padded with zero limbs up to N's length and its spare limb cleared, so when E
            // is not longer than N, I = 32·E.Length matches the radix 2^(32·N.Length) that
            // LMMulN0Ex divides out; LTrim restores E's length at the end.
            while(true) {
                if (E.Length >= N.Length)
                {
                    break;
                }
                E.Length = E.Length + 1;
                E.Digits[E.Length - 1] = 0;
            }
            E.Digits[E.Length + 1 - 1] = 0;
            I = E.Length << 5;
            NDigits = default(TLInt);
            LCreate(ref NDigits);
            ECopy = default(TLInt);
            LCreate(ref ECopy);
            ModD = default(TLInt);
            LCreate(ref ModD);
            ModX = default(TLInt);
            LCreate(ref ModX);
            ModT = default(TLInt);
            LCreate(ref ModT);
            ResT = default(TLInt);
            LCreate(ref ResT);
            // NDigits is N's lowest limb alone and ECopy becomes 2^32, LCreate's one shifted up a
            // limb, so ModD is that limb's inverse modulo 2^32 and NN its negation. Example:
            // lowest limb 3 gives 0xAAAAAAAB and NN = 0x55555555, and 3·0x55555555 = 0xFFFFFFFF,
            // which is −1.
            NDigits.Digits[0] = N.Digits[0];
            LShiftLeft(ref ECopy, 1);
            LGCD(NDigits, ECopy, ref R0, ref ModD);
            NN = (0xFFFFFFFF - ModD.Digits[0]) + 1;
            LShlNum(R1, R, I);
            LMod(R, N, ref R1);
            LShlNum(X, R0, I);
            LMod(R0, N, ref R);
            var Low = 1;
            // Square-and-multiply over bits L down to 1 of E, with LGetBit counting from 1; every
            // product stays in Montgomery form while R0 and R1 trade roles.
            for (I = L; I >= Low; I--)
            {
                LMMulN0Ex(R1, R1, N, ref R0, NN, ref ModX, ref ModT, ref ResT);
                LSwap(ref R0, ref R1);
                if (LGetBit(E, (UInt32)I) == 1)
                {
                    LMMulN0Ex(R1, R, N, ref R0, NN, ref ModX, ref ModT, ref ResT);
                    LSwap(ref R0, ref R1);
                }
            }
            // A Montgomery product with the plain value one divides out 2^I, converting the result
            // back to ordinary form.
            R.Digits[0] = 1;
            R.Length = 1;
            LMMulN0Ex(R1, R, N, ref Res, NN, ref ModX, ref ModT, ref ResT);
            LTrim(ref E);
            LDestroy(ref R);
            LDestroy(ref R1);
            LDestroy(ref R0);
            LDestroy(ref NDigits);
            LDestroy(ref ECopy);
            LDestroy(ref ModD);
            LDestroy(ref ModX);
            LDestroy(ref ModT);
            LDestroy(ref ResT);
        }
        /// <summary>
        /// Montgomery product over all N.Length limbs with N0, the negated inverse of N's lowest
        /// limb modulo 2^32; limbs of A past its length count as zero, and the result is
        /// A·B·2^(−32·N.Length) mod N. Res is zeroed first as the accumulator, so it must differ
        /// from A and B, and after the swaps Res may refer to a different object.
        /// </summary>
        public static void LMMulN0(TLInt A, TLInt B, TLInt N, ref TLInt Res, UInt32 N0)
        {
            var I = default(UInt32);
            TLInt R, T, U, V;
            var NN = default(ulong);
            T = default(TLInt);
            LCreate(ref T);
            U = default(TLInt);
            LCreate(ref U);
            V = default(TLInt);
            LCreate(ref V);
            R = Res;
            R.Digits[0] = 0;
            R.Length = 1;
            var Count = N.Length;
            for (I = 1; I <= Count; I++)
            {
                T.Digits[0] = (I <= A.Length ? A.Digits[I - 1] : 0);
                T.Length = 1;
                LMultSh(T, B.Digits[0], ref U);
                T.Digits[0] = R.Digits[0];
                LAdd(U, T, ref V);
                // NN = (a_i·b_0 + r_0)·N0 mod 2^32, the multiple of N that zeroes the low limb of
                // the sum formed next.
                LMultSh(V, N0, ref T);
                NN = T.Digits[0];
                LMultSh(B, (I <= A.Length ? A.Digits[I - 1] : 0), ref T);
                LMultSh(N, (UInt32)(NN), ref U);
                LAdd(R, T, ref V);
                LAdd(V, U, ref T);
                // R + a_i·B + NN·N is divisible by 2^32, so dropping its low limb divides exactly.
                LShiftRight(ref T, 1);
                LSwap(ref T, ref R);
            }

            // The final reduction uses LGreater, so it subtracts only while R exceeds N.
            while(true) {
                if (!LGreater(R, N))
                {
                    break;
                }
                LSub(R, N, ref T);
                LSwap(ref T, ref R);
            }
            Res = R;
            LDestroy(ref T);
            LDestroy(ref U);
            LDestroy(ref V);
        }
        /// <summary>
        /// The same Montgomery step as LMMulN0, but its three temporaries come from the caller so
        /// repeated calls allocate nothing, and the one-limb products use LMultShSh and LAddSh.
        /// Tmp1 and R swap every pass, so on return the caller's Tmp1 and Res may name each other's
        /// former objects.
        /// </summary>
        public static void LMMulN0Ex(TLInt A, TLInt B, TLInt N, ref TLInt Res, UInt32 N0, ref TLInt Tmp1, ref TLInt Tmp2, ref TLInt Tmp3)
        {
            var I = default(UInt32);
            TLInt R;
            R = Res;
            R.Digits[0] = 0;
            R.Length = 1;
            var Count = N.Length;
            for (I = 1; I <= Count; I++)
            {
                // Tmp2 = a_i·b_0, Tmp3 adds r_0, and the low limb of Tmp3·N0 is the factor u; Tmp2
                // is then reused for N·u.
                LMultShSh((I <= A.Length ? A.Digits[I - 1] : 0), B.Digits[0], ref Tmp2);
                LAddSh(Tmp2, R.Digits[0], ref Tmp3);
                LMultSh(Tmp3, N0, ref Tmp1);
                LMultSh(N, Tmp1.Digits[0], ref Tmp2);
                LMultSh(B, (I <= A.Length ? A.Digits[I - 1] : 0), ref Tmp1);
                LAdd(R, Tmp1, ref Tmp3);
                LAdd(Tmp3, Tmp2, ref Tmp1);
                LShiftRight(ref Tmp1, 1);
                LSwap(ref Tmp1, ref R);
            }

            while(true) {
                if (!LGreater(R, N))
                {
                    break;
                }
                LSub(R, N, ref Tmp1);
                LSwap(ref Tmp1, ref R);
            }
            Res = R;
        }
        /// <summary>
        /// One Miller–Rabin round with a random base U: P − 1 is split as Y·2^J with Y odd, X = U^Y
        /// mod P, and P passes if X is 1 or if X or one of its next J − 1 squares equals P − 1.
        /// </summary>
        public static bool LRabinMillerPrimeTest(TLInt P)
        {
            TLInt X = default(TLInt), Y, B = default(TLInt);
            LCreate(ref B);
            LCreate(ref X);
            Y = default(TLInt);
            LCreate(ref Y);
            var U = default(TLInt);
            LCreate(ref U);
            // X is one straight from LCreate, so B = P − 1.
            LSub(P, X, ref B);
            UInt32 J = 0;
            LCopy(ref Y, B);
            // Y is halved until odd, with J counting the halvings; for P = 13, Y = 3 and J = 2.
            while(true) {
                if (!LEven(Y))
                {
                    break;
                }
                LShrNum(Y, ref X, 1);
                LSwap(ref X, ref Y);
                J = J + 1;
            }
            // For trimmed P, a base with one limb fewer than P stays below P; a one-limb P gets P
            // minus a random amount minus one, and a zero result is replaced by P − 1.
            if (P.Length > 1)
            {
                LGenerate(ref U, P.Length - 1);
            }
            else
            {
                U.Digits[0] = P.Digits[0] - SBUtils.__Global.SBRndGenerate(P.Digits[0] - 1) - 1;
                if (U.Digits[0] == 0)
                {
                    U.Digits[0] = P.Digits[0] - 1;
                }
            }
            UInt32 K = 0;
            // Y is odd here, so LMModPower takes its Montgomery path, padding Y's length during
            // the call and trimming it back afterwards.
            LMModPower(U, Y, P, ref X);
            bool Result;
            if (((X.Length == 1) && (X.Digits[0] == 1)) || LEqual(X, B))
            {
                Result = true;
                LDestroy(ref U);
                LDestroy(ref Y);
                LDestroy(ref X);
                LDestroy(ref B);
                return Result;
            }
            // X is squared up to J − 1 times; reaching P − 1 means a pass, and running out of
            // squarings means P is composite.
            while(true) {
                if (!(K < J))
                {
                    break;
                }
                K = K + 1;
                if ((K < J) && (!LEqual(X, B)))
                {
                    LMult(X, X, ref Y);
                    LMod(Y, P, ref X);
                }
                else if (LEqual(X, B))
                {
                    Result = true;
                    LDestroy(ref U);
                    LDestroy(ref Y);
                    LDestroy(ref X);
                    LDestroy(ref B);
                    return Result;
                }
            }

            Result = false;
            LDestroy(ref B);
            LDestroy(ref X);
            LDestroy(ref Y);
            LDestroy(ref U);
            return Result;
        }
        /// <summary>
        /// Trial division by the first 301 entries of SmallPrimes, then eight separate Miller–Rabin
        /// rounds; any zero remainder or failed round returns false.
        /// </summary>
        public static bool LIsPrime(TLInt P)
        {
            Int32 I;
            var Tmp = default(UInt32);
            var Result = true;
            var Count = 300;
            for (I = 0; I <= Count; I++)
            {
                LModSh(P, SmallPrimes[I], ref Tmp);
                if (Tmp == 0)
                {
                    Result = false;
                    return Result;
                }
            }
            var Rounds = 8;
            for (I = 1; I <= Rounds; I++)
            {
                if (!LRabinMillerPrimeTest(P))
                {
                    Result = false;
                    return Result;
                }
            }

            return Result;
        }
        /// <summary>
        /// Makes sure Ctx.S is a 256-byte array, then keys the state through LRC4Randomize with
        /// RandKeyLength random limbs from LGenerate.
        /// </summary>
        public static void LRC4Init(ref TRC4RandomContext Ctx)
        {
            var Key = default(TLInt);
            int SLength;
            if (Ctx.S != null)
            {
                SLength = Ctx.S.Length;
            }

            else
            {
                SLength = 0;
            }

            // A missing or wrongly sized state array is replaced; an existing 256-byte array is
            // reused.
            if ((Ctx.S == null) || ((!(Ctx.S == null)) && (SLength != 256)))
            {
                Ctx.S = new byte[256];
            }

            Key = default(TLInt);
            LCreate(ref Key);
            LGenerate(ref Key, RandKeyLength);
            LRC4Randomize(ref Ctx, Key);
            LDestroy(ref Key);
        }
        /// <summary>
        /// One step of the RC4 output generator: advance I, add S[I] to J, swap S[I] and S[J], and
        /// return S[(S[I] + S[J]) mod 256]; LRC4Init runs first whenever RandomInit is false.
        /// </summary>
        public static byte LRC4RandomByte(ref TRC4RandomContext Ctx)
        {
            if (!Ctx.RandomInit)
            {
                LRC4Init(ref Ctx);
            }

            // The casts and the mod 256 keep both indices in 0–255.
            Ctx.I = (Int32)((uint)((ushort)Ctx.I + 1) % 256u);
            Ctx.J = (Int32)((uint)((ushort)Ctx.J + Ctx.S[Ctx.I]) % 256u);
            var B = Ctx.S[Ctx.I];
            Ctx.S[Ctx.I] = Ctx.S[Ctx.J];
            Ctx.S[Ctx.J] = B;
            var Result = Ctx.S[(ushort)(Ctx.S[Ctx.I] + Ctx.S[Ctx.J]) % 256];
            return Result;
        }
        /// <summary>
        /// Fills A with Bytes random bytes from the RC4 generator, least significant byte first;
        /// Sign is not set, and a zero top byte is not trimmed.
        /// </summary>
        public static void LRandom(ref TRC4RandomContext Ctx, TLInt A, Int32 Bytes)
        {
            Int32 I;
            ulong Tmp64;
            // One limb per four bytes plus a partial top limb. Example: 6 bytes give one full limb
            // and a top limb with two bytes; 8 bytes give two full limbs, and the empty top limb
            // is dropped below.
            A.Length = (Bytes / 4) + 1;
            var Count = A.Length - 1;
            for (I = 1; I <= Count; I++)
            {
                A.Digits[I - 1] = 0;
                Tmp64 = LRC4RandomByte(ref Ctx);
                A.Digits[I - 1] = (uint)(A.Digits[I - 1] | Tmp64);
                Tmp64 = LRC4RandomByte(ref Ctx);
                A.Digits[I - 1] = (uint)(A.Digits[I - 1] | (Tmp64 << 8));
                Tmp64 = LRC4RandomByte(ref Ctx);
                A.Digits[I - 1] = (uint)(A.Digits[I - 1] | (Tmp64 << 16));
                Tmp64 = LRC4RandomByte(ref Ctx);
                A.Digits[I - 1] = (uint)(A.Digits[I - 1] | (Tmp64 << 24));
            }
            A.Digits[A.Length - 1] = 0;
            var Rest = Bytes % 4;
            for (I = 1; I <= Rest; I++)
            {
                A.Digits[A.Length - 1] = (UInt32)(A.Digits[A.Length - 1] | ((ulong)LRC4RandomByte(ref Ctx) << ((I - 1) * 8)));
            }
            if (Bytes % 4 == 0)
            {
                A.Length = A.Length - 1;
            }
        }
        /// <summary>
        /// Modular exponentiation with the bit-serial LMontgomeryProduct and radix 2^S, where S is
        /// the bit length of N.
        /// </summary>
        public static void LMModPower2(TLInt M, TLInt E, TLInt N, ref TLInt Res)
        {
            Int32 S, I;
            var R0 = default(TLInt);
            LCreate(ref R0);
            var R1 = default(TLInt);
            TLInt NDigits = default(TLInt), R = default(TLInt), MR = default(TLInt), XR = default(TLInt);
            LCreate(ref R1);
            LCreate(ref R);
            LCreate(ref NDigits);
            LCreate(ref MR);
            LCreate(ref XR);
            S = LBitCount2(N);
            // R1 is one from LCreate, so this sets R0 = 2^S.
            LShlNum(R1, R0, S);
            LGCD(R0, N, ref R1, ref R);
            LGCD(N, R0, ref R1, ref NDigits);
            LSub(R0, NDigits, ref R1);
            LSwap(ref R1, ref NDigits);
            // XR = 2^S mod N is one in Montgomery form, and MR = M·2^S mod N is M in that form.
            LMod(R0, N, ref XR);
            LMult(M, R0, ref R1);
            LMod(R1, N, ref MR);
            // Square-and-multiply from the top bit of E down to bit 1, staying in Montgomery form.
            for (I = (Int32)LBitCount(E); I >= 1; I--)
            {
                LMontgomeryProduct(XR, XR, N, NDigits, S, ref R1);
                LSwap(ref R1, ref XR);
                if (LGetBit(E, (UInt32)I) == 1)
                {
                    LMontgomeryProduct(MR, XR, N, NDigits, S, ref R1);
                    LSwap(ref R1, ref XR);
                }
            }
            // Multiplying by plain one divides out 2^S and leaves M^E mod N.
            R1.Digits[0] = 1;
            R1.Length = 1;
            LMontgomeryProduct(XR, R1, N, NDigits, S, ref Res);
            LDestroy(ref R0);
            LDestroy(ref R1);
            LDestroy(ref R);
            LDestroy(ref NDigits);
            LDestroy(ref MR);
            LDestroy(ref XR);
        }
        /// <summary>
        /// The Montgomery exponentiation of LMModPower, but with the allocating LMMulN0 for every
        /// product and no separate path for even exponents.
        /// </summary>
        public static void LMModPower3(TLInt X, TLInt E, TLInt N, ref TLInt Res, Int32 BitCnt)
        {
            Int32 I, L;
            TLInt ECopy, NDigits, ModD;
            TLInt R0, R1, R = default(TLInt);
            UInt32 NN;
            R0 = default(TLInt);
            LCreate(ref R0);
            R1 = default(TLInt);
            LCreate(ref R1);
            R = default(TLInt);
            LCreate(ref R);
            L = (int)LBitCount(E);
            // Padding E to N's length makes I = 32·E.Length the radix LMMulN0 divides out, as in
            // LMModPower; LTrim undoes the padding at the end.
            while(true) {
                if (E.Length >= N.Length)
                {
                    break;
                }
                E.Length = E.Length + 1;
                E.Digits[E.Length - 1] = 0;
            }
            E.Digits[E.Length + 1 - 1] = 0;
            I = E.Length << 5;
            NDigits = default(TLInt);
            LCreate(ref NDigits);
            ECopy = default(TLInt);
            LCreate(ref ECopy);
            ModD = default(TLInt);
            LCreate(ref ModD);
            NDigits.Digits[0] = N.Digits[0];
            LShiftLeft(ref ECopy, 1);
            LGCD(NDigits, ECopy, ref R0, ref ModD);
            // NN is the negated inverse of N's lowest limb modulo 2^32, with ModD from LGCD
            // against 2^32.
            NN = (0xFFFFFFFF - ModD.Digits[0]) + 1;
            LShlNum(R1, R, I);
            LMod(R, N, ref R1);
            LShlNum(X, R0, I);
            LMod(R0, N, ref R);
            var Low = 1;
            for (I = L; I >= Low; I--)
            {
                LMMulN0(R1, R1, N, ref R0, NN);
                LSwap(ref R0, ref R1);
                if (LGetBit(E, (UInt32)I) == 1)
                {
                    LMMulN0(R1, R, N, ref R0, NN);
                    LSwap(ref R0, ref R1);
                }
            }
            R.Digits[0] = 1;
            R.Length = 1;
            LMMulN0(R1, R, N, ref Res, NN);
            LTrim(ref E);
            LDestroy(ref R);
            LDestroy(ref R1);
            LDestroy(ref R0);
            LDestroy(ref NDigits);
            LDestroy(ref ECopy);
            LDestroy(ref ModD);
        }
        /// <summary>
        /// High 32 bits of a 64-bit value.
        /// </summary>
        public static UInt32 GetHighInt(ulong Value)
        {
            UInt32 Result = (UInt32)(Value >> 32);
            return Result;
        }
        /// <summary>
        /// Low 32 bits; the cast truncates.
        /// </summary>
        public static UInt32 GetLowInt(ulong Value)
        {
            UInt32 Result = (UInt32)(Value);
            return Result;
        }
        /// <summary>
        /// Replaces the high half and keeps the low half; LModSh and LDivSh use it to put the
        /// running remainder above the next limb.
        /// </summary>
        public static void SetHighInt(ref ulong Field, UInt32 NewVal)
        {
            Field = unchecked((Field & 0xFFFFFFFF) | ((ulong)NewVal << 32));
        }
        /// <summary>
        /// Replaces the low half and keeps the high half.
        /// </summary>
        public static void SetLowInt(ref ulong Field, UInt32 NewVal)
        {
            Field = unchecked((Field & 0xFFFFFFFF00000000) | NewVal);
        }
        /// <summary>
        /// Trial division by the first 301 entries of SmallPrimes, then four Miller–Rabin rounds
        /// through LRabinMillerPrimeTestEx.
        /// </summary>
        public static bool LIsPrimeEx(TLInt P)
        {
            var Tmp = default(UInt32);
            var I = default(UInt32);
            var Rounds = 4;
            var Result = true;
            UInt32 Count = 300;
            for (I = 0; I <= Count; I++)
            {
                LModSh(P, SmallPrimes[I], ref Tmp);
                if (Tmp == 0)
                {
                    Result = false;
                    return Result;
                }
            }

            if (!LRabinMillerPrimeTestEx(P, Rounds))
            {
                Result = false;
                return Result;
            }
            return Result;
        }
        /// <summary>
        /// Divides by 2^(32·N) in place by moving limbs down N places, leaving zero when every limb
        /// is shifted out; the Montgomery products use it with N = 1 once the low limb is zero.
        /// </summary>
        internal static void LShiftRight(ref TLInt A, UInt32 N)
        {
            UInt32 I;
            var Count = (UInt32)(A.Length);
            for (I = N + 1; I <= Count; I++)
            {
                A.Digits[I - N - 1] = A.Digits[I - 1];
            }

            A.Length = A.Length - (Int32)(N);
            if (A.Length < 1)
            {
                LZero(ref A);
            }
        }
        /// <summary>
        /// Returns bit Bit counting from 1 at the lowest bit, unlike LBitSet's 0-based count; C#
        /// masks the shift to (Bit − 1) mod 32. Example: Bit = 33 reads bit 0 of limb 1. There is
        /// no check against Length.
        /// </summary>
        internal static int LGetBit(TLInt A, UInt32 Bit)
        {
            var Result = (((Int32)(A.Digits[(((Bit - 1) >> 5) + 1) - 1] >> (int)(Bit - 1)) & 1));
            return Result;
        }
        /// <summary>
        /// Bit length from the top limb alone after trimming, at most 32 steps instead of
        /// LBitCount's per-bit shifting; it trims N's length in place. Example: two limbs with top
        /// limb 5 give 32 + 3 = 35, and zero gives 0.
        /// </summary>
        internal static int LBitCount2(TLInt N)
        {
            LTrim(ref N);
            UInt32 Tx;
            var Ix = ((N.Length - 1) << 5);
            Tx = N.Digits[N.Length - 1];
            while(true) {
                if (Tx == 0)
                {
                    break;
                }

                Tx = Tx >> 1;
                Ix = Ix + 1;
            }

            return Ix;
        }
        /// <summary>
        /// Adds the one-limb value N to A into R with a rippling carry; R.Sign is left unchanged.
        /// </summary>
        internal static void LAddSh(TLInt A, UInt32 N, ref TLInt R)
        {
            Int32 I;
            var tmp = (ulong)A.Digits[0] + N;
            UInt32 Carry;
            if (tmp > 0xFFFFFFFF)
            {
                tmp = tmp - 0x100000000;
                Carry = 1;
            }
            else
            {
                Carry = 0;
            }

            R.Digits[0] = (uint)tmp;

            var Count = A.Length;
            for (I = 2; I <= Count; I++)
            {
                tmp = (ulong)A.Digits[I - 1] + Carry;
                if (tmp > 0xFFFFFFFF)
                {
                    tmp = tmp - 0x100000000;
                    Carry = 1;
                }
                else
                {
                    Carry = 0;
                }

                R.Digits[I - 1] = (uint)tmp;
            }
            if (Carry != 0)
            {
                R.Digits[(A.Length) + 1 - 1] = Carry;
                R.Length = A.Length + 1;
            }
            else
            {
                R.Length = A.Length;
            }
        }
        /// <summary>
        /// Full 64-bit product of two limbs, stored as one limb when it fits and as two otherwise.
        /// </summary>
        internal static void LMultShSh(UInt32 A, UInt32 B, ref TLInt Dest)
        {
            var Tmp64 = A * (ulong)B;
            if ((Tmp64 > 0xFFFFFFFF) || (Tmp64 < 0))
            {
                Dest.Length = 2;
                Dest.Digits[1] = (UInt32)(Tmp64 >> 32);
                Dest.Digits[0] = (UInt32)(Tmp64 & 0xFFFFFFFF);
            }
            else
            {
                Dest.Length = 1;
                Dest.Digits[0] = (UInt32)Tmp64;
            }
        }
        /// <summary>
        /// Writes E as E1·2^Squarings with E1 odd, raises X to E1 through LMModPower, then squares
        /// and reduces with LModEx Squarings times. Example: E = 12 gives E1 = 3 and two squarings:
        /// X^3, X^6, X^12.
        /// </summary>
        internal static void LMModPowerEven(TLInt X, TLInt E, TLInt N, ref TLInt Res)
        {
            var E1 = default(TLInt);
            LCreate(ref E1);
            var R = default(TLInt);
            LCreate(ref R);
            LCopy(ref E1, E);
            Int32 Squarings = 0;
            while(true) {
                if (!LEven(E1))
                {
                    break;
                }

                Squarings = Squarings + 1;
                LShr(ref E1);
            }

            LMModPower(X, E1, N, ref R);
            while(true) {
                if (!(Squarings > 0))
                {
                    break;
                }
                LMult(R, R, ref E1);
                LModEx(E1, N, ref R);
                Squarings = Squarings - 1;
            }
            LCopy(ref Res, R);
            LDestroy(ref E1);
            LDestroy(ref R);
        }
        /// <summary>
        /// Bit-serial Montgomery product over the bit length of N: for each bit of A from the
        /// lowest, B is added if the bit is set, N if the sum is odd, and the sum is halved, giving
        /// A·B·2^(−Bits) mod N for odd N. Bits of A past its used limbs count as zero.
        /// </summary>
        internal static void LMontgomeryProduct(TLInt A, TLInt B, TLInt N, TLInt Ninv, int BitsInR, ref TLInt Res)
        {
            var A1 = default(TLInt);
            LCreate(ref A1);
            var T = default(TLInt);
            LCreate(ref T);
            var S = default(TLInt);
            LCreate(ref S);
            var V = default(TLInt);
            LCreate(ref V);
            int I;
            var Bits = LBitCount2(N);
            LZero(ref S);
            var Count = Bits;
            for (I = 1; I <= Count; I++)
            {
                if ((I <= (A.Length << 5)) && (LGetBit(A, (UInt32)I) == 1))
                {
                    LAdd(S, B, ref V);
                    LSwap(ref S, ref V);
                }

                if (LGetBit(S, 1) == 1)
                {
                    LAdd(S, N, ref V);
                    LSwap(ref S, ref V);
                }

                LShr(ref S);
            }
            // With A and B below N the accumulator stays below 2N, so one conditional subtraction
            // completes the reduction.
            if (LGreater(S, N) || LEqual(S, N))
            {
                LSub(S, N, ref V);
                LSwap(ref S, ref V);
            }

            LCopy(ref Res, S);
            LDestroy(ref A1);
            LDestroy(ref T);
            LDestroy(ref S);
            LDestroy(ref V);
        }
        internal static void LGCD2(TLInt A, TLInt B, ref TLInt D, ref TLInt X, ref TLInt Y)
        {
            TLInt P, S, Q, U, V, T, W;
            // gcd(A, 0) is A, so D receives a copy of A and the coefficients X and Y are set
            // through LInit.
            if (LNull(B))
            {
                LCopy(ref D, A);
                LInit(ref X, "01");
                LInit(ref Y, "00");
                return;
            }
            P = default(TLInt);
            LCreate(ref P);
            S = default(TLInt);
            LCreate(ref S);
            Q = default(TLInt);
            LCreate(ref Q);
            U = default(TLInt);
            LCreate(ref U);
            V = default(TLInt);
            LCreate(ref V);
            W = default(TLInt);
            LCreate(ref W);
            T = default(TLInt);
            LCreate(ref T);
            LZero(ref P);
            LZero(ref U);
            LZero(ref V);
            while(true) {
                if (!(LGreater(B, V) && (!LEqual(B, V))))
                {
                    break;
                }
            }
            LDestroy(ref P);
            LDestroy(ref S);
            LDestroy(ref Q);
            LDestroy(ref U);
            LDestroy(ref V);
            LDestroy(ref T);
            LDestroy(ref W);
        }
        /// <summary>
        /// Miller–Rabin with Rounds random odd bases: P − 1 is split as C·2^Shift with C odd, and a
        /// round passes when R^C mod P is 1 or when it or a later square equals P − 1; the result
        /// is true only when every round passes.
        /// </summary>
        internal static bool LRabinMillerPrimeTestEx(TLInt P, int Rounds)
        {
            Int32 I, J, Shift, MyRounds;
            TLInt R = default(TLInt), xx = default(TLInt), A = default(TLInt), C = default(TLInt), Y = default(TLInt), X = default(TLInt);
            UInt32 Tmp;
            bool IsDone;
            var Result = false;
            LCreate(ref C);
            LCreate(ref A);
            LCreate(ref Y);
            LCreate(ref R);
            LCreate(ref X);
            LCreate(ref xx);
            // A is one from LCreate, so Y = P − 1.
            LSub(P, A, ref Y);

            Shift = 0;
            I = 1;
            IsDone = false;
            // Trailing zero bits of Y are counted limb by limb to get Shift; for P = 13, Y = 12
            // gives Shift = 2 and C = 3.
            while(true) {
                if (!(I <= Y.Length))
                {
                    break;
                }

                Tmp = Y.Digits[I - 1];
                for (J = 0; J <= 31; J++)
                {
                    if ((Tmp & 1) == 1)
                    {
                        IsDone = true;
                        break;
                    }

                    Shift = Shift + 1;
                    Tmp = Tmp >> 1;
                }

                if (IsDone)
                {
                    break;
                }

                I = I + 1;
            }

            LShrNum(Y, ref C, (UInt32)Shift);
            MyRounds = 0;
            while(true) {
                if (!(MyRounds < Rounds))
                {
                    break;
                }

                while(true) {
                    // The base gets a random limb count of at least one, and each limb comes from
                    // SBRndGenerate, given P's lowest limb minus one as its argument when P has a
                    // single limb.
                    R.Length = (int)SBUtils.__Global.SBRndGenerate((UInt32)Math.Max(P.Length - 1, 1)) + 1;
                    if (R.Length > 0)
                    {
                        break;
                    }
                }
                var Count = R.Length;
                for (I = 1; I <= Count; I++)
                {
                    R.Digits[I - 1] = SBUtils.__Global.SBRndGenerate((P.Length > 1) ? 0 : P.Digits[0] - 1);
                }
                // Setting the low bit makes the base odd.
                R.Digits[0] = R.Digits[0] | 1;
                LMModPower(R, C, P, ref X);

                J = 0;
                IsDone = false;
                while(true) {
                    // A first value of one, or any value equal to P − 1, passes the round; a one
                    // reached after squaring fails it, as does using up the squarings at Shift.
                    if ((J == 0 && LEqual(X, A)) || LEqual(X, Y))
                    {
                        IsDone = true;
                        break;
                    }
                    if ((J > 0 && LEqual(X, A)))
                        break;
                    else
                        J = J + 1;
                    if (J >= Shift)
                        break;
                    else
                    {
                        LMult(X, X, ref xx);
                        LMod(xx, P, ref X);
                    }
                }
                if (IsDone)
                {
                    MyRounds = MyRounds + 1;
                    continue;
                }

                Result = false;
                break; // P is definitely *not* prime.
            }

            // The result is true only when all Rounds rounds have passed.
            IsDone = true;
            if (MyRounds != Rounds)
                IsDone = false;
            LDestroy(ref C);
            LDestroy(ref A);
            LDestroy(ref Y);
            LDestroy(ref R);
            LDestroy(ref X);
            LDestroy(ref xx);
            Result = IsDone;
            return Result;
        }
    }
}
