/*
 * Computes a table-driven CRC-32 over Size bytes of Buffer, starting at AIndex. The register
 * starts at all ones, takes in one byte per step through CRC32Table, and is inverted at the end.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCRC
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class __Global
    {
       public static uint CRC32(byte[] Buffer, int AIndex, int Size)
       {
            unchecked
            {
                int i;

                uint Result = 0xFFFFFFFF;
                int EndIndex = Size - 1;
                i = 0;
                // A Size of zero or less skips the loop and returns ~0xFFFFFFFF, which is 0.
                if (!(i > EndIndex))
                {
                    EndIndex++;
                    do
                    {
                        Result = CRC32Table[(int)(Result ^ Buffer[AIndex + i]) & 0xFF] ^
                            (Result >> 8);
                        i++;
                    }
                    while (!(i == EndIndex));
                }
                return ~Result;
            }
       }
    }
}
