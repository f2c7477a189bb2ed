/*
 * Defines tag codes for ASN.1 universal and context-specific types, and converts between integers
 * and the big-endian content of INTEGER tags. asymWriteInteger wraps an existing unsigned byte
 * string, while ASN1WriteInteger encodes an int in the fewest bytes. Both put a zero byte in front
 * when the first byte has its top bit set, so the value reads as positive, and both set TagId to
 * INTEGER before storing Content. ASN1ReadInteger goes the other way and reads FContent directly.
 */
using System;
using System.Runtime.InteropServices;
using SBASN1;
using SBASN1Common;
using SBASN1Errors;
using SBStrUtils;
using SBUtils;

namespace SBASN1Tree
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        public const int SB_ASN1_BOOLEAN = 0x01;
        public const int SB_ASN1_INTEGER = 0x02;
        public const int SB_ASN1_BITSTRING = 0x03;
        public const int SB_ASN1_OCTETSTRING = 0x04;
        public const int SB_ASN1_NULL = 0x05;
        public const int SB_ASN1_OBJECT = 0x06;
        public const int SB_ASN1_REAL = 0x09;
        public const int SB_ASN1_ENUMERATED = 0x0A;
        public const int SB_ASN1_UTF8STRING = 0x0C;
        public const int SB_ASN1_NUMERICSTR = 0x12;
        public const int SB_ASN1_PRINTABLESTRING = 0x13;
        public const int SB_ASN1_T61STRING = 0x14;
        /// <summary>
        /// Both names share code 0x14, so either constant matches the same tag.
        /// </summary>
        public const int SB_ASN1_TELETEXSTRING = 0x14;
        public const int SB_ASN1_VIDEOTEXSTRING = 0x15;
        public const int SB_ASN1_IA5STRING = 0x16;
        public const int SB_ASN1_UTCTIME = 0x17;
        public const int SB_ASN1_GENERALIZEDTIME = 0x18;
        public const int SB_ASN1_GRAPHICSTRING = 0x19;
        public const int SB_ASN1_VISIBLESTRING = 0x1A;
        public const int SB_ASN1_GENERALSTRING = 0x1B;
        public const int SB_ASN1_UNIVERSALSTRING = 0x1C;
        public const int SB_ASN1_BMPSTRING = 0x1E;
        /// <summary>
        /// SEQUENCE and SET add the constructed bit 0x20 to the universal numbers 0x10 and 0x11.
        /// </summary>
        public const int SB_ASN1_SEQUENCE = 0x30;
        public const int SB_ASN1_SET = 0x31;
        public const int SB_ASN1_A0_PRIMITIVE = 0x80; // specific tags used in PKCS7
        /// <summary>
        /// For context-specific tags, 0x80 plus the tag number gives the primitive form and adding
        /// 0x20 gives the constructed form, so tag 2 is 0x82 or 0xA2.
        /// </summary>
        public const int SB_ASN1_A0 = 0xA0;
        public const int SB_ASN1_A1_PRIMITIVE = 0x81;
        public const int SB_ASN1_A1 = 0xA1;
        public const int SB_ASN1_A2_PRIMITIVE = 0x82;
        public const int SB_ASN1_A2 = 0xA2;
        public const int SB_ASN1_A3_PRIMITIVE = 0x83;
        public const int SB_ASN1_A3 = 0xA3;
        public const int SB_ASN1_A4_PRIMITIVE = 0x84;
        public const int SB_ASN1_A4 = 0xA4;
        public const int SB_ASN1_A5_PRIMITIVE = 0x85;
        public const int SB_ASN1_A5 = 0xA5;
        public const int SB_ASN1_A6_PRIMITIVE = 0x86;
        public const int SB_ASN1_A6 = 0xA6;
        public const int SB_ASN1_A7_PRIMITIVE = 0x87;
        public const int SB_ASN1_A7 = 0xA7;
        public const int SB_ASN1_A8_PRIMITIVE = 0x88;
        public const int SB_ASN1_A8 = 0xA8;

        public static void asymWriteInteger(TElASN1SimpleTag Tag, byte[] Buffer)
        {
            byte[] Buf;

            // A first byte of 0x80 or more would read as negative, so a zero byte goes in front:
            // {0x80, 0x01} becomes {0x00, 0x80, 0x01}. The new array starts zeroed, which supplies
            // that byte.
            if (!(Buffer[0] < 128))
            {
                Buf = new byte[SBMath.__Global.Length(Buffer) + 1];
                Array.Copy(Buffer, 0, Buf, 1, SBMath.__Global.Length(Buffer));
            }
            else
            {
                Buf = new byte[SBMath.__Global.Length(Buffer)];
                Array.Copy(Buffer, 0, Buf, 0,
                    SBMath.__Global.Length(Buffer));
            }
            Tag.TagId = SB_ASN1_INTEGER;
            Tag.Content = Buf;
        }

        public static int ASN1ReadInteger(TElASN1SimpleTag Tag)
        {
            unchecked
            {
                byte[] Content = Tag.FContent;
                int ALen = SBMath.__Global.Length(Content);

                int A; int i;
                A = 0;
                i = 0;
                // Takes bytes from the end, with the last byte lowest: {0x01, 0x02} gives 0x0102 =
                // 258, and empty content gives 0.
                while ((ALen > 0) && (i < 5))
                {
                    A |= Content[ALen - 1] << (i * 8);
                    ALen--;
                    i++;
                }
                return A;
            }
        }

        public static void ASN1WriteInteger(TElASN1SimpleTag Tag, int Value)
        {
            byte[] Buffer;

            Tag.TagId = SB_ASN1_INTEGER;
            Buffer = new byte[4];
            Buffer[0] = (byte)(Value >> 24);
            Buffer[1] = (byte)((Value >> 16) & 0xff);
            Buffer[2] = (byte)((Value >> 8) & 0xff);
            Buffer[3] = (byte)(Value & 0xff);
            // Strips leading zero bytes to get the shortest form: 200 gives {0,0,0,0xC8}, then
            // {0xC8}, and the branch below makes it {0x00, 0xC8}.
            while ((SBMath.__Global.Length(Buffer) > 0) && (Buffer[0] == 0))
                Buffer = SBUtils.__Global.CloneBuffer(Buffer, 
                    1, SBMath.__Global.Length(Buffer) - 1);
            // Value 0 strips down to nothing and is written as the single byte 0x00.
            if (SBMath.__Global.Length(Buffer) == 0)
            {
                SBUtils.__Global.SetLength(ref Buffer, 1);
                Buffer[0] = 0;
            }
            else if (!(Buffer[0] < 128))
            {
                SBUtils.__Global.SetLength(ref Buffer, SBMath.__Global.Length(Buffer) + 1);
                // Shifts the bytes one place right inside the grown buffer before the zero is
                // placed in front; Array.Copy handles the overlap between source and destination.
                Array.Copy(Buffer, 0, Buffer, 1, SBMath.__Global.Length(Buffer) - 1);
                Buffer[0] = 0;
            }
            Tag.Content = Buffer;
        }
    }
}
