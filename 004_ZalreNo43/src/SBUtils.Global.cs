// SBUtils.Global.cs
// The SBUtils unit's global routines (buffers, big numbers in byte form, random numbers, algorithm ids)
// and small declarations shared across the library.

using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using SBMath;

namespace SBStrUtils { }
namespace SBUtilsCore { }
namespace SBTypes { }
namespace SBRandom { }
namespace SBPublicKeyCrypto { }
namespace SBASN1Common { }
namespace SBASN1Errors { }
namespace SBUserAuth { }
namespace SBSimpleSSH { }
namespace SBSchema { }
namespace SBSSLUtils { }
namespace ZLibPartInterface { }
namespace SBUtils.Unit { }

namespace SBUtils
{
	public delegate void TNotifyEvent(object Sender);

	/// <summary>
	/// ltPKI is fixed at 0 and each later member takes the next value, so inserting a member
	/// renumbers all after it.
	/// </summary>
	public enum TSBLicenseType
	{
		ltPKI = 0,
		ltSSLC,
		ltSSLS,
		ltSSHC,
		ltSSHS,
		ltSFTP,
		ltPGP,
		ltMIME,
		ltTrial,
		ltSFTPS,
		ltPDF,
		ltXML,
		ltFTPS,
		ltHTTPS
	}

