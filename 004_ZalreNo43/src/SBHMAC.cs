/*
 * Computes HMAC tags over MD5, SHA-1, SHA-224, SHA-256, SHA-384 and SHA-512. For MD5 and SHA-1,
 * Initialize turns the key into a 64-byte block, derives the inner and outer pads, and compresses
 * the inner pad into the chaining state A..E. The Hash overloads then stream data through a
 * 64-byte carry buffer. For the SHA-2 variants only streaming and finalization are here; they work
 * on a context whose inner hash Ctx and oKey are already prepared. Finalize hashes oKey followed
 * by the inner digest in a fresh context, giving H(oKey || H(iKey || data)).
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBMD;
using SBSHA;
using SBSHA2;

namespace SBHMAC
{
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public partial class __Global
{
	
	public static void InitializeMACMD5(ref TMACMD5Context Context, byte[] Key)
	{
		uint i, j;
		TMessageDigest128 tmpMD;
		byte[] tmpMDArr;
		int KeyLen = (Key != null) ? Key.Length : 0;
	
	
		Context.Size = 0;
	
		// A wrong-sized array is replaced rather than resized, so a reused context keeps its
		// arrays when the sizes already match.
		if ((Context.iKey == null) || ((uint)Context.iKey.Length != 64))
		{
			Context.iKey = new byte[64];
		}
		// 80 bytes is the 64-byte outer pad plus 16 more, the size of an MD5 digest. Only the
		// first 64 bytes are written here.
		if ((Context.oKey == null) || ((uint)Context.oKey.Length != 80))
		{
			Context.oKey = new byte[80];
		}
		if ((Context.Buffer == null) || ((uint)Context.Buffer.Length != 64))
		{
			Context.Buffer = new byte[64];
		}
		else
		{
			SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		}
	
		Context.BufSize = 0;
	
		if ((Context.NKey == null) || ((uint)Context.NKey.Length != 64))
		{
			Context.NKey = new byte[64];
		}
		else
		{
			SBUtils.__Global.ZeroMemory(Context.NKey, 0, Context.NKey.Length);
		}
	
		// A key longer than one block is replaced by its 16-byte MD5 digest, so a 100-byte key
		// leaves NKey holding 16 digest bytes and 48 zeros.
		if (KeyLen > 64)
		{
			tmpMD = SBMD.__Global.HashMD5(Key, (uint)KeyLen);
			tmpMDArr = SBUtils.__Global.StructureToByteArray(tmpMD);
			SBUtils.__Global.Move(tmpMDArr, 0, Context.NKey, 0, (tmpMDArr != null) ? tmpMDArr.Length : 0);
		}
		else
		{
			// A shorter key is copied as is, and the zeroed tail pads it. A null key yields an
			// all-zero NKey.
			SBUtils.__Global.Move(Key, 0, Context.NKey, 0, KeyLen);
		}
	
		// j is 63, so exactly the 64 pad bytes are filled. For the key "abc", iKey[3..63] all
		// become 0x36 and oKey[3..63] become 0x5c.
		for (i = 0, j = (uint)(Context.NKey.Length - 1); i <= j; i++)
		{
			Context.iKey[i] = (byte)(Context.NKey[i] ^ 0x36);
			Context.oKey[i] = (byte)(Context.NKey[i] ^ 0x5c);
		}
	
		Context.A = 0x67452301;
		Context.B = 0xefcdab89;
		Context.C = 0x98badcfe;
		Context.D = 0x10325476;
	
		// The 64 inner-pad bytes are packed into 16 words and compressed as the first block, so
		// later data continues from this state.
		uint[] TmpBL = new uint[16];
		SBUtils.__Global.Move(Context.iKey, 0, TmpBL, 0, 64);
		SBMD.__Global.InternalMD5(TmpBL, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
	}
	
	public static void HashMACMD5(ref TMACMD5Context Context, byte[] Chunk)
	{
		uint R, i;
		uint j = 0;
		uint Len = (Chunk != null) ? (uint)Chunk.Length : 0;
	
		if (Len == 0)
		{
			return;
		}
	
		// Size counts only the caller's data bytes, not the pad block already compressed.
		Context.Size += Len;
	
		uint[] TmpBL = new uint[16];
	
	
		/* process remainder of previous Chunk */
		if (Context.BufSize > 0)
		{
			R = 64 - Context.BufSize;
			// If the chunk cannot complete the pending block, it is appended and nothing is
			// compressed. For example, with BufSize 50 and a 10-byte chunk, R is 14, so BufSize
			// becomes 60.
			if (R > Len)
			{
				SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)Len);
				Context.BufSize += Len;
				return;
			}
			else
			{
				// With BufSize 50 and a 30-byte chunk, 14 bytes finish the block. That block is
				// compressed, j becomes 14 and Len becomes 16, so the 16 leftover bytes end up
				// buffered below.
				SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)R);
				j += R;
				Len -= R;
				SBUtils.__Global.Move(Context.Buffer, 0, TmpBL, 0, 64);
				SBMD.__Global.InternalMD5(TmpBL, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
				Context.BufSize = 0;
			}
		}
	
		// Whole blocks are read from offset i + j, where j skips the bytes used to finish the
		// buffered block.
		for (i = 0; Len >= 64; i += 64, Len -= 64)
		{
			SBUtils.__Global.Move(Chunk, (int)(i + j), TmpBL, 0, 64);
			SBMD.__Global.InternalMD5(TmpBL, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
		}

		// Only the tail shorter than 64 bytes is carried, always at buffer offset 0 because the
		// buffer was emptied above.
		if (Len > 0)
		{
			SBUtils.__Global.Move(Chunk, (int)(i + j), Context.Buffer, 0, (int)Len);
			Context.BufSize = Len;
		}
	}

	public static void HashMACMD5(ref TMACMD5Context Context, byte[] Chunk, int Offset, int Count)
	{
		byte[] tmp = default;
	
		// Copies the Count bytes at Offset into a new array and streams them through the
		// whole-array overload.
		SBUtils.__Global.SetLength(ref tmp, Count);
		SBUtils.__Global.Move(Chunk, Offset, tmp, 0, Count);
		HashMACMD5(ref Context, tmp);
	}
	
	public static void InitializeMACSHA1(ref TMACSHA1Context Context, byte[] Key)
	{
		uint i, j;
		TMessageDigest160 tmpMD;
		byte[] tmpMDArr;
		int KeyLen = (Key != null) ? Key.Length : 0;
	
	
		Context.Size = 0;
	
		if ((Context.Buffer == null) || ((uint)Context.Buffer.Length != 64))
		{
			Context.Buffer = new byte[64];
		}
		else
		{
			SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		}
		if ((Context.NKey == null) || ((uint)Context.NKey.Length != 64))
		{
			Context.NKey = new byte[64];
		}
		else
		{
			SBUtils.__Global.ZeroMemory(Context.NKey, 0, Context.NKey.Length);
		}
	
		if ((Context.iKey == null) || ((uint)Context.iKey.Length != 64))
		{
			Context.iKey = new byte[64];
		}
		// 84 bytes is the 64-byte outer pad plus 20 more, the size of a SHA-1 digest.
		if ((Context.oKey == null) || ((uint)Context.oKey.Length != 84))
		{
			Context.oKey = new byte[84];
		}
	
		Context.BufSize = 0;
	
		if (KeyLen > 64)
		{
			tmpMD = SBSHA.__Global.HashSHA1(Key, (uint)KeyLen);
			tmpMDArr = SBUtils.__Global.StructureToByteArray(tmpMD);
			SBUtils.__Global.Move(tmpMDArr, 0, Context.NKey, 0, (tmpMDArr != null) ? tmpMDArr.Length : 0);
		}
		else
		{
			SBUtils.__Global.Move(Key, 0, Context.NKey, 0, KeyLen);
		}
	
		for (i = 0, j = (uint)(Context.NKey.Length - 1); i <= j; i++)
		{
			Context.iKey[i] = (byte)(Context.NKey[i] ^ 0x36);
			Context.oKey[i] = (byte)(Context.NKey[i] ^ 0x5c);
		}
	
		Context.A = 0x67452301;
		Context.B = 0xefcdab89;
		Context.C = 0x98badcfe;
		Context.D = 0x10325476;
		Context.E = 0xc3d2e1f0;
		BlockMACSHA1(Context.iKey, ref Context);
	}

	/// <summary>
	/// Size, not Chunk.Length, decides how many bytes are read from Chunk starting at index 0.
	/// </summary>
	public static void HashMACSHA1(ref TMACSHA1Context Context, byte[] Chunk, uint Size)
	{
		uint i, j;
		uint k = 0;
	
		if (Size == 0)
		{
			return;
		}
	
		Context.Size += Size;
	
		if (Context.BufSize > 0)
		{
			i = 64 - Context.BufSize;
			// The comparison is strict, so a chunk that exactly fills the buffer falls through and
			// the block is compressed, leaving BufSize at 0.
			if (Size < i)
			{
				SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)Size);
				Context.BufSize += Size;
				return;
			}
			else
			{
				SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)Context.BufSize, (int)i);
				k = k + i;
				Size -= i;
				BlockMACSHA1(Context.Buffer, ref Context);
				Context.BufSize = 0;
			}
		}
		j = 0;
		byte[] bl = default;
		// Each full block is copied into a 64-byte array before compression. k + j is the read
		// position after any bytes used to finish the buffered block.
		while (Size >= 0x40)
		{
			SBUtils.__Global.SetLength(ref bl, 64); 
			SBUtils.__Global.Move(Chunk, (int)(k + j), bl, 0, 64);
			BlockMACSHA1(bl, ref Context);
			j = j + 0x40;
			Size -= 0x40;
		}
	
		if (Size > 0)
		{
			SBUtils.__Global.Move(Chunk, (int)(k + j), Context.Buffer, 0, (int)Size);
			Context.BufSize = Size;
		}
	}

	public static void HashMACSHA1(ref TMACSHA1Context Context, byte[] Chunk, int Offset, int Count)
	{
		byte[] tmp = SBUtils.__Global.CloneBuffer(Chunk, Offset, Count);
		HashMACSHA1(ref Context, tmp, (tmp != null) ? (uint)tmp.Length : 0);
	}

	public static TMessageDigest256 FinalizeMACSHA256(ref TMACSHA256Context Context)
	{
		// Finishing the inner hash consumes Context.Ctx, so no more data can be hashed into this
		// context afterwards.
		TMessageDigest256 Inner = SBSHA2.__Global.FinalizeSHA256(ref Context.Ctx);
		TSHA256Context tmpCtx = default;
		SBSHA2.__Global.InitializeSHA256(ref tmpCtx);
		// The entire oKey array goes into the outer hash, so its length is exactly what gets
		// hashed before the inner digest.
		SBSHA2.__Global.HashSHA256(ref tmpCtx, Context.oKey, 0, (uint)Context.oKey.Length);
		// 0x20 is the 32-byte SHA-256 digest.
		SBSHA2.__Global.HashSHA256(ref tmpCtx, SBUtils.__Global.StructureToByteArray(Inner), 0, 0x20);
		return SBSHA2.__Global.FinalizeSHA256(ref tmpCtx);
	}

	public static void HashMACSHA256(ref TMACSHA256Context Context, byte[] Chunk, int StartIndex, int Size)
	{
		// The data goes directly into the inner SHA-256 state, with no buffering in this layer.
		SBSHA2.__Global.HashSHA256(ref Context.Ctx, Chunk, StartIndex, (uint)Size);
	}

	public static TMessageDigest512 FinalizeMACSHA512(ref TMACSHA512Context Context)
	{
		TMessageDigest512 Inner = SBSHA2.__Global.FinalizeSHA512(ref Context.Ctx);
		SBSHA2.TSHA512Context tmpCtx = default;
		SBSHA2.__Global.InitializeSHA512(ref tmpCtx);
		SBSHA2.__Global.HashSHA512(ref tmpCtx, Context.oKey, 0, (uint)Context.oKey.Length);
		// 0x40 is the 64-byte SHA-512 inner digest.
		SBSHA2.__Global.HashSHA512(ref tmpCtx, SBUtils.__Global.StructureToByteArray(Inner), 0, 0x40);
		return SBSHA2.__Global.FinalizeSHA512(ref tmpCtx);
	}

	public static void HashMACSHA512(ref TMACSHA512Context Context, byte[] Chunk, int StartIndex, int Size)
	{
		SBSHA2.__Global.HashSHA512(ref Context.Ctx, Chunk, StartIndex, (uint)Size);
	}

	public static TMessageDigest224 FinalizeMACSHA224(ref TMACSHA256Context Context)
	{
		// SHA-224 shares the SHA-256 context type. Only its 0x1c, or 28, digest bytes enter the
		// outer hash.
		TMessageDigest224 Inner = SBSHA2.__Global.FinalizeSHA224(ref Context.Ctx);
		TSHA256Context tmpCtx = default;
		SBSHA2.__Global.InitializeSHA224(ref tmpCtx);
		SBSHA2.__Global.HashSHA224(ref tmpCtx, Context.oKey, 0, (uint)Context.oKey.Length);
		SBSHA2.__Global.HashSHA224(ref tmpCtx, SBUtils.__Global.StructureToByteArray(Inner), 0, 0x1c);
		return SBSHA2.__Global.FinalizeSHA224(ref tmpCtx);
	}

	public static void HashMACSHA224(ref TMACSHA256Context Context, byte[] Chunk, int StartIndex, int Size)
	{
		SBSHA2.__Global.HashSHA224(ref Context.Ctx, Chunk, StartIndex, (uint)Size);
	}

	public static TMessageDigest384 FinalizeMACSHA384(ref TMACSHA512Context Context)
	{
		// SHA-384 uses the SHA-512 context type. Its inner digest is 0x30, or 48, bytes.
		TMessageDigest384 Inner = SBSHA2.__Global.FinalizeSHA384(ref Context.Ctx);
		SBSHA2.TSHA512Context tmpCtx = default;
		SBSHA2.__Global.InitializeSHA384(ref tmpCtx);
		SBSHA2.__Global.HashSHA384(ref tmpCtx, Context.oKey, 0, (uint)Context.oKey.Length);
		SBSHA2.__Global.HashSHA384(ref tmpCtx, SBUtils.__Global.StructureToByteArray(Inner), 0, 0x30);
		return SBSHA2.__Global.FinalizeSHA384(ref tmpCtx);
	}

	public static void HashMACSHA384(ref TMACSHA512Context Context, byte[] Chunk, int StartIndex, int Size)
	{
		SBSHA2.__Global.HashSHA384(ref Context.Ctx, Chunk, StartIndex, (uint)Size);
	}
	}
}
