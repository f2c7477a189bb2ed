/*
 * Computes SHA-224, SHA-256, SHA-384 and SHA-512 digests through a context that is initialized,
 * fed data, then finalized, in that order. SHA-224 shares SHA-256's context and block processing,
 * differing only in starting words and in truncating the final digest. SHA-384 likewise runs on
 * the SHA-512 context and keeps part of its result. Each one-shot overload builds a fresh context
 * and runs all three steps, and string overloads first convert text to bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace SBSHA2
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		#region SHA-224 Family
		#region SHA-224
		/// <summary>
		/// Resets the byte count and buffer fill level, then loads SHA-224's own starting state so
		/// the shared SHA-256 routines produce a SHA-224 result.
		/// </summary>
		public static void InitializeSHA224(ref TSHA256Context Context)
		{
			Context.Size = 0;
			
			
			// A buffer of exactly 64 bytes is reused but zeroed, so bytes from an earlier message
			// cannot leak into this one. Any other buffer, including null, is replaced.
			if (Context.Buffer == null || Context.Buffer.Length != 64)
				Context.Buffer = new byte[64];
			else
				SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
			
			Context.BufSize = 0;
			// These eight words are the only difference from InitializeSHA256 before finalization.
			Context.A = 0xc1059ed8;
			Context.B = 0x367cd507;
			Context.C = 0x3070dd17;
			Context.D = 0xf70e5939;
			Context.E = 0xffc00b31;
			Context.F = 0x68581511;
			Context.G = 0x64f98fa7;
			Context.H = 0xbefa4fa4;
		}
		
		public static SBUtils.TMessageDigest224 HashSHA224(string S)
		{
			byte[] Bytes = SBUtils.__Global.BytesOfString(S);
			// A null byte array is passed on with a size of zero rather than read for its length.
			return HashSHA224(Bytes, 0, (uint)(Bytes == null ? 0 : Bytes.Length));
		}
		public static void HashSHA224(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			// Gives correct SHA-224 output only if the context was prepared by InitializeSHA224,
			// since the update itself is plain SHA-256.
			HashSHA256(ref Context, Chunk, StartIndex, Size);
		}
		public static SBUtils.TMessageDigest224 HashSHA224(byte[] Buffer, int StartIndex, uint Size)
		{
			// A default context has a null Buffer, which the initializer then allocates.
			TSHA256Context Context = default;

			InitializeSHA224(ref Context);
			HashSHA224(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA224(ref Context);
		}
		public static SBUtils.TMessageDigest224 FinalizeSHA224(ref TSHA256Context Context)
		{
			// Finishes as SHA-256 and then drops the trailing part of the digest.
			return SHADigest256To224(FinalizeSHA256(ref Context));
		}
		#endregion
		#endregion

		#region SHA-256 Family

		#region SHA-256
		public static void InitializeSHA256(ref TSHA256Context Context)
		{
			Context.Size = 0;
			
			
			if (Context.Buffer == null || Context.Buffer.Length != 64)
				Context.Buffer = new byte[64];
			else
				SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
			
			Context.BufSize = 0;
			Context.A = 0x6a09e667;
			Context.B = 0xbb67ae85;
			Context.C = 0x3c6ef372;
			Context.D = 0xa54ff53a;
			Context.E = 0x510e527f;
			Context.F = 0x9b05688c;
			Context.G = 0x1f83d9ab;
			Context.H = 0x5be0cd19;
		}
		
		public static SBUtils.TMessageDigest256 HashSHA256(string S)
		{
			byte[] Bytes = SBUtils.__Global.BytesOfString(S);
			return HashSHA256(Bytes, 0, (uint)(Bytes == null ? 0 : Bytes.Length));
		}
		public static SBUtils.TMessageDigest256 HashSHA256(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA256Context Context = default;

			InitializeSHA256(ref Context);
			HashSHA256(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA256(ref Context);
		}
		#endregion

		#region SHA-384
		public static SBUtils.TMessageDigest384 HashSHA384(string S)
		{
			byte[] Bytes = SBUtils.__Global.BytesOfString(S);
			return HashSHA384(Bytes, 0, (uint)(Bytes == null ? 0 : Bytes.Length));
		}
		public static void HashSHA384(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
			HashSHA512(ref Context, Chunk, StartIndex, Size);
		}
		public static SBUtils.TMessageDigest384 HashSHA384(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA512Context Context = default;

			InitializeSHA384(ref Context);
			HashSHA384(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA384(ref Context);
		}
		public static SBUtils.TMessageDigest384 FinalizeSHA384(ref TSHA512Context Context)
		{
			SBUtils.TMessageDigest512 TempDigest;
			SBUtils.TMessageDigest384 Result;


			// The SHA-512 result is truncated by copying its first six fields in order and
			// discarding the remainder.
			TempDigest = FinalizeSHA512(ref Context);

			Result.A = TempDigest.A1;
			Result.B = TempDigest.B1;
			Result.C = TempDigest.C1;
			Result.D = TempDigest.D1;
			Result.E = TempDigest.A2;
			Result.F = TempDigest.B2;

			return Result;
		}
		#endregion

		#region SHA-512
		public static SBUtils.TMessageDigest512 HashSHA512(string S)
		{
			byte[] Bytes = SBUtils.__Global.BytesOfString(S);
			return HashSHA512(Bytes, 0, (uint)(Bytes == null ? 0 : Bytes.Length));
		}
		public static SBUtils.TMessageDigest512 HashSHA512(byte[] Buffer, int StartIndex, uint Size)
		{
			TSHA512Context Context = default;

			InitializeSHA512(ref Context);
			HashSHA512(ref Context, Buffer, StartIndex, Size);
			return FinalizeSHA512(ref Context);
		}
		#endregion

		#endregion

		#region Utility Functions
		/// <summary>
		/// Copies seven fields of the 256-bit digest in order and leaves out the last one.
		/// </summary>
		internal static SBUtils.TMessageDigest224 SHADigest256To224(SBUtils.TMessageDigest256 Digest)
		{
			SBUtils.TMessageDigest224 Result;

			Result.A1 = Digest.A1;
			Result.B1 = Digest.B1;
			Result.C1 = Digest.C1;
			Result.D1 = Digest.D1;
			Result.A2 = Digest.A2;
			Result.B2 = Digest.B2;
			Result.C2 = Digest.C2;

			return Result;
		}
		#endregion
	}
}