	public partial class TSBDisposableObjectList
	{
		public void Dispose()
		{
			Clear();
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// CloneBuffer returns this one instance for a null input.
		/// </summary>
		public static readonly byte[] EmptyBuffer = new byte[0];
		public static readonly byte[] CRLFCRLFByteArray = new byte[] { 13, 10, 13, 10 };
		/// <summary>
		/// One shared cryptographic generator serves every SBRndGenerate overload.
		/// </summary>
		static readonly RandomNumberGenerator Rnd = RandomNumberGenerator.Create();

		// Moves Count elements between arrays of one element type, or Count bytes between arrays of different ones
		public static void Move(Array Src, int SrcIndex, Array Dest, int DestIndex, int Count)
		{
			if (Count <= 0)
				return;
			// Arrays of the same type copy Count elements through Array.Copy; otherwise indices
			// and Count are byte offsets for Buffer.BlockCopy, so Move from a uint[] to a byte[]
			// with Count 8 copies two words' bytes.
			if (Src.GetType() == Dest.GetType())
				Array.Copy(Src, SrcIndex, Dest, DestIndex, Count);
			else
				System.Buffer.BlockCopy(Src, SrcIndex, Dest, DestIndex, Count);
		}

		public static void SetLength<T>(ref T[] Arr, int Length)
		{
			Array.Resize(ref Arr, Length);
		}

		// Fills Count elements from StartIndex with Value
		public static void FillChar(Array Dest, int Count, byte Value, int StartIndex)
		{
			// A zero value is written with Array.Clear; a null Dest does nothing.
			if (Value == 0 || Dest == null)
			{
				if (Dest != null && Count > 0)
					Array.Clear(Dest, StartIndex, Count);
				return;
			}
			// Other values are converted once to the element type and stored one by one; an
			// element type that byte cannot convert to makes ChangeType throw.
			object V = Convert.ChangeType(Value, Dest.GetType().GetElementType());
			for (int i = 0; i < Count; i++)
				Dest.SetValue(V, StartIndex + i);
		}

		public static void ZeroMemory(Array Dest, int StartIndex, int Count)
		{
			if (Dest != null && Count > 0)
				Array.Clear(Dest, StartIndex, Count);
		}

		// Count bytes from the 0-based Start, clamped to the buffer
		public static byte[] Copy(byte[] Buffer, int Start, int Count)
		{
			int Len = (Buffer == null) ? 0 : Buffer.Length;
			// For a 10-byte buffer, Start 8 with Count 5 gives 2 bytes, and Start 12 gives an
			// empty array.
			if (Start > Len)
				Start = Len;
			if (Count > Len - Start)
				Count = Len - Start;
			if (Count < 0)
				Count = 0;
			byte[] Result = new byte[Count];
			if (Count > 0)
				System.Buffer.BlockCopy(Buffer, Start, Result, 0, Count);
			return Result;
		}

		public static byte[] CloneBuffer(byte[] Buffer)
		{
			// A non-null buffer is cloned, so the caller gets its own array.
			return (Buffer == null) ? EmptyBuffer : (byte[])Buffer.Clone();
		}

		public static byte[] CloneBuffer(byte[] Buffer, int Start, int Count)
		{
			return Copy(Buffer, Start, Count);
		}

		public static bool CompareMem(byte[] Buf1, byte[] Buf2)
		{
			// A null buffer counts as empty, so null and a zero-length array compare equal.
			int L1 = (Buf1 == null) ? 0 : Buf1.Length;
			int L2 = (Buf2 == null) ? 0 : Buf2.Length;
			return (L1 == L2) && CompareMem(Buf1, 0, Buf2, 0, L1);
		}

		public static bool CompareMem(byte[] Buf1, int Offset1, byte[] Buf2, int Offset2)
		{
			// Compares only the overlap of the two tails.
			int Count = Math.Min(Buf1.Length - Offset1, Buf2.Length - Offset2);
			return CompareMem(Buf1, Offset1, Buf2, Offset2, Count);
		}

		public static bool CompareMem(byte[] Buf1, int Offset1, byte[] Buf2, int Offset2, int Count)
		{
			// Zero bytes always match, even with null buffers; a range past either end gives
			// false.
			if (Count == 0)
				return true;
			if (Buf1 == null || Buf2 == null || Offset1 + Count > Buf1.Length || Offset2 + Count > Buf2.Length)
				return false;
			for (int i = 0; i < Count; i++)
				if (Buf1[Offset1 + i] != Buf2[Offset2 + i])
					return false;
			return true;
		}

		public static bool CompareContent(byte[] Buf1, byte[] Buf2)
		{
			return CompareMem(Buf1, Buf2);
		}

		public static byte[] BytesOfString(string S)
		{
			return (TBufferTypeConst)S;
		}

		public static string StringOfBytes(byte[] B)
		{
			return (TBufferTypeConst)B;
		}

		public static char[] ByteArrayToCharArray(byte[] B)
		{
			// byte per char; not through StringOfBytes, whose string conversion calls back here
			return B == null ? new char[0] : Array.ConvertAll(B, b => (char)b);
		}

		public static byte[] GetByteArrayFromByte(byte Value)
		{
			return new byte[] { Value };
		}

		public static uint ROL(uint Value, int Shift)
		{
			// C# masks the shift count to five bits, so for Shift 0 both halves are Value and the
			// result stays Value.
			return (Value << Shift) | (Value >> (32 - Shift));
		}

		public static uint Min(uint A, uint B)
		{
			return (A < B) ? A : B;
		}

		public static long Min(long A, long B)
		{
			return (A < B) ? A : B;
		}

		public static int Min(int A, int B)
		{
			return (A < B) ? A : B;
		}

		public static uint SwapUInt32(uint Value)
		{
			// 0x11223344 becomes 0x44332211.
			return (Value >> 24) | ((Value >> 8) & 0xFF00) | ((Value << 8) & 0xFF0000) | (Value << 24);
		}

		// The fields of a structure in declaration order, each little-endian
		public static byte[] StructureToByteArray(object Structure)
		{
			FieldInfo[] Fields = Structure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// Sorting by metadata token puts the fields in the order the type declares them,
			// private ones included.
			Array.Sort(Fields, (X, Y) => X.MetadataToken.CompareTo(Y.MetadataToken));
			System.IO.MemoryStream Result = new System.IO.MemoryStream();
			foreach (FieldInfo F in Fields)
			{
				object V = F.GetValue(Structure);
				// long and ulong give 8 bytes and int 4; any other field is unboxed as uint, which
				// throws for a value of another type.
				byte[] B = (V is long) ? BitConverter.GetBytes((long)V) : (V is ulong) ? BitConverter.GetBytes((ulong)V) :
					(V is int) ? BitConverter.GetBytes((int)V) : BitConverter.GetBytes((uint)V);
				Result.Write(B, 0, B.Length);
			}
			return Result.ToArray();
		}

		public static void PlaceIntToByteArray(ref byte[] Buffer, int Index, uint Value)
		{
			// Little-endian on every platform: 0x01020304 is written as 04 03 02 01.
			Buffer[Index] = (byte)Value;
			Buffer[Index + 1] = (byte)(Value >> 8);
			Buffer[Index + 2] = (byte)(Value >> 16);
			Buffer[Index + 3] = (byte)(Value >> 24);
		}

		public static int SBPos(byte[] SubP, byte[] P, int StartPos)
		{
			if (SubP == null || P == null || SubP.Length == 0)
				return -1;
			// Returns the first match at or after StartPos, or −1; an empty pattern also gives −1.
			for (int i = StartPos; i <= P.Length - SubP.Length; i++)
				if (CompareMem(P, i, SubP, 0, SubP.Length))
					return i;
			return -1;
		}

		public static uint GetTickCount()
		{
			// The cast keeps the bit pattern, so the count wraps through the whole 32-bit range.
			return (uint)Environment.TickCount;
		}

		public static uint TickDiff(int Previous, uint Current)
		{
			// Unsigned wraparound keeps the difference right across a wrap: Previous −10
			// (0xFFFFFFF6) and Current 5 give 15.
			return unchecked(Current - (uint)Previous);
		}

		public static string IntToStr(int Value)
		{
			return Value.ToString();
		}

		public static void FreeAndNil(ref object Obj)
		{
			IDisposable D = Obj as IDisposable;
			// The reference is cleared before Dispose runs, so it is null even if Dispose throws.
			Obj = null;
			if (D != null)
				D.Dispose();
		}

		// Encodes In; OutSize gets the needed size. A null Out is allocated, a short one is refused.
		public static bool Base64Encode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool WrapLines)
		{
			// InsertLineBreaks breaks the text every 76 characters with CRLF.
			byte[] Encoded = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(InBuffer,
				WrapLines ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
			// A null OutBuffer is allocated to the exact size; a non-null one is judged by its
			// length, not by OutSize, and a short one only gets the needed size in OutSize.
			if (OutBuffer == null)
				OutBuffer = new byte[Encoded.Length];
			else if (OutBuffer.Length < Encoded.Length)
			{
				OutSize = Encoded.Length;
				return false;
			}
			OutSize = Encoded.Length;
			System.Buffer.BlockCopy(Encoded, 0, OutBuffer, 0, Encoded.Length);
			return true;
		}

		public static uint GetC1()
		{
			return 0x67452301;
		}

		public static uint GetC2()
		{
			return 0xC3D2E1F0;
		}

		// A random number below Max; Max = 0 gives a full 32-bit value
		public static uint SBRndGenerate(uint Max)
		{
			byte[] B = new byte[4];
			// Rejection sampling: Limit is the largest multiple of Max within the 32-bit range, so
			// every remainder is equally likely; for Max = 10, Limit is 4294967290 and the six
			// values at or above it are drawn again.
			uint Limit = (Max == 0) ? 0 : uint.MaxValue - (uint.MaxValue % Max);
			while (true)
			{
				Rnd.GetBytes(B);
				uint V = BitConverter.ToUInt32(B, 0);
				if (Max == 0)
					return V;
				if (V < Limit)
					return V % Max;
			}
		}

		public static void SBRndGenerate(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] B = new byte[Count];
			Rnd.GetBytes(B);
			System.Buffer.BlockCopy(B, 0, Buffer, StartIndex, Count);
		}

