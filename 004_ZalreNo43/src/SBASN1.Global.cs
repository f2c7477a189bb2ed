/*
 * Encodes ASN.1 values as BER/DER tag-length-value bytes in two separate ways. The asn1Add*
 * routines stream each element through the shared asn1WriteFunc delegate, which must be set
 * beforehand. asn1AddTag does the real work and consults the static equivalence list filled by
 * asn1AddTypeEqu, so custom tags can get INTEGER trimming or a BIT STRING unused-bits byte.
 * Constructed elements opened there with length 0 use indefinite length, and each must be closed
 * with asn1CloseConstrained after its contents. The Write* routines instead return finished byte
 * arrays: WriteSize builds the length field, and WritePrimitive and WritePrimitiveSeq join tag,
 * length and content, so nested structures are built by encoding the children first and passing
 * the results to WriteSequence, WriteSet or WriteA0.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;
using SBWinCrypt;

namespace SBASN1
{
    /// <summary>
    /// Global variables and routines.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        /// <summary>
        /// Sink for every asn1Add* routine and for WriteRevertBytes and WriteRepackedBits. Each
        /// call passes the target stream, a source buffer, a byte count and a start index into that
        /// buffer. It is static and shared, so it must be assigned before any of those routines
        /// run; invoking it while null throws NullReferenceException.
        /// </summary>
        public static asn1tWriteFunc asn1WriteFunc;
        /// <summary>
        /// General boolean type (len = 1)
        /// </summary>
        public const int asn1Boolean = 1;
        /// <summary>
        /// General integer type
        /// </summary>
        public const int asn1Integer = 2;
        /// <summary>
        /// General bit string
        /// </summary>
        public const int asn1BitStr = 3;
        /// <summary>
        /// General octet data string
        /// </summary>
        public const int asn1OctetStr = 4;
        /// <summary>
        /// NULL primitive
        /// </summary>
        public const int asn1NULL = 5;
        /// <summary>
        /// Object identificator
        /// </summary>
        public const int asn1Object = 6;
        /// <summary>
        /// Real floating
        /// </summary>
        public const int asn1Real = 9;
        /// <summary>
        /// Enumerated integer
        /// </summary>
        public const int asn1Enumerated = 10;
        /// <summary>
        /// UTF8 string type
        /// </summary>
        public const int asn1UTF8String = 12;
        /// <summary>
        /// Sequence type
        /// </summary>
        public const int asn1Sequence = 16;
        /// <summary>
        /// Set type
        /// </summary>
        public const int asn1Set = 17;
        /// <summary>
        /// Numeric string
        /// </summary>
        public const int asn1NumericStr = 18;
        /// <summary>
        /// Printable string
        /// </summary>
        public const int asn1PrintableStr = 19;
        /// <summary>
        /// T61 string (Teletex)
        /// </summary>
        public const int asn1T61String = 20;
        /// <summary>
        /// Teletex (T61) string
        /// </summary>
        public const int asn1TeletexStr = 20;
        /// <summary>
        /// IA5 (ascii) string
        /// </summary>
        public const int asn1IA5String = 22;
        /// <summary>
        /// UTC time type
        /// </summary>
        public const int asn1UTCTime = 23;
        /// <summary>
        /// Generalized time type
        /// </summary>
        public const int asn1GeneralizedTime = 24;
        /// <summary>
        /// Visible string
        /// </summary>
        public const int asn1VisibleStr = 26;
        /// <summary>
        /// General string
        /// </summary>
        public const int asn1GeneralStr = 27;
        /// <summary>
        /// Context-specific tag numbers [0] to [8]. They hold only the tag number, so a caller adds
        /// the class and constructed bits itself, as WriteA0 does with 0x80 | 0x20 to get 0xA0.
        /// </summary>
        public const int asn1A0 = 0;
        public const int asn1A1 = 1;
        public const int asn1A2 = 2;
        public const int asn1A3 = 3;
        public const int asn1A4 = 4;
        public const int asn1A5 = 5;
        public const int asn1A6 = 6;
        public const int asn1A7 = 7;
        public const int asn1A8 = 8;
        /// <summary>
        /// Universal tag types
        /// </summary>
        public const int asn1tUniversal = 0;
        /// <summary>
        /// application-wide tag type
        /// </summary>
        public const int asn1tApplication = 1;
        /// <summary>
        /// context-specific tag type
        /// </summary>
        public const int asn1tSpecific = 2;
        /// <summary>
        /// private tag type
        /// </summary>
        public const int asn1tPrivate = 3;
        /// <summary>
        /// end of construction.
        /// </summary>
        public const int asn1tEOC = 4;
        internal const int asn1MaxTagSize = 100;

        /// <summary>
        /// Tag equivalences registered by asn1AddTypeEqu and read by IsUniType. It is static, so
        /// every entry stays in force for all later encoding calls, and this class only ever adds
        /// to it.
        /// </summary>
        internal static ArrayList EquList = new ArrayList();
        /// <summary>
        /// Two tags match when class, size and the first TagSize bytes are all equal; Tag1 and Tag2
        /// must each hold at least TagSize bytes.
        /// </summary>
        internal static bool CompareTypes(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
        {
            int I;
            bool Result = false;
            if ((TagType1 != TagType2) || (TagSize1 != TagSize2))
                return Result;
            int iHigh1 = TagSize1;
            for (I = 0; I < iHigh1; I++)
            {
                if (Tag1[I] != Tag2[I])
                    return Result;
            }
            Result = true;
            return Result;
        }

        internal static bool IsUniType(short TagType, byte[] Tag, int TagSize, byte Uni)
        {
            int i;
            TTypeEqu ti;
            // The loop restarts from the first entry after every substitution (i is set to 0, then
            // incremented to 1), so a chain of mappings is followed to its end. With entries
            // [1]→[2] and [2]→INTEGER, a context tag [1] is treated as INTEGER. The loop stops
            // only when a full pass finds no match.
            i = 1;
            while (!(i > EquList.Count))
            {
                ti = EquList[i - 1] as TTypeEqu;
                if (CompareTypes(TagType, Tag, TagSize, ti.TagType1, ti.Tag1, ti.TagSize1))
                {
                    TagType = ti.TagType2;
                    Tag = ti.Tag2;
                    TagSize = ti.TagSize2;
                    i = 0;
                }
                i++;
            }
            // After resolving, the tag counts as universal type Uni only if it has universal class
            // and a single byte equal to Uni. The reassignments above change local copies, not the
            // caller's values.
            bool Result = (TagType == 0) && (TagSize == 1) && (Tag[0] == Uni);
            return Result;
        }

        /// <summary>
        /// Counts significant bits by shifting right until zero, e.g. 300 (binary 100101100) gives
        /// 9; zero and negative inputs give 0.
        /// </summary>
        internal static int noOfBits(int Bits)
        {
            int Result = 0;
            while (Bits > 0)
            {
                Bits >>= 1;
                Result++;
            }
            return Result;
        }

        /// <summary>
        /// Writes one tag-length-value element through asn1WriteFunc. Returns false without writing
        /// anything when TagSize is below 1 or a multi-byte tag starts with a zero byte, and true
        /// otherwise. Data is only read for primitive elements with Size above 0; Revert means Data
        /// holds its least significant byte first and is written back to front.
        /// </summary>
        public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] byte[] Data, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool Revert, [System.Runtime.InteropServices.DefaultParameterValue(0)] int BitRest)
        {
            bool Result = false;
            if (TagSize < 1)
                return Result;
            byte b;
            // Identifier byte: class in bits 7-6, constructed flag in bit 5. For example,
            // context-specific (2), constructed, tag 0 gives 0x80 | 0x20 = 0xA0.
            b = (byte)(((TagType - (int)asn1tUniversal) << 6) | ((TagConstrained == true ? 1 : 0) << 5));
            int i;

            // Tag numbers up to 30 fit in the low five bits. Larger or multi-byte tags use the
            // escape value 0x1F, followed by the tag number in base-128 groups from
            // WriteRepackedBits, with leading zero bytes dropped and byte order set by
            // asn1RevertTagBytes.
            if (TagSize == 1 && (Tag[0] < 31))
            {
                b |= Tag[0];
                i = b;
                // Only the first of the integer's BitConverter bytes is written, which is its low
                // byte on little-endian platforms.
                asn1WriteFunc(Stream, BitConverter.GetBytes(i), 1, 0);
            }
            else
            {
                if (Tag[0] == 0)
                    return Result;
                b |= 0x1F;
                i = b;
                asn1WriteFunc(Stream, BitConverter.GetBytes(i), 1, 0);
                WriteRepackedBits(Stream, Tag, TagSize, asn1RevertTagBytes, true);
            }
            int inLen = Size;
            int Start = 0;
            byte b2;
            if ((Size > 0) && !TagConstrained)
            {
                // Start points at the most significant data byte, which is the last index when
                // Data is stored low byte first.
                if (Revert)
                    Start = Size - 1;
                else
                    Start = 0;
                // BIT STRING content has an extra leading byte for the unused-bit count, so the
                // length grows by one. IsUniType lets tags mapped by asn1AddTypeEqu get the same
                // treatment.
                if (IsUniType(TagType, Tag, TagSize, asn1BitStr))
                    inLen++;
                // INTEGER content is trimmed to minimal two's complement: a leading 0x00 before a
                // byte with bit 7 clear, or 0xFF before a byte with bit 7 set, carries no
                // information and is dropped, keeping at least one byte. For asn1AddInt(5) the
                // bytes 05 00 00 00, read from the end, shrink to 05, so the output is 02 01 05;
                // for -1, FF FF FF FF shrinks to FF.
                if (IsUniType(TagType, Tag, TagSize, asn1Integer))
                {
                    while (inLen > 1)
                    {
                        if (Revert)
                            b2 = Data[Start - 1];
                        else
                            b2 = Data[Start + 1];
                        if (((Data[Start] == 0) && ((b2 & 0x80) == 0)) || ((Data[Start] == 0xFF) && ((b2 & 0x80) == 0x80)))
                        {
                            inLen--;
                            if (Revert)
                                Start--;
                            else
                                Start++;
                        }
                        else
                            break;
                    }
                }
            }
            // A zero length on a constructed element writes 0x80, the indefinite-length form,
            // which asn1CloseConstrained must later end. A constructed element given a Size above
            // 0 gets that definite length instead, because the trimming block above is skipped for
            // it.
            if (inLen <= 0)
            {
                if (TagConstrained)
                    b2 = 0x80;
                else
                    b2 = 0x00;
                i = b2;
                asn1WriteFunc(Stream, BitConverter.GetBytes(i), 1, 0);
            }
            else if (inLen <= 127)
            {
                b2 = (byte)inLen;
                i = b2;
                asn1WriteFunc(Stream, BitConverter.GetBytes(i), 1, 0);
            }
            else
            {
                // Long form: 0x80 plus the number of bytes needed for the length, then those bytes
                // most significant first. For 300, noOfBits gives 9 and (9 + 7) >> 3 gives 2, so
                // the output is 0x82 0x01 0x2C on a little-endian platform.
                b2 = (byte)(0x80 + ((noOfBits(inLen) + 7) >> 3));
                if (b2 == 255)
                    throw new EASN1Error("Data size too large");
                i = b2;
                asn1WriteFunc(Stream, BitConverter.GetBytes(i), 1, 0);
                WriteRevertBytes(Stream, BitConverter.GetBytes(inLen), b2 & 0x7F);
            }
            if ((Size > 0) && !TagConstrained)
            {
                // The unused-bit count goes first, and inLen is reset to Size so that exactly the
                // caller's data bytes follow.
                if (IsUniType(TagType, Tag, TagSize, asn1BitStr))
                {
                    asn1WriteFunc(Stream, BitConverter.GetBytes(BitRest), 1, 0);
                    inLen = Size;
                }
                // When reverted, WriteRevertBytes emits Data[inLen-1] down to Data[0]; trimming
                // removed only high indices, so those are the bytes kept. Otherwise inLen bytes
                // are written from Start, which skips the trimmed leading bytes.
                if (Revert)
                {
                    WriteRevertBytes(Stream, Data, inLen);
                }
                else
                {
                    asn1WriteFunc(Stream, Data, inLen, Start);
                }
            }
            Result = true;
            return Result;
        }

        public static void asn1ParseStream(byte[] Stream, asn1tCallBackFunc CallBack)
        {
        }

        /// <summary>
        /// Single-byte tag form; it wraps the tag byte in a one-element array.
        /// </summary>
        public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte Tag, int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] byte[] Data, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool Revert, [System.Runtime.InteropServices.DefaultParameterValue(0)] int BitRest)
        {
            bool Result;
            Result = asn1AddTag(Stream, TagType, TagConstrained, (new Byte[] { Tag }), 1, Size, Data, Revert, BitRest);
            return Result;
        }

        /// <summary>
        /// Encodes a universal INTEGER from the four BitConverter bytes of Value. Revert defaults
        /// to true because those bytes come low byte first on little-endian platforms, and
        /// asn1AddTag trims them to the shortest form.
        /// </summary>
        public static bool asn1AddInt(byte[] Stream, int Value, [System.Runtime.InteropServices.DefaultParameterValue(true)] bool Revert)
        {
            bool Result = asn1AddTag(Stream, 0, false, (byte)asn1Integer, sizeof(int), BitConverter.GetBytes(Value), Revert, 0);
            return Result;
        }

        /// <summary>
        /// The content byte is 0x01 for true and 0x00 for false.
        /// </summary>
        public static bool asn1AddBool(byte[] Stream, bool Value)
        {
            bool Result = asn1AddTag(Stream, 0, false, (byte)asn1Boolean, 1, (new byte[] { (byte)((Value == true) ? 1 : 0) }), false, 0);
            return Result;
        }

        /// <summary>
        /// VisibleString (tag 26) of the raw bytes. A null Value gives Size 0, so only the tag byte
        /// and a 0x00 length are written.
        /// </summary>
        public static bool asn1AddStr(byte[] Stream, byte[] Value){
            int k;
            if (Value != null)
                k = Value.Length;
            else
                k = 0;
            bool Result = asn1AddTag(Stream, 0, false, (byte)asn1VisibleStr, k, Value, false, 0);
            return Result;
        }
        /// <summary>
        /// OCTET STRING of the first Size bytes of Value.
        /// </summary>
        public static bool asn1AddBuf(byte[] Stream, byte[] Value, int Size)
        {
            bool Result;
            Result = asn1AddTag(Stream, 0, false, (byte)asn1OctetStr, Size, Value, false, 0);
            return Result;
        }

        /// <summary>
        /// Opens a constructed SEQUENCE with indefinite length (identifier 0x30, length 0x80); the
        /// contents added next must be followed by asn1CloseConstrained.
        /// </summary>
        public static bool asn1AddSeq(byte[] Stream)
        {
            bool Result;
            Result = asn1AddConstrained(Stream, 0, (byte)asn1Sequence, 0);
            return Result;
        }

        /// <summary>
        /// Same as asn1AddSeq, but for SET (identifier 0x31).
        /// </summary>
        public static bool asn1AddSet(byte[] Stream)
        {
            bool Result;
            Result = asn1AddConstrained(Stream, 0, (byte)asn1Set, 0);
            return Result;
        }

        /// <summary>
        /// Writes only the header of a constructed element. With the default Size of 0 the length
        /// is indefinite and asn1CloseConstrained must end it; with any other Size, the caller must
        /// add exactly that many content bytes.
        /// </summary>
        public static bool asn1AddConstrained(byte[] Stream, short TagType, byte[] Tag, int TagSize, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Size)
        {
            bool Result;
            Result = asn1AddTag(Stream, TagType, true, Tag, TagSize, Size, null, false, 0);
            return Result;
        }

        public static bool asn1AddConstrained(byte[] Stream, short TagType, byte Tag, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Size)
        {
            bool Result;
            Result = asn1AddConstrained(Stream, TagType, (new byte[] { Tag }), 1, Size);
            return Result;
        }

        /// <summary>
        /// Writes the two zero bytes of the end-of-contents marker, which ends the innermost open
        /// indefinite-length element, so calls must pair up and nest with the asn1Add* openers.
        /// </summary>
        public static void asn1CloseConstrained(byte[] Stream)
        {
            asn1WriteFunc(Stream, BitConverter.GetBytes((ushort)0), 2, 0);
        }

        /// <summary>
        /// Registers that tags matching the first class, bytes and size are treated as the second
        /// for the INTEGER and BIT STRING handling in asn1AddTag.
        /// </summary>
        public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
        {
            TTypeEqu Item;
            Item = new TTypeEqu(TagType1, Tag1, TagSize1, TagType2, Tag2, TagSize2);
            EquList.Add(Item);
        }

        /// <summary>
        /// Maps a tag to a universal type number. For example, passing asn1tSpecific, {1}, 1 and
        /// asn1Integer makes context tag [1] get trimmed like an INTEGER.
        /// </summary>
        public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, byte Tag2)
        {
            asn1AddTypeEqu(TagType1, Tag1, TagSize1, 0, (new byte[] { Tag2 }), 1);
        }

        /// <summary>
        /// Concatenates already-encoded elements under identifier 0x30, which is SEQUENCE with the
        /// constructed bit 0x20.
        /// </summary>
        public static byte[] WriteSequence(byte[][] Strings)
        {
            byte[] Result;
            Result = WritePrimitiveSeq((byte)(asn1Sequence | 0x20), Strings);
            return Result;
        }

        /// <summary>
        /// Each list item is cast with as, so an item that is not a byte array becomes null and
        /// adds nothing. The guard before the do-while skips the copy for an empty list, giving 30
        /// 00.
        /// </summary>
        public static byte[] WriteSequence(ArrayList Values)
        {
            byte[] Result;
            byte[][] Strings;
            int i;
            Strings = new byte[Values.Count][];
            {
                i = 0;
                int iHigh4 = Values.Count - 1;
                if (i <= iHigh4)
                {
                    iHigh4++;
                    do
                    {
                        Strings[i] = Values[i] as byte[];
                        i++;
                    } while (i != iHigh4);
                }
            }
            Result = WritePrimitiveSeq((byte)(asn1Sequence | 0x20), Strings);
            return Result;
        }

        /// <summary>
        /// Identifier 0x31: SET with the constructed bit.
        /// </summary>
        public static byte[] WriteSet(byte[][] Strings)
        {
            byte[] Result;
            Result = WritePrimitiveSeq((byte)(asn1Set | 0x20), Strings);
            return Result;
        }

        /// <summary>
        /// Identifier 0xA0: context-specific, constructed, tag [0].
        /// </summary>
        public static byte[] WriteA0(byte[][] Strings)
        {
            byte[] Result;
            Result = WritePrimitiveSeq((byte)(0x80 | asn1A0 | 0x20), Strings);
            return Result;
        }

        /// <summary>
        /// Wraps one already-encoded element in an explicit [0] (0xA0) tag.
        /// </summary>
        public static byte[] WriteExplicit(byte[] Data)
        {
            byte[] Result;
            Result = WritePrimitive((byte)(0x80 | asn1A0 | 0x20), Data);
            return Result;
        }

        /// <summary>
        /// Treats Data as an unsigned big-endian magnitude: if its first byte has bit 7 set, a 0x00
        /// is prepended so the value stays positive, e.g. {0x80} gives 02 02 00 80. Null or empty
        /// input gives 02 01 00. Leading zero bytes already present are kept.
        /// </summary>
        public static byte[] WriteInteger(byte[] Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            if (l == 0)
            {
                Result = new byte[1]{(byte)0};
            }
            else if (Data[0] >= 128)
            {
                Result = new byte[l + 1];
                Result[0] = (byte)0;
                SBUtils.__Global.Move(Data, 0, Result, 1, l);
            }
            else
            {
                Result = new byte[l];
                SBUtils.__Global.Move(Data, 0, Result, 0, l);
            }
            Result = WritePrimitive((byte)asn1Integer, Result);
            return Result;
        }

        /// <summary>
        /// Builds the shortest big-endian two's complement content, then wraps it as INTEGER.
        /// </summary>
        public static byte[] WriteInteger(int Number)
        {
            byte[] Data;
            int Start;
            byte[] Result;
            if (Number == 0)
            {
                Data = WriteInteger(new byte[1] { (byte)0 });
            }
            else
            {
                Data = new byte[sizeof(int)];
                SBUtils.__Global.FillChar(Data, Data.Length, (byte)0, 0);
                // Bytes are filled from the end, low byte first, using an arithmetic shift. 300
                // writes 2C, then 01, and stops at 0, leaving 01 2C. For -129, 7F is written
                // first; Number is now -1, but 7F lacks the sign bit, so FF follows and the loop
                // stops, leaving FF 7F.
                Start = Data.Length - 1;
                // a negative number stops once only 0xFF bytes are left and the byte written last carries the sign
                while (Number != 0 && (Number != -1 || Start == Data.Length - 1 || Data[Start + 1] < 128))
                {
                    Data[Start] = (byte)(Number & 0xFF);
                    Number >>= 8;
                    Start--;
                }
                // Keeps only the written bytes, from Start + 1 to the end.
                Data = SBUtils.__Global.CloneBuffer(Data, Start + 1, Data.Length - Start - 1);
                // After the loop, Number is 0 for positive input and -1 for negative input.
                // Negatives are wrapped directly. Positives go through WriteInteger(byte[]), which
                // adds a 0x00 when the top bit is set, so 128 becomes 02 02 00 80.
                Data = (Number < 0) ? WritePrimitive((byte)asn1Integer, Data) : WriteInteger(Data);
            }
            Result = Data;
            return Result;
        }

        /// <summary>
        /// Data must already hold the encoded OID content bytes; they are wrapped unchanged under
        /// tag 6.
        /// </summary>
        public static byte[] WriteOID(byte[] Data)
        {
            byte[] Result;
            Result = WritePrimitive((byte)asn1Object, Data);
            return Result;
        }

        /// <summary>
        /// The string overloads convert through BytesOfString and wrap the result; the byte[]
        /// overloads below write their bytes as given.
        /// </summary>
        public static byte[] WritePrintableString(string Data)
        {
            byte[] Result;
            Result = WriteStringPrimitive((byte)asn1PrintableStr, Data);
            return Result;
        }

        public static byte[] WriteUTF8String(string Data)
        {
            byte[] Result;
            Result = WriteStringPrimitive((byte)asn1UTF8String, Data);
            return Result;
        }

        public static byte[] WriteIA5String(string Data)
        {
            byte[] Result;
            Result = WriteStringPrimitive((byte)asn1IA5String, Data);
            return Result;
        }

        public static byte[] WritePrintableString(byte[] Data)
        {
            byte[] Result;
            Result = WritePrimitive((byte)asn1PrintableStr, Data);
            return Result;
        }

        public static byte[] WriteUTF8String(byte[] Data)
        {
            byte[] Result;
            Result = WritePrimitive((byte)asn1UTF8String, Data);
            return Result;
        }

        public static byte[] WriteIA5String(byte[] Data)
        {
            byte[] Result;
            Result = WritePrimitive((byte)asn1IA5String, Data);
            return Result;
        }


        /// <summary>
        /// The text is written as given, so the caller must supply it already in UTCTime form.
        /// </summary>
        public static byte[] WriteUTCTime(string Data)
        {
            byte[] Result;
            Result = WriteStringPrimitive((byte)asn1UTCTime, Data);
            return Result;
        }

        /// <summary>
        /// Builds the text YYYYMMDDHHMMSSZ from T's fields as they stand, appending 'Z' whatever
        /// T.Kind is and adding no fractional seconds. For a four-digit year that is 15 ASCII
        /// bytes.
        /// </summary>
        public static byte[] WriteGeneralizedTime(DateTime T)
        {
            byte[] Result;
            byte[] b;
            StringBuilder sb = new StringBuilder()  ;
            sb.Append(T.Year.ToString());
            sb.Append(TwoDigits((ushort)T.Month));
            sb.Append(TwoDigits((ushort)T.Day));
            sb.Append(TwoDigits((ushort)T.Hour));
            sb.Append(TwoDigits((ushort)T.Minute));
            sb.Append(TwoDigits((ushort)T.Second));
            sb.Append('Z');
            b = Encoding.ASCII.GetBytes(sb.ToString());
            int l;
            if (b != null)
                l = b.Length;
            else
                l = 0;
            byte[] b2;
            b2 = new byte[l];
            SBUtils.__Global.Move(b, 0, b2, 0, l);
            Result = WritePrimitive((byte)asn1GeneralizedTime, b2);
            return Result;
        }

        /// <summary>
        /// Encodes a definite length: below 128 as one byte; 128-255 as 0x81 and one byte;
        /// 256-65535 as 0x82 and two bytes; larger values as 0x83 or 0x84 followed by three or four
        /// bytes, most significant first. For example, 300 gives 82 01 2C and 65536 gives 83 01 00
        /// 00.
        /// </summary>
        public static byte[] WriteSize(uint Size)
        {
            byte[] Result;
            if (Size < 128)
            {
                Result = new byte[1];
                Result[0] = (byte)Size;
            }
            else if ((Size >= 128) && (Size < 256))
            {
                Result = new byte[2];
                Result[0] = (byte)0x81;
                Result[1] = (byte)Size;
            }
            else if (Size >= 65536)
            {
                // Three bytes cover values up to 0xFFFFFF; from 0x1000000 up, four are used.
                int n = (Size >= 0x1000000) ? 4 : 3;
                Result = new byte[n + 1];
                Result[0] = (byte)(0x80 + n);
                for (int i = 1; i <= n; i++)
                    Result[i] = (byte)(Size >> ((n - i) * 8));
            }
            else
            {
                Result = new byte[3];
                Result[0] = (byte)0x82;
                Result[1] = (byte)(Size >> 8);
                Result[2] = (byte)(Size & 0xFF);
            }
            return Result;
        }

        public static byte[] WriteBitString(byte[] Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            byte[] s;
            // The length counts one extra content byte, the unused-bit count. That byte is always
            // 0 here, so only whole bytes can be encoded: {0xAB} gives 03 02 00 AB.
            s = WriteSize((uint)(l + 1));
            Result = new byte[1 + s.Length + 1 + l];
            Result[0] = (byte)asn1BitStr;
            SBUtils.__Global.Move(s, 0, Result, 1, s.Length);
            Result[1 + s.Length] = (byte)0;
            SBUtils.__Global.Move(Data, 0, Result, 1 + s.Length + 1, l);
            return Result;
        }

        public static byte[] WriteOctetString(string Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            byte[] Size;
            // The length is the character count; ASCII encoding gives one byte per character, so
            // it matches the number of bytes copied.
            Size = WriteSize((uint)l);
            Result = new byte[1 + Size.Length + l];
            Result[0] = (byte)asn1OctetStr;
            SBUtils.__Global.Move(Size, 0, Result, 1, Size.Length);
            SBUtils.__Global.Move(Encoding.ASCII.GetBytes(Data), 0, Result, 1 + Size.Length, l);
            return Result;
        }

        public static byte[] WriteOctetString(byte[] Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            byte[] Size;
            Size = WriteSize((uint)(l));
            Result = new byte[1 + Size.Length + l];
            Result[0] = (byte)asn1OctetStr;
            SBUtils.__Global.Move(Size, 0, Result, 1, Size.Length);
            SBUtils.__Global.Move(Data, 0, Result, 1 + Size.Length, l);
            return Result;
        }

        public static byte[] WriteVisibleString(string Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            byte[] Size;
            // The content is the string's bytes followed by one space (0x20), so the length is one
            // more than the character count. A two-character string gives 1A 03, its two bytes,
            // then 20.
            Size = WriteSize((uint)(l + 1));
            Result = new byte[1 + Size.Length + l + 1];
            Result[0] = (byte)asn1VisibleStr;
            SBUtils.__Global.Move(Size, 0, Result, 1, Size.Length);
            SBUtils.__Global.Move(SBUtils.__Global.BytesOfString(Data), 0, Result, 1 + Size.Length, l);
            Result[1 + Size.Length + l] = (byte)32;
            return Result;
        }

        /// <summary>
        /// Uses 0xFF for true, the DER form, whereas asn1AddBool writes 0x01.
        /// </summary>
        public static byte[] WriteBoolean(bool Data)
        {
            byte[] Result;

            Result = new byte[3];
            Result[0] = (byte)asn1Boolean;
            Result[1] = (byte)1;
            if (Data)
                Result[2] = (byte)0xFF;
            else 
                Result[2] = (byte)0;
            return Result;
        }

        public static byte[] WriteNULL()
        {
            byte[] Result;
            Result = new byte[2];
            Result[0] = (byte)asn1NULL;
            Result[1] = (byte)0;
            return Result;
        }

        /// <summary>
        /// Tag is written verbatim as one byte, so it must already include the class and
        /// constructed bits, and tag numbers above 30 cannot be expressed here. Null Data is
        /// treated as empty, giving the tag followed by 00.
        /// </summary>
        public static byte[] WritePrimitive(byte Tag, byte[] Data)
        {
            byte[] Result;
            int l;
            if (Data != null)
                l = Data.Length;
            else
                l = 0;
            byte[] Size;
            Size = WriteSize((uint)l);
            Result = new byte[1 + Size.Length + l];
            Result[0] = Tag;
            SBUtils.__Global.Move(Size, 0, Result, 1, Size.Length);
            SBUtils.__Global.Move(Data, 0, Result, 1 + Size.Length, l);
            return Result;
        }

        /// <summary>
        /// Copies BytesOfString's result into a new array of the same length before wrapping it.
        /// </summary>
        public static byte[] WriteStringPrimitive(byte Tag, string Data)
        {
            byte[] Result;
            byte[] x;
            x = SBUtils.__Global.BytesOfString(Data);
            int l;
            if (x != null)
                l = x.Length;
            else
                l = 0;
            byte[] y;
            y = new byte[l];
            SBUtils.__Global.Move(x, 0, y, 0, l);
            Result = WritePrimitive(Tag, y);
            return Result;
        }

        /// <summary>
        /// Writes Data[Size - 1] down to Data[0], one byte per call, turning a low-byte-first
        /// buffer into big-endian output; a Size of 0 or less writes nothing.
        /// </summary>
        internal static void WriteRevertBytes(byte[] Stream, byte[] Data, int Size)
        {
            while (true)
            {
                if (Size <= 0)
                    break;
                asn1WriteFunc(Stream, Data, 1, Size - 1);
                Size--;
            }
        }

        /// <summary>
        /// Re-encodes the number held in Data as base-128 groups, seven bits per output byte, with
        /// 0x80 set on every byte but the last, as the high-tag-number form requires. Revert means
        /// Data[Size - 1] is the most significant byte. PackedBytes drops leading zero bytes but
        /// keeps at least one.
        /// </summary>
        internal static void WriteRepackedBits(byte[] Stream, byte[] Data, int Size, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool Revert, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool PackedBytes)
        {
            byte b;
            int NO, reqBytes, Rest, Start;
            if (Revert)
                Start = Size - 1;
            else
                Start = 0;
            if (PackedBytes)
            {
                while (true)
                {
                    if ((Size <= 1) || (Data[Start] != 0))
                        break;
                    Size -= 1;
                    if (Revert)
                        Start--;
                    else
                        Start++;
                }
            }
            // Rest is the bit count of the leading byte and NO is the total number of significant
            // bits; reqBytes is NO divided by 7, rounded up. For the single byte 0xC8 (200): Rest
            // is 8, NO is 8 and reqBytes is 2.
            Rest = noOfBits(Data[Start]);
            NO = Rest + (Size - 1) * 8;
            reqBytes = (NO + 6) / 7;
            if (Rest == 0)
                Rest = 7;
            b = (byte)((reqBytes > 1) ? 128 : 0);
            // The first group takes the top NO % 7 bits. They come from the leading byte alone or,
            // when that byte holds fewer bits than needed, from the leading byte plus the top of
            // the next one. For 0xC8 the remainder is 1, giving 0x80 | 1 = 0x81, and Rest drops to
            // 7.
            int remainder = NO % 7;
            if (remainder > 0)
            {
                if (remainder > Rest)
                {
                    b |= (byte)((Data[Start] & ~(0xFF << Rest)) << (remainder - Rest));
                    if (Revert)
                        Start--;
                    else
                        Start++;
                    Rest = 8 - remainder + Rest;
                    b |= (byte)(Data[Start] >> Rest);
                }
                else
                {
                    b |= (byte)((Data[Start] >> (Rest - remainder)) & ~(0xFF << remainder));
                    Rest -= remainder;
                }
                asn1WriteFunc(Stream, BitConverter.GetBytes(b), 1, 0);
                reqBytes--;
            }
            if (Rest == 0)
                Rest = 7;
            // Each later group takes the Rest low bits left in the current byte, shifted up, plus
            // the top 7 - Rest bits of the next byte; Rest then grows by one. For 0xC8 the last
            // group is 0xC8 & 0x7F = 0x48, so the output is 81 48, and 1 × 128 + 72 = 200.
            while (true)
            {
                if (reqBytes <= 0)
                    break;
                if (reqBytes > 1)
                    b = 128;
                else
                    b = 0;
                if (Rest <= 7)
                {
                    b |= (byte)((Data[Start] & ~(0xFF << Rest)) << (7 - Rest));
                    if (Revert)
                        Start--;
                    else
                        Start++;
                    if (Rest < 7)
                        b |= (byte)(Data[Start] >> (Rest + 1));
                    Rest++;
                }
                else
                {
                    b |= (byte)((Data[Start] & 0xFE) >> 1);
                    Rest -= 7;
                }
                asn1WriteFunc(Stream, BitConverter.GetBytes(b), 1, 0);
                reqBytes--;
            }
        }

        /// <summary>
        /// Sums the lengths of all non-null elements, writes the tag and WriteSize of that total,
        /// then copies each element in order. Null elements and a null array contribute nothing, so
        /// empty input gives just the tag and 00.
        /// </summary>
        internal static byte[] WritePrimitiveSeq(byte Tag, byte[][] Strings)
        {
            byte[] Result;
            int i;
            uint l = 0;
            int Count;
            if (Strings != null)
                Count = Strings.Length;
            else
                Count = 0;
            for (i = 0; i < Count; i++)
            {
                if (Strings[i] != null)
                    l = (uint)(l + Strings[i].Length);
            }
            byte[] Size;
            Size = WriteSize(l);
            Result = new byte[1 + Size.Length + l];
            Result[0] = Tag;
            SBUtils.__Global.Move(Size, 0, Result, 1, Size.Length);
            int k = 1 + Size.Length;
            for (i = 0; i < Count; i++)
            {
                byte[] Item = Strings[i];
                int ItemLength;
                if (Item != null)
                    ItemLength = Item.Length;
                else
                    ItemLength = 0;
                SBUtils.__Global.Move(Item, 0, Result, k, ItemLength);
                k += ItemLength;
            }
            return Result;
        }

        /// <summary>
        /// Returns the last two decimal digits of Value, zero-padded, e.g. 7 gives 07.
        /// </summary>
        private static string TwoDigits(ushort Value)
        {
            string Result;
            Result = ((int)((Value / 10) % 10)).ToString() + ((int)(Value % 10)).ToString();
            return Result;
        }
        
    /// <summary>
    /// Byte order used by asn1AddTag for multi-byte tags: true means the tag array holds its least
    /// significant byte first. It is public and static, so a change affects every later call.
    /// </summary>
    public static bool asn1RevertTagBytes = true;
    public static bool asn1RevertReadInts = true;
    public __Global()
    {
    }
    }
}
