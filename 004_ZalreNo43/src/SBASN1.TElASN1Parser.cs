/*
 * Reads ASN.1 data through a caller-supplied OnRead handler and reports tags through OnTag. Every
 * byte is pulled by asn1Read, which requests an exact count from DoRead, throws if fewer arrive,
 * and adds the count to FReadSize. ReadRevertBytes and ReadRepackedBits build on it to read
 * reversed values and base-128 tag numbers. Parse repeats DecodeField(true) until it returns a
 * negative value.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SBUtils;

namespace SBASN1
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElASN1Parser
	{
		
		private bool FRaiseOnEOC;
		private TSBASN1ReadEvent FOnRead;
		private TSBASN1TagEvent FOnTag;
		private TSBASN1TagHeaderEvent FOnTagHeader;
		/// <summary>
		/// Zero after construction; each successful asn1Read adds the number of bytes it read.
		/// </summary>
		private int FReadSize;
		
		protected void asn1Read(out byte[] Data, int Size, [Optional][DefaultParameterValue(0)] int FromIndex)
		{
			int RS = Size;
			DoRead(out Data, ref RS);
			
			if (RS != Size)
				throw new EASN1ReadError("Invalid ASN1 sequence");
			
			FReadSize += RS;
		}
		
		/// <summary>
		/// Stores bytes from the end backwards, so stream bytes 01 02 03 give Data {03, 02, 01}; a
		/// Size of zero or less reads nothing and returns an empty array.
		/// </summary>
		protected void ReadRevertBytes(out byte[] Data, int Size)
		{
			int Idx;
			byte[] Buf = new byte[1];
			Data = new byte[Size > 0 ? Size : 0];
			Idx = Size - 1;
			while (Size > 0)
			{
				this.asn1Read(out Buf, 1, Idx);
				Data[Idx] = Buf[0];
				Size--;
				Idx--;
			}
			
		}
		
		/// <summary>
		/// Packs seven-bit groups, where a set high bit means more follow, into bytes with the
		/// least significant first, and trims high zero bytes. Input 81 00 gives Tag {80} with
		/// TagSize 1.
		/// </summary>
		protected void ReadRepackedBits(byte[] Tag, ref int TagSize, int MaxTagSize, [Optional][DefaultParameterValue(true)] bool Revert)
		{
			byte[] TagData;
			int MinSize;
			int Idx;
			byte[] Buf = null;
			byte[] Temp;
			byte Mask;
			byte Tmp;
			
			int i = 0;
			int j;
			
			
			TagData = new byte[MaxTagSize];
			Idx = 0;
			MinSize = 1;
			Mask = (byte)8;
			do 
			{
				Temp = new byte[1];
				this.asn1Read(out Temp, 1);
				Tmp = Temp[0];
				// Once the shift drops below 7, a group straddles two bytes: its high bits finish
				// this byte and the rest start the next.
				if (Mask < 7)
				{
					TagData[Idx] = (byte)(TagData[Idx] | ((Tmp & 0x7F) >> (7 - Mask)));
					++MinSize;
					++Idx;
					++Mask;
					if (Idx >= MaxTagSize)
						throw new EASN1Error("Tag size too large");
				}
				else
				{
					Mask -= 7;
				}
				
				TagData[Idx] = (byte)((Tmp & 0x7F) << Mask);
			}
			while (((Tmp & 0x80) != 0));
			
			// With Revert the bytes go straight into Tag; otherwise they go through scratch and
			// TagSize bytes are copied back at the end.
			if (!Revert)
			{
				Buf = new byte[MaxTagSize];
			}
			else
			{
				Buf = Tag;
			}
			
			i = 0;
			TagSize = 1;
			j = 1;
			while (j <= MinSize)
			{
				if (TagSize > MaxTagSize)
					throw new EASN1Error("Tag size too large");
				
				
				Buf[i] = (byte)(TagData[Idx] >> (int)Mask);
				if (j < MinSize)
				{
					Idx -= 1;
					Buf[i] = (byte)(Buf[i] | (TagData[Idx] << (8 - Mask)));
				}
				
				TagSize += 1;
				i += 1;
				
				j += 1;
			}
			
			// Trims high zero bytes; an all-zero value throws Invalid tag.
			i -= 1;
			TagSize -= 1;
			while (Buf[i] == 0)
			{
				if (i == 0)
					throw new EASN1Error("Invalid tag");
				i -= 1;
				TagSize -= 1;
			}
			
			if (!Revert)
			{
				SBUtils.__Global.Move(Buf, 0, Tag, 0, TagSize);
			}
			
		}
		
		/// <summary>
		/// The handler fills the zero-filled buffer and sets Size to the number of bytes it
		/// delivered.
		/// </summary>
		protected void DoRead(out byte[] Buffer, ref int Size)
		{
			Buffer = new byte[Size > 0 ? Size : 0];
			if (FOnRead != null)
			{
				FOnRead(this, Buffer, ref Size);
			}
			
		}
		
		protected void DoTag(short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, byte[] Data, int BitRest, ref bool Valid)
		{
			if (FOnTag != null)
			{
				FOnTag(this, TagType, TagConstrained, Tag, TagSize, Size, Data, BitRest, ref Valid);
			}
			
		}
		
		public TElASN1Parser()
		{
			FReadSize = 0;
			FRaiseOnEOC = false;
		}
		
		public void Parse()
		{
			while (DecodeField(true) >= 0);
		}
		
		public bool RaiseOnEOC
		{
			get
			{
				bool Result = FRaiseOnEOC;
				return Result;
			}
			set
			{
				FRaiseOnEOC = value;
			}
		}
		
		public event TSBASN1ReadEvent OnRead
		{
			add
			{
				FOnRead = Delegate.Combine(FOnRead, value) as TSBASN1ReadEvent;
			}
			remove
			{
				FOnRead = Delegate.Remove(FOnRead, value) as TSBASN1ReadEvent;
			}
		}

		public event TSBASN1TagEvent OnTag
		{
			add
			{
				FOnTag = Delegate.Combine(FOnTag, value) as TSBASN1TagEvent;
			}
			remove
			{
				FOnTag = Delegate.Remove(FOnTag, value) as TSBASN1TagEvent;
			}
		}

		public event TSBASN1TagHeaderEvent OnTagHeader
		{
			add
			{
				FOnTagHeader = Delegate.Combine(FOnTagHeader, value) as TSBASN1TagHeaderEvent;
			}
			remove
			{
				FOnTagHeader = Delegate.Remove(FOnTagHeader, value) as TSBASN1TagHeaderEvent;
			}
		}
	}
}
