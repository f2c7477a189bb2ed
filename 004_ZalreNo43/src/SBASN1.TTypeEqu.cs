/*
 * Pairs two tags, each a type code, tag bytes and a size, and keeps its own copies of both byte
 * arrays.
 */
using System;
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBASN1
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class TTypeEqu
    {
        public short TagType1; public short TagType2;
        public byte[] Tag1; public byte[] Tag2;
        public int TagSize1; public int TagSize2;

        public TTypeEqu(short aTagType1, byte[] aTag1, int aTagSize1, 
            short aTagType2, byte[] aTag2, int aTagSize2)
        {
            TagType1 = aTagType1; TagType2 = aTagType2; 
                TagSize1 = aTagSize1; TagSize2 = aTagSize2;
            // Each size sets both the new array's length and the number of bytes copied, so a
            // source array shorter than its size makes Array.Copy throw.
            Tag1 = new byte[TagSize1]; Tag2 = new byte[TagSize2];
            Array.Copy(aTag1, 0, Tag1, 0, TagSize1);
            Array.Copy(aTag2, 0, Tag2, 0, TagSize2);
        }
    }
}