		public static void SBRndGenerate(ref byte[] Buffer, int Count)
		{
			// The buffer only grows; a longer one keeps its size and only its first Count bytes
			// are filled.
			if (Buffer == null || Buffer.Length < Count)
				SetLength(ref Buffer, Count);
			SBRndGenerate(Buffer, 0, Count);
		}

		// Big-endian bytes to a big number
		public static void PointerToLInt(ref TLInt A, byte[] Buffer)
		{
			PointerToLInt(ref A, Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
		}

		public static void PointerToLInt(ref TLInt A, byte[] Buffer, int Size)
		{
			PointerToLInt(ref A, Buffer, 0, Size);
		}

		public static void PointerToLInt(ref TLInt A, byte[] Buffer, int StartIndex, int Size)
		{
			if (A == null)
				SBMath.__Global.LCreate(ref A);
			// At least one digit, so an empty buffer gives zero; Length + 1 digits are cleared.
			A.Length = Math.Max(1, (Size + 3) / 4);
			for (int i = 0; i <= A.Length; i++)
				A.Digits[i] = 0;
			for (int i = 0; i < Size; i++)
				A.Digits[i >> 2] |= (uint)Buffer[StartIndex + Size - 1 - i] << ((i & 3) << 3);
			A.Sign = true;
			SBMath.__Global.LTrim(ref A);
		}

		// A big number to exactly Length * 4 big-endian bytes
		public static void LIntToPointer(TLInt A, ref byte[] Buffer)
		{
			int Size = 0;
			LIntToPointer(A, ref Buffer, ref Size);
		}

		public static void LIntToPointer(TLInt A, ref byte[] Buffer, ref int Size)
		{
			// The buffer is resized to exactly Length * 4 bytes, shrinking a longer one, and the
			// top digit's leading zero bytes are kept: the number above comes out as 00 00 00 01
			// 02 03 04 05.
			SetLength(ref Buffer, A.Length * 4);
			LIntToPointer(A, ref Buffer, 0, ref Size);
		}

		public static void LIntToPointer(TLInt A, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			Size = A.Length * 4;
			// This overload only grows the buffer, and writes at StartIndex.
			if (Buffer == null || Buffer.Length < StartIndex + Size)
				SetLength(ref Buffer, StartIndex + Size);
			for (int i = 0; i < Size; i++)
				Buffer[StartIndex + Size - 1 - i] = (byte)(A.Digits[i >> 2] >> ((i & 3) << 3));
		}

		public static int GetDigestSizeBits(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2:
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD4:
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
					return 128;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
					return 160;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224:
					return 224;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
					return 256;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
					return 384;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
					return 512;
				// −1 marks an algorithm with no size listed here.
				default:
					return -1;
			}
		}

		// Dotted text form of a DER-encoded OID
		public static string OIDToStr(byte[] OID)
		{
			if (OID == null || OID.Length == 0)
				return "";
			System.Text.StringBuilder Result = new System.Text.StringBuilder();
			// The first byte packs the first two arcs as 40 * a + b: 0x2A gives 1.2.
			Result.Append(OID[0] / 40).Append('.').Append(OID[0] % 40);
			ulong V = 0;
			for (int i = 1; i < OID.Length; i++)
			{
				// Later arcs are base-128 with bit 7 set on every byte but an arc's last: 0x86
				// 0x48 gives 6 * 128 + 0x48 = 840; a final byte with bit 7 set adds nothing.
				V = (V << 7) | (uint)(OID[i] & 0x7F);
				if ((OID[i] & 0x80) == 0)
				{
					Result.Append('.').Append(V);
					V = 0;
				}
			}
			return Result.ToString();
		}
	}
}
