/*
 * Declares the parser's event delegates and read error, and implements DecodeField. DecodeField
 * reads one BER identifier and length and raises OnTagHeader. For a tag marked constrained it
 * reports through DoTag without reading the content. Otherwise it reads the primitive content and
 * reports it through DoTag. FReadSize rises with every byte consumed, which is how header sizes
 * are measured.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBASN1
{
	public delegate void TSBASN1ReadEvent(object Sender, byte[] Buffer, ref int Size);

	public delegate void TSBASN1TagEvent(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, byte[] Data, int BitRest, ref bool Valid);

	public delegate void TSBASN1TagHeaderEvent(object Sender, byte TagID, int TagLen, int HeaderLen, bool UndefLen);

	public delegate void asn1tWriteFunc(byte[] Stream, byte[] Data, int Size, int Offset);

	public delegate void asn1tCallBackFunc(byte[] Stream);

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EASN1ReadError : EASN1Error
	{
		public EASN1ReadError(string message) : base(message)
		{
		}
	}

	public partial class TElASN1Parser
	{
		/// <summary>
		/// Reads one BER field (header and, unless it is constrained, its content) and reports it
		/// through OnTagHeader and OnTag. Returns the field size, or -1 at the end of the input.
		/// </summary>
		protected int DecodeField(bool InSequence)
		{
			byte[] Buf;
			byte[] Data = null;
			byte[] Tag = new byte[__Global.asn1MaxTagSize];
			int TagSize = 1;
			int RS = 1;
			int Len;
			int BitRest = 0;
			bool UndefLen = false;
			bool Valid = true;
			// Start keeps the count read so far, so HeaderLen becomes the byte count of the
			// identifier and length alone.
			int Start = FReadSize;

			DoRead(out Buf, ref RS);
			// When no byte is available the input has ended, which is signalled by -1 rather than
			// by an exception.
			if (RS < 1)
				return -1;
			FReadSize += RS;
			byte First = Buf[0];
			// The top two bits are the class and bit 0x20 marks a constructed value. The low five
			// bits are the tag number, or 0x1F when a long tag number follows.
			short TagType = (short)(First >> 6);
			bool TagConstrained = (First & 0x20) != 0;
			if ((First & 0x1F) == 0x1F)
				ReadRepackedBits(Tag, ref TagSize, __Global.asn1MaxTagSize, __Global.asn1RevertTagBytes);
			else
				Tag[0] = (byte)(First & 0x1F);

			asn1Read(out Buf, 1);
			Len = Buf[0];
			// 0x80 is the indefinite form: Len becomes 0 and UndefLen records it.
			if (Len == 0x80)
			{
				UndefLen = true;
				Len = 0;
			}
			else if (Len > 0x80)
			{
				// In the long form the low seven bits count the length bytes, so 82 01 2C gives n
				// = 2 and Len = 300. More than four bytes, or a top byte that makes Len negative,
				// is rejected.
				int n = Len & 0x7F;
				if (n > 4)
					throw new EASN1ReadError("Invalid ASN1 length");
				asn1Read(out Buf, n);
				Len = 0;
				for (int i = 0; i < n; i++)
					Len = (Len << 8) | Buf[i];
				if (Len < 0)
					throw new EASN1ReadError("Invalid ASN1 length");
			}
			int HeaderLen = FReadSize - Start;
			if (FOnTagHeader != null)
				FOnTagHeader(this, First, Len, HeaderLen, UndefLen);

			// A zero identifier with zero length is end-of-contents. It is reported only when
			// FRaiseOnEOC is set, and it counts as header bytes only.
			if ((First == 0) && (Len == 0))
			{
				if (FRaiseOnEOC)
					DoTag(__Global.asn1tEOC, false, Tag, TagSize, 0, null, 0, ref Valid);
				return HeaderLen;
			}

			if (TagConstrained)
			{
				DoTag(TagType, true, Tag, TagSize, Len, null, 0, ref Valid);
				// If the handler clears Valid, the content is read and skipped here rather than
				// left to be parsed as nested fields.
				if (!Valid && Len > 0)
					asn1Read(out Buf, Len);
				return HeaderLen + Len;
			}

			int Size = Len;
			if ((TagType == __Global.asn1tUniversal) && (TagSize == 1) && (Tag[0] == __Global.asn1BitStr) && (Len > 0))
			{
				// BIT STRING content starts with the unused-bits count, which goes to BitRest and
				// is left out of Size.
				asn1Read(out Buf, 1);
				BitRest = Buf[0];
				Size--;
			}
			if ((TagType == __Global.asn1tUniversal) && (TagSize == 1) && (Tag[0] == __Global.asn1Integer) && __Global.asn1RevertReadInts)
				ReadRevertBytes(out Data, Size);
			else
				asn1Read(out Data, Size);
			DoTag(TagType, false, Tag, TagSize, Size, Data, BitRest, ref Valid);
			// The returned size covers the header and the full length, including any unused-bits
			// byte.
			return HeaderLen + Len;
		}
	}
}
