/*
 * Pairs a Code value with a Len value, and the constructor sets both in that order.
 */
namespace SBZCommonUnit
{
    using System.Runtime.CompilerServices;

    public struct ct_data_s
    {
        public int Code;
        public int Len;
        public ct_data_s(int Value1, int Value2)
        {
            this.Code = Value1;
            this.Len = Value2;
        }
    }
}
