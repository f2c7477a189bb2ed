/*
 * Groups one operation's state: an expanded key, a jagged key array, a vector, and buffered tail
 * bytes with counters.
 */
namespace SB3DES
{
    using System.Runtime.CompilerServices;

    public struct T3DESContext
    {
        public SB3DES.T3DESExpandedKey ExpandedKey;
        public uint[][] ExpandedKeyEx;
        public byte[] Vector;
        public byte[] Tail;
        public uint TailLen;
        public int BytesLeft;
    }
}
