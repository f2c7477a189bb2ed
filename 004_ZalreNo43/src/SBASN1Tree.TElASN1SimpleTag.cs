/*
 * A leaf ASN.1 node holding raw content bytes. SaveToBuffer writes the identifier byte, a DER
 * length and the content, or only the content when FWriteHeader is false. It follows a two-call
 * pattern: when Size is smaller than needed it returns false and sets Size to the required count,
 * and the caller retries.
 */
using System;
using System.Runtime.InteropServices;

namespace SBASN1Tree
{
    /// \cond

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElASN1SimpleTag : TElASN1CustomTag
    {
        protected internal byte[] FContent;

        /// <summary>
        /// Starts from the shared empty buffer, so Content is not null after construction.
        /// </summary>
        public TElASN1SimpleTag() { FContent = SBUtils.__Global.EmptyBuffer; }

        /// <summary>
        /// Writes the tag in DER (or its content only if WriteHeader is false).
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            int i;
            int ContentLen = (FContent != null) ? FContent.Length : 0;
            int LenSize = 0;
            if (FWriteHeader)
            {
                LenSize = 1;
                if (ContentLen > 127)
                {
                    // LenSize counts the 0x8n byte plus one byte per significant length byte, so
                    // 300 needs two bytes and LenSize is 3.
                    for (i = ContentLen; i > 0; i >>= 8)
                        LenSize++;
                }
            }
            // One byte is reserved for FTagId, so only single-byte identifiers are written.
            int HeaderSize = FWriteHeader ? LenSize + 1 : 0;
            if (Size < ContentLen + HeaderSize)
            {
                Size = ContentLen + HeaderSize;
                return false;
            }
            // A caller's buffer that is long enough is reused; otherwise it is replaced with a new
            // one.
            if ((Buffer == null) || (Buffer.Length < ContentLen + HeaderSize))
                Buffer = new byte[ContentLen + HeaderSize];
            if (FWriteHeader)
            {
                Buffer[0] = FTagId;
                if (ContentLen <= 127)
                {
                    Buffer[1] = (byte)ContentLen;
                }
                else
                {
                    Buffer[1] = (byte)(0x80 + (LenSize - 1));
                    // The length is written big-endian: for 300, Buffer[1] = 0x82, Buffer[2] =
                    // 0x01 and Buffer[3] = 0x2C.
                    for (i = 2; i <= LenSize; i++) Buffer[i] = (byte)((ContentLen >> ((LenSize - i) * 8)) & 0xFF);
                }
            }
            if (ContentLen > 0)
                SBUtils.__Global.Move(FContent, 0, Buffer, HeaderSize, ContentLen);
            // Size reports the bytes actually written, which may be fewer than Buffer.Length.
            Size = ContentLen + HeaderSize;
            return true;
        }

        /// <summary>
        /// The tag content (INTEGER: big-endian bytes; BIT STRING: the unused-bits byte first).
        /// </summary>
        public byte[] Content { get { return FContent; } set { FContent = value; } }
    }
    /// \endcond
}
