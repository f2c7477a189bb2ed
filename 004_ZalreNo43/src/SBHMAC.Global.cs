// SBHMAC.Global.cs
// The other half of the SBHMAC unit: the HMAC-SHA-384/512 context, HMAC-MD5 and HMAC-SHA-1
// finalization, the SHA-1 block step and the HMAC-SHA-2 initializers (RFC 2104, RFC 4231).

using System;
using SBUtils;
using SBSHA2;

namespace SBHMAC
{
	/// <summary>
	/// HMAC state for SHA-384 and SHA-512. oKey holds the key block XORed with 0x5c for the outer
	/// hash, and Ctx is the inner hash, already fed with the key block XORed with 0x36.
	/// </summary>
	public struct TMACSHA512Context
	{
		public byte[] oKey;
		public SBSHA2.TSHA512Context Ctx;
	}

	public partial class __Global
	{
		/// <summary>
		/// Runs one SHA-1 compression over the first 64 bytes of Chunk and updates the context's
		/// five chaining words in place.
		/// </summary>
		public static void BlockMACSHA1(byte[] Chunk, ref TMACSHA1Context Context)
		{
			SBSHA.__Global.InternalSHA1(SBSHA.__Global.ExpandSHA1(Chunk, 0), ref Context.A, ref Context.B, ref Context.C, ref Context.D, ref Context.E);
		}

		/// <summary>
		/// The padding's length field is Size plus 64, so it also covers the 64-byte inner key
		/// block: with Size 3 it records 67 bytes, or 536 bits. The 16-byte inner digest is then
		/// written at offset 64 of oKey, so oKey must hold at least 80 bytes, and MD5 of those 80
		/// bytes is the MAC.
		/// </summary>
		public static TMessageDigest128 FinalizeMACMD5(ref TMACMD5Context Context)
		{
			byte[] Pad = SBMD.__Global.MDPadding(Context.BufSize, 64 + (long)Context.Size, false);
			HashMACMD5(ref Context, Pad);
			TMessageDigest128 Inner = new TMessageDigest128(Context.A, Context.B, Context.C, Context.D);
			SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(Inner), 0, Context.oKey, 64, 16);
			return SBMD.__Global.HashMD5(Context.oKey, 80);
		}

		/// <summary>
		/// Same steps as FinalizeMACMD5 but with a big-endian length. The five words are
		/// byte-swapped so the 20 digest bytes follow the outer key at offset 64, and SHA-1 runs
		/// over 84 bytes.
		/// </summary>
		public static TMessageDigest160 FinalizeMACSHA1(ref TMACSHA1Context Context)
		{
			byte[] Pad = SBMD.__Global.MDPadding(Context.BufSize, 64 + (long)Context.Size, true);
			HashMACSHA1(ref Context, Pad, (uint)Pad.Length);
			TMessageDigest160 Inner = new TMessageDigest160(SBUtils.__Global.SwapUInt32(Context.A), SBUtils.__Global.SwapUInt32(Context.B),
				SBUtils.__Global.SwapUInt32(Context.C), SBUtils.__Global.SwapUInt32(Context.D), SBUtils.__Global.SwapUInt32(Context.E));
			SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(Inner), 0, Context.oKey, 64, 20);
			return SBSHA.__Global.HashSHA1(Context.oKey, 84);
		}

		// The key, hashed first when longer than the block, padded to the block and XORed with Pad
		static byte[] MACKey(byte[] Key, byte[] HashedKey, int BlockSize, byte Pad)
		{
			// A null key counts as empty, so the result is Pad repeated; shorter keys are
			// zero-filled. For example, key "key" with BlockSize 64 and Pad 0x36 gives the three
			// key bytes XORed with 0x36, then 61 bytes of 0x36.
			byte[] K = ((Key != null) && (Key.Length > BlockSize)) ? HashedKey : (Key ?? SBUtils.__Global.EmptyBuffer);
			byte[] Result = new byte[BlockSize];
			for (int I = 0; I < BlockSize; I++)
				Result[I] = (byte)(((I < K.Length) ? K[I] : 0) ^ Pad);
			return Result;
		}

		/// <summary>
		/// Gives the digest bytes only when Key is longer than BlockSize and null otherwise; MACKey
		/// reads HashedKey only in that same case.
		/// </summary>
		static byte[] MACKeyHash(byte[] Key, int BlockSize, Func<byte[], object> Hash)
		{
			return ((Key != null) && (Key.Length > BlockSize)) ? SBUtils.__Global.StructureToByteArray(Hash(Key)) : null;
		}

		/// <summary>
		/// SHA-224 and SHA-256 share the 64-byte block and the context type, and differ only in the
		/// key hash and the starting words. oKey is kept for finalization, while the inner pad
		/// block is hashed at once so the context is ready for message data.
		/// </summary>
		static void InitializeMACSHA256(ref TMACSHA256Context Context, byte[] Key, bool SHA224)
		{
			byte[] Hashed = MACKeyHash(Key, 64, K => SHA224 ? (object)SBSHA2.__Global.HashSHA224(K, 0, (uint)K.Length) : SBSHA2.__Global.HashSHA256(K, 0, (uint)K.Length));
			Context.oKey = MACKey(Key, Hashed, 64, 0x5c);
			if (SHA224)
				SBSHA2.__Global.InitializeSHA224(ref Context.Ctx);
			else
				SBSHA2.__Global.InitializeSHA256(ref Context.Ctx);
			SBSHA2.__Global.HashSHA256(ref Context.Ctx, MACKey(Key, Hashed, 64, 0x36), 0, 64);
		}

		public static void InitializeMACSHA224(ref TMACSHA256Context Context, byte[] Key)
		{
			InitializeMACSHA256(ref Context, Key, true);
		}

		public static void InitializeMACSHA256(ref TMACSHA256Context Context, byte[] Key)
		{
			InitializeMACSHA256(ref Context, Key, false);
		}

		/// <summary>
		/// The same steps as the SHA-256 initializer, with the 128-byte block of SHA-384 and
		/// SHA-512.
		/// </summary>
		static void InitializeMACSHA512(ref TMACSHA512Context Context, byte[] Key, bool SHA384)
		{
			byte[] Hashed = MACKeyHash(Key, 128, K => SHA384 ? (object)SBSHA2.__Global.HashSHA384(K, 0, (uint)K.Length) : SBSHA2.__Global.HashSHA512(K, 0, (uint)K.Length));
			Context.oKey = MACKey(Key, Hashed, 128, 0x5c);
			if (SHA384)
				SBSHA2.__Global.InitializeSHA384(ref Context.Ctx);
			else
				SBSHA2.__Global.InitializeSHA512(ref Context.Ctx);
			SBSHA2.__Global.HashSHA512(ref Context.Ctx, MACKey(Key, Hashed, 128, 0x36), 0, 128);
		}

		public static void InitializeMACSHA384(ref TMACSHA512Context Context, byte[] Key)
		{
			InitializeMACSHA512(ref Context, Key, true);
		}

		public static void InitializeMACSHA512(ref TMACSHA512Context Context, byte[] Key)
		{
			InitializeMACSHA512(ref Context, Key, false);
		}
	}
}
