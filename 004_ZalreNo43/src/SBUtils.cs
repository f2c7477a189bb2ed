/*
 * Defines the library's exception types and TBufferTypeConst, a struct that wraps a byte array and
 * lets it stand in for strings, single characters and raw arrays. EZalreNoError keeps a numeric
 * code beside its message, and ECertificateError passes its arguments straight to it. The buffer
 * struct's implicit conversions feed its + overloads, and every mixed overload except the char one
 * converts its operands and hands them to the buffer-plus-buffer operator. Characters and bytes
 * map one to one by value, so only the low 8 bits of each character are kept.
 */
using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// EConvertError exception class
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EConvertError : Exception
	{

		public EConvertError() : base()
		{
		}
		public EConvertError(String message) : base(message)
		{
		}
		public EConvertError(String message, Exception innerException) : base (message, innerException)
		{
		}
	}
	/// <summary>
	/// EZalreNoError exception class
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EZalreNoError : Exception
	{
		int FCode;
		public EZalreNoError(String Message) : base(Message)
		{
			FCode = 0;
		}
		/// <summary>
		/// The code is appended to the text, so Message "Bad key" with Code 5 gives "Bad key (error
		/// code is 5)".
		/// </summary>
		public EZalreNoError(String Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message
			 + " (error code is "
			 + Convert.ToString(Code)
			 + ")"
			 )
		{
			FCode = Code;
		}

		/// <summary>
		/// Stays 0 for exceptions built with the message-only constructor.
		/// </summary>
		public int ErrorCode
		{
			get
			{
				return FCode;
			}
		}
	}

	/// <summary>
	/// ECertificateError exception class
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class ECertificateError : EZalreNoError
	{
		public ECertificateError(String Message) : base(Message)
		{
		}
		public ECertificateError(String Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}
	}

	/// <summary>
	/// EEncryptionError exception class
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EEncryptionError : Exception
	{

		public EEncryptionError() : base()
		{
		}
		public EEncryptionError(String message) : base(message)
		{
		}
		public EEncryptionError(String message, Exception innerException) : base (message, innerException)
		{
		}
	}
	/// <summary>
	/// Wrapper for binary Buffer type (for .NET programming languages generator only)
	/// </summary>
	public struct TBufferTypeConst
	{
		/// <summary>
		/// Encapsulates the binary data chunk
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// The byte widens to the char of the same value, so byte 0xE9 reads back as U+00E9.
		/// </summary>
		char Get_Char(int index)
		{
			char Result = (char)Data[index];
			return Result;
		}

		void Set_Char(int index, char value)
		{
			Data[index] = (byte)(value);
		}

		byte Get_Byte(int Index)
		{
			byte Result = Data[Index];
			return Result;
		}

		void Set_Byte(int Index, byte Value)
		{
			Data[Index] = Value;
		}
		byte Get_AnsiChar(int Index)
		{
			byte Result = Data[Index];
			return Result;
		}

		void Set_AnsiChar(int Index, byte Value)
		{
			Data[Index] = Value;
		}

		/// <summary>
		/// Encoding.ASCII replaces any character above 127 with '?', unlike the implicit string
		/// conversion, which truncates instead.
		/// </summary>
		public TBufferTypeConst(string AData)
		{
			Data = System.Text.Encoding.ASCII.GetBytes(AData);
		}

		public TBufferTypeConst(byte[] AData)
		{
			Data = __Global.CloneBuffer(AData);
		}

		public TBufferTypeConst(int ALength)
		{
			Data = new byte[ALength];
		}

		/// <summary>
		/// Returns length of the data buffer
		/// </summary>
		/// <returns>Length of the data buffer</returns>
		public int Length()
		{
			int Result = Data.Length;
			return Result;
		}

		/// <summary>
		/// A null string gives EmptyBuffer rather than a null Data, so later Length and + calls do
		/// not meet null here.
		/// </summary>
		public static implicit operator TBufferTypeConst(string Value)
		{
			TBufferTypeConst Result;
			if (Value != null)
			{
				Result.Data = new byte[Value.Length];
				for(int I = Value.Length - 1; I >= 0; I--)
				{
					Result.Data[I] = (byte)(Value[I]);
				}
			}
			else Result.Data = __Global.EmptyBuffer;
			
			return Result;
		}

		public static implicit operator TBufferTypeConst(byte Value)
		{
			TBufferTypeConst Result;
			Result.Data = new byte[1];
			Result.Data[0] = Value;
			return Result;
		}

		public static implicit operator TBufferTypeConst(char Value)
		{
			TBufferTypeConst Result;
			Result.Data = new byte[1];
			Result.Data[0] = (byte)(Value);
			return Result;
		}

		/// <summary>
		/// Hands back the wrapped array itself, so writing into the result changes this buffer's
		/// contents.
		/// </summary>
		public static implicit operator byte[](TBufferTypeConst Value)
		{
			byte[] Result;
			if (Value.Data != null) 
				Result = Value.Data;					
			else Result = __Global.EmptyBuffer;
			return Result;
		}

		public static implicit operator string(TBufferTypeConst Value)
		{
			char[] Data =  __Global.ByteArrayToCharArray(Value.Data);
			string Result = new string(Data);
			return Result;
		}

		public static implicit operator TBufferTypeConst(byte[] Value)
		{
			TBufferTypeConst Result;
			Result.Data = __Global.CloneBuffer(Value);
			return Result;
		}

		/// <summary>
		/// Null or empty operands count as length 0; "ab" + "c" gives lengths 2 and 1, a 3-byte
		/// array, with "c" copied at offset 2. With both operands empty, Result keeps EmptyBuffer.
		/// </summary>
		public static TBufferTypeConst operator+(TBufferTypeConst Left, TBufferTypeConst Right)
		{
			int LeftLength;
			int RightLength;
			TBufferTypeConst Result;
			Result.Data = __Global.EmptyBuffer;
			LeftLength = Left.Data == null ? 0 : Left.Data.Length;
			RightLength = Right.Data == null ? 0 : Right.Data.Length;
			if ((RightLength > 0) || (LeftLength > 0))
			{
				__Global.SetLength(ref Result.Data, LeftLength + RightLength);
				
				if (LeftLength > 0)
				    System.Buffer.BlockCopy(Left.Data, 0, Result.Data, 0, LeftLength);
				   
				if (RightLength > 0) 
				    System.Buffer.BlockCopy(Right.Data, 0, Result.Data, LeftLength, RightLength);
				   
			}
			return Result;
		}

		/// <summary>
		/// These overloads first convert the string or array to a buffer, then reuse the
		/// buffer-plus-buffer operator.
		/// </summary>
		public static TBufferTypeConst operator+(TBufferTypeConst Left, string Right)
		{
			TBufferTypeConst Result;
			Result = Left + (TBufferTypeConst) Right;
			return Result;
		}

		public static TBufferTypeConst operator+(string Left, TBufferTypeConst Right)
		{
			TBufferTypeConst Result;
			Result = (TBufferTypeConst)Left + Right;
			return Result;
		}

		/// <summary>
		/// Needs Left.Data to be non-null, since Length() reads Data.Length directly; the char is
		/// stored as its low byte.
		/// </summary>
		public static TBufferTypeConst operator+(TBufferTypeConst Left, char Right)
		{
			int Length;
			TBufferTypeConst Result;
			Length = Left.Length();
			Result.Data = new byte[Length + 1];

			Array.Copy(Left.Data, 0, Result.Data, 0, Length);
			Result.Data[Length] = (byte)(Right);
			return Result;
		}

		public static TBufferTypeConst operator+(TBufferTypeConst Left, byte[] Right)
		{
			TBufferTypeConst Result;
			Result = Left + (TBufferTypeConst) Right;
			return Result;
		}

		public static TBufferTypeConst operator+(byte[] Left, TBufferTypeConst Right)
		{
			TBufferTypeConst Result;
			Result = (TBufferTypeConst)Left + Right;
			return Result;
		}

		/// <summary>
		/// IndexerName publishes the indexer as "Chars" to other .NET languages; each access maps
		/// bytes and chars through Get_Char and Set_Char.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Chars")]
		public char this[int index] 
		{
			get
			{
				return Get_Char(index);
			}
			set
			{
				Set_Char(index, value);
			}
		}

		/// <summary>
		/// Gives raw byte access with no char mapping, for callers that need exact byte values.
		/// </summary>
		public byte get_Bytes(int index)
		{
			return Get_Byte(index);
		}

		public void set_Bytes(int index, byte value)
		{
			Set_Byte(index, value);
		}

	}
}
