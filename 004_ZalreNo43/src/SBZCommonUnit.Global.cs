/*
 * Provides the shared constants, status codes and helpers for the zlib port, including the
 * Adler-32 checksum. adler32 takes the running checksum and splits it into two 16-bit sums. It
 * feeds bytes through the unrolled DO16 chain in groups of 16 and one at a time for the rest, and
 * reduces both sums modulo BASE once per block of up to NMAX bytes. CCheck turns negative status
 * codes into exceptions.
 */
using System;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBZCommonUnit
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        public static readonly byte[] Z_NULL = new byte[]{};
        /// <summary>
        /// A zero-terminated byte string; ZLIB_VERNUM gives the same digits in hex.
        /// </summary>
        public static readonly byte[] ZLIB_VERSION = new byte[]{(byte)'1', (byte)'.', (byte)'2', (byte)'.', 
            (byte)'4', (byte)'.', (byte)'0', (byte)0};
        public const int BASE = 65521; // largest prime smaller than 65536 
        /// <summary>
        /// The number of bytes summed between modulo reductions in adler32, kept small enough that
        /// the uint sums do not overflow first.
        /// </summary>
        public const int NMAX = 5552;
        public const int ENOUGH = 2048;
        public const int MAXD = 592;
        public const int LENGTH_CODES = 29; // number of length codes, not counting the special END_BLOCK code 
        public const int LITERALS = 256; // number of literal bytes 0..255 
        /// <summary>
        /// 256 + 1 + 29 = 286 literal/length codes, so HEAP_SIZE is 2 * 286 + 1 = 573.
        /// </summary>
        public const int L_CODES = (LITERALS + 1) + LENGTH_CODES; 
        public const int HEAP_SIZE = 2 * L_CODES + 1; // maximum heap size 
        public const int D_CODES = 30;
        public const int BL_CODES = 19;
        public const int MAX_BITS = 15;       // All code must not exceed MAX_BITS bits 		
        public const int ZLIB_VERNUM = 0x1240;

        public const int Z_NO_FLUSH = 0;
        public const int Z_PARTIAL_FLUSH = 1;
        public const int Z_SYNC_FLUSH = 2;
        public const int Z_FULL_FLUSH = 3;
        public const int Z_FINISH = 4;
        public const int Z_BLOCK = 5;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_NEED_DICT = 2;
        public const int Z_STREAM_ERROR = (-2);
        public const int Z_DATA_ERROR = (-3);
        public const int Z_MEM_ERROR = (-4);
        public const int Z_BUF_ERROR = (-5);
        public const int Z_VERSION_ERROR = (-6);
        public const int MAX_PTR = 10;
        public const int MAX_WBITS = 15;
        public const int Z_RLE = 3;
        public const int Z_FIXED = 4;
        public const int Z_DEFLATED = 8;
        public const int PRESET_DICT = 0x20; // preset dictionary flag in zlib header

        public static uint adler32(uint adler, byte[] buf, uint len)
        {
            unchecked
            {
                uint n;
                /* split Adler-32 into component sums */
                uint s1 = adler & 0xffff;
                uint s2 = (adler >> 16) & 0xffff;

                int bufIndex = 0;
                // An empty buffer returns 1, whatever value adler was passed in.
                if (SBMath.__Global.Length(buf) == 0)
                {
                    return 1;
                }

                /* do length NMAX blocks -- requires just one modulo operation */
                while (len != 0)
                {
                    // len must not exceed the length of buf. Each pass takes at most NMAX bytes
                    // and then reduces both sums.
                    if (len < NMAX)
                        n = len;
                    else
                        n = NMAX;

                    len -= n;

                    while (n >= 16)
                    {
                        DO16(ref s1, buf, bufIndex, ref s2);
                        bufIndex += 16;
                        n -= 16;
                    }
                    if (n != 0)
                    {  /* avoid modulos if none remaining */
                        do
                        {
                            s1 += buf[bufIndex++];
                            s2 += s1;
                        }
                        while ((--n) != 0);
                    }
                    s1 %= BASE;
                    s2 %= BASE;
                }
                /* return recombined sums */
                uint Result = s2 << 16 | s1;
                // For example, adler 1 and the single byte 0x61 give s1 = 98 and s2 = 98, so the
                // result is 0x00620062.
                return Result;

            }
        }

        public static byte[] zlibAllocMem(byte[] AppData, int Items, int Size)
        {
            // Returns a zero-filled array of Items * Size bytes.
            return new byte[Items * Size];
        }

        public static void zlibFreeMem(byte[] AppData, byte[] Block)
        {
            SBUtils.__Global.SetLength(ref Block, 0);
        }

        public static int CCheck(int code)
        {
            // Non-negative codes such as Z_OK and Z_STREAM_END come back unchanged; Z_DATA_ERROR
            // (-3) throws "Compression error -3".
            int Result = code;
            if (code < 0)
                throw new Exception("Compression error " + code);
            return Result;
        }

        /// <summary>
        /// Very limited imitation of memcpy() 
        /// </summary>
        public static void memcpy(byte[] dest, byte[] source, int count)
        {
            // Copies from index 0 of both arrays only; there are no offsets.
            Array.Copy(source, 0, dest, 0, count);
        }

        private static void DO16(ref uint s1, byte[] buf, int bufIndex, ref uint s2)
        {
            // DO16 splits into two DO8 calls, each DO8 into two DO4, each DO4 into two DO2, and
            // each DO2 into two DO1. Together they cover offsets 0 to 15 from bufIndex in order,
            // and the caller then advances bufIndex.
            DO8(0, ref s1, buf, bufIndex, ref s2);
            DO8(8, ref s1, buf, bufIndex, ref s2);
        }

        private static void DO8(byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2)
        {
            DO4(i, ref s1, buf, bufIndex, ref s2);
            DO4((byte)(i + 4), ref s1, buf, bufIndex, ref s2);
        }

        private static void DO4(byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2)
        {
            DO2(i, ref s1, buf, bufIndex, ref s2);
            DO2((byte)(i + 2), ref s1, buf, bufIndex, ref s2);
        }

        private static void DO2(byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2)
        {
            DO1(i, ref s1, buf, bufIndex, ref s2);
            DO1((byte)(i + 1), ref s1, buf, bufIndex, ref s2);
        }

        private static void DO1(byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2)
        {
            // Adds one byte to s1, then adds the new s1 to s2, so earlier bytes count more times
            // in s2.
            s1 = s1 + (uint)buf[bufIndex + i];
            s2 = s2 + s1;
        }
	}
}
