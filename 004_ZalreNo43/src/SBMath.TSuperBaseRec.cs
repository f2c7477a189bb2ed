/*
 * Holds one value split into low and high 32-bit halves.
 */
namespace SBMath
{
    using System.Runtime.CompilerServices;

    public struct TSuperBaseRec
    {
        public uint Lo;
        public uint Hi;
    }
}
