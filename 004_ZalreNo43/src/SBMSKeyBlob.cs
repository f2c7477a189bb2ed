/*
 * Converts a DER-encoded RSA or DSS private key into a little-endian key blob, and provides
 * helpers that parse the fixed headers of such blobs and rebuild ASN.1 keys from blob data.
 * WriteMSKeyBlob drives the write path. It calls EstimateBlobSize to size or check the output
 * buffer, writes an 8-byte header, then hands the body to WriteRSAPrivateKey or
 * WriteDSSPrivateKey, which return the bytes written or -1. The Parse helpers read header fields
 * from an existing blob at a given index and return 0 or an error code. DSS2PrivateKey and
 * EncodeRSAPublicKey go the other way, turning blob or raw integers back into ASN.1 encodings. All
 * members are static and share no mutable state.
 */
namespace SBMSKeyBlob
{
using System;
using System.Runtime.InteropServices;

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class __Global{
			/// <summary>
			/// Error codes are consecutive values. The parse helpers and DSS2PrivateKey return one
			/// of them on failure and 0 on success.
			/// </summary>
			public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE = 8449;
			public const int SB_MSKEYBLOB_ERROR_INVALID_FORMAT = 8450;
			public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION = 8451;
			public const int SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL = 8452;
			public const int SB_MSKEYBLOB_ERROR_NO_PRIVATE_KEY = 8453;
			public const int SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM = 8454;
			/// <summary>
			/// Selects the algorithm in WriteMSKeyBlob and EstimateBlobSize. With any other value
			/// the estimate is 0 and the write returns false.
			/// </summary>
			public const int SB_KEY_BLOB_RSA = 1;
			public const int SB_KEY_BLOB_DSS = 2;
			
	/// <summary>
	/// Blob type bytes accepted by ParsePublicKeyStruc. Only MS_PRIVATEKEYBLOB is ever written
	/// here.
	/// </summary>
	internal const int MS_SIMPLEKEYBLOB = 1;

	internal const int MS_PUBLICKEYBLOB = 6;

	internal const int MS_PRIVATEKEYBLOB = 7;

	internal const int MS_PLAINTEXTKEYBLOB = 8;

	/// <summary>
	/// Version byte written into every header; ParsePublicKeyStruc rejects any other value.
	/// </summary>
	internal const int MS_VERSION = 2;
	/// <summary>
	/// Creates a Microsoft ole blob from rsa or dss private key
	/// </summary>
	/// <param name="Buffer">buffer for dsa or rsa private key</param>
	/// <param name="OutBuffer">buffer for output ole blob</param>
	/// <param name="OutSize">size of output [in] buffer, estimated required size[if OutBuffer is not long enough]</param>
	/// <param name="BlobType">SB_KEY_BLOB_DSS or SB_KEY_BLOB_RSA</param>
	public static bool WriteMSKeyBlob(byte[] Buffer, ref byte[] OutBuffer, ref int OutSize, byte BlobType)
	{
		bool result;
		int l;
		uint AlgId;
		int Offset,Count;
		// estimate necessary size and check the buffer
		try
		{
			// EstimateBlobSize throws on malformed input. Catching every exception and setting
			// OutSize to 0 lets a caller tell a parse failure (OutSize 0) from a too-small buffer
			// (OutSize nonzero).
			Count = EstimateBlobSize(Buffer, BlobType);
		}
		catch
		{
			OutSize = 0;
			result = false;
			return result;
		}
		// OutSize -1 asks this method to size OutBuffer itself. Any other OutSize smaller than the
		// estimate returns false with the required size, so the caller can allocate and retry.
		// Example: a modulus field with 129 content bytes gives Count = 129*5+16 = 661; with
		// OutSize 600 the call returns false and OutSize becomes 661.
		if (Count > OutSize && OutSize != -1)
		{
			OutSize = Count;
			result = false;
			return result;
		}
		if (OutSize == -1)
		{
			SBUtils.__Global.SetLength(ref OutBuffer, Count);
			OutSize = Count;
		}
		// The header is 8 bytes: blob type, version, two zero reserved bytes, then the 4-byte
		// algorithm id.
		Offset = 0;
		/* PublicKeySTRUC */
		// bType - that's an alg specific private key
		OutBuffer[Offset] = (byte)MS_PRIVATEKEYBLOB;
		// bVersion
		OutBuffer[Offset + 1] = (byte)MS_VERSION;
		// reserved
		OutBuffer[Offset + 2] = 0;
		OutBuffer[Offset + 3] = 0;
		// set alg
		if (BlobType == SB_KEY_BLOB_DSS)
		{
			// These AlgId values also pick the body writer further down, so each constant must
			// match the one tested there.
			AlgId = 0x00220000U;
		}
		else if (BlobType == SB_KEY_BLOB_RSA)
		{
			AlgId = 0x00A40000U;
		}
		else
		{
			
			// For an unknown BlobType the header bytes are still written, but no body writer
			// matches, so the method returns false.
			AlgId = 0x00000000U;
		}
		// The id is stored most significant byte first. For the RSA value, bytes 4..7 become 00 A4
		// 00 00.
		OutBuffer[Offset + 4] = (byte)(AlgId >> 24);
		OutBuffer[Offset + 5] = (byte)((AlgId >> 16) & 0xFF);
		OutBuffer[Offset + 6] = (byte)((AlgId >> 8) & 0xFF);
		OutBuffer[Offset + 7] = (byte)(AlgId & 0xFF);
		Offset += 8;
		
			if (AlgId == 0x00220000U)
			{
				l = WriteDSSPrivateKey(Buffer, ref OutBuffer, Offset);
			}
			else
			{
				// rsa
				if (AlgId == 0x00A40000U)
				{
					l = WriteRSAPrivateKey(Buffer, ref OutBuffer, Offset);
				}
				else
				{
					l = -1;
				}
			}
			// On success OutSize is the real length: 8 header bytes plus the body. This can be
			// smaller than the estimate. On failure OutSize keeps its earlier value.
			if (l != -1)
			{
				OutSize = 8 + l;
				result = true;
			}
			else
			{
				result = false;
			}
		return result;
	}

	/* handles PUBLICKEYSTRUC */
	internal static int ParsePublicKeyStruc(byte[] Buffer, int Index, out int BlobType, out uint KeyAlg)
	{
		// Reads the 8-byte header at Index and validates type, version and the reserved zeros,
		// stopping at the first bad field. Buffer must hold 8 bytes from Index, or indexing
		// throws. BlobType is left at 0 unless the type byte is accepted.
		int result;
		BlobType = 0;
		KeyAlg = 0;
		if (!(Buffer[Index] == MS_SIMPLEKEYBLOB || Buffer[Index] == MS_PUBLICKEYBLOB || Buffer[Index] == MS_PRIVATEKEYBLOB || Buffer[Index] == MS_PLAINTEXTKEYBLOB))
		{
			result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_BLOB_TYPE;
			return result;
		}
		BlobType = Buffer[Index];
		// Index is a local copy, so the caller's position does not move. The caller must skip the
		// 8 bytes itself.
		Index++;
		if (!(Buffer[Index] == MS_VERSION))
		{
			result = SB_MSKEYBLOB_ERROR_UNSUPPORTED_VERSION;
			return result;
		}
		Index++;
		if (Buffer[Index] != 0x00 || Buffer[Index + 1] != 0x00)
		{
			result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
			return result;
		}
		Index += 2;
		// AlgId -> ordinary dword
		KeyAlg = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		result = 0;
		return result;
	}

	/* handles RSAPUBKEY */
	internal static int ParseRSAPUBKEY(byte[] Buffer, int Index, int BlobType, out uint BitLen, out uint PubExp)
	{
		// Reads 12 bytes: a 4-byte magic, the bit length and the public exponent, each
		// little-endian. The magic must be the one paired with the BlobType from
		// ParsePublicKeyStruc: one value for public blobs, another for private ones. Any other
		// combination returns INVALID_FORMAT with both outputs left at 0.
		int result = 0;
		uint m;
		BitLen = 0;
		PubExp = 0;
		m = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		if (!(m == 826364754U && BlobType == MS_PUBLICKEYBLOB || m == 843141970U && BlobType == MS_PRIVATEKEYBLOB))
		{
			result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
			return result;
		}
		Index += 4;
		BitLen = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		Index += 4;
		PubExp = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		return result;
	}

	/* handles DSSPUBKEY */
	internal static int ParseDSSPUBKEY(byte[] Buffer, int Index, out uint BitLen)
	{
		// Reads an 8-byte magic and bit length. Either of two magic values is accepted, whatever
		// the blob type. On a bad magic, BitLen stays 0.
		int result = 0;
		uint m;
		BitLen = 0;
		m = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		if (m != 827544388U && m != 844321604U)
		{
			result = SB_MSKEYBLOB_ERROR_INVALID_FORMAT;
			return result;
		}
		Index += 4;
		BitLen = ((uint)Buffer[Index + 3] << 24) | ((uint)Buffer[Index + 2] << 16) | (uint)(Buffer[Index + 1] << 8) | Buffer[Index];
		return result;
	}

	/* encodes the specified modulus&exponent into pkcs#1 rsa public key */
	internal static bool EncodeRSAPublicKey(byte[] Modulus, byte[] Exponent, ref byte[] OutBuffer, ref int OutSize)
	{
		// Builds a SEQUENCE of two INTEGERs, modulus then exponent, and saves it through
		// SaveToBuffer. Both arrays must be non-empty big-endian values, because their first byte
		// is read unconditionally.
		SBASN1Tree.TElASN1ConstrainedTag Tmp;
		SBASN1Tree.TElASN1ConstrainedTag Tmp2;
		SBASN1Tree.TElASN1SimpleTag Tmp3;
		byte[] IntContent = null;
		int ModSize = Modulus == null ? 0 : Modulus.Length, ExpSize = Exponent == null ? 0 : Exponent.Length;
		int j;
		bool result;
		Tmp = new SBASN1Tree.TElASN1ConstrainedTag();
		Tmp2 = Tmp;
		Tmp2.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		Tmp3 = (SBASN1Tree.TElASN1SimpleTag)Tmp2.GetField(Tmp2.AddField(false));
		Tmp3.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
		// ASN.1 INTEGER is signed, so a value whose top bit is set needs a leading zero byte to
		// stay positive. A 128-byte modulus starting with 0xC3 becomes 129 content bytes, 00 C3
		// and so on.
		if (Modulus[0] < 0x80)
		{
			SBUtils.__Global.SetLength(ref IntContent, ModSize);
			j = 0;
		}
		else
		{
			SBUtils.__Global.SetLength(ref IntContent, ModSize + 1);
			IntContent[0] = 0;
			j = 1;
		}
		SBUtils.__Global.Move(Modulus, 0, IntContent, j, ModSize);
		Tmp3.Content = IntContent;
		Tmp3 = (SBASN1Tree.TElASN1SimpleTag)Tmp2.GetField(Tmp2.AddField(false));
		Tmp3.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
		// The same sign rule applies to the exponent: 01 00 01 stays 3 bytes, while a first byte
		// of 0x80 or more gets a zero prepended.
		if (Exponent[0] < 0x80)
		{
			SBUtils.__Global.SetLength(ref IntContent, ExpSize);
			j = 0;
		}
		else
		{
			SBUtils.__Global.SetLength(ref IntContent, ExpSize + 1);
			IntContent[0] = 0;
			j = 1;
		}
		SBUtils.__Global.Move(Exponent, 0, IntContent, j, ExpSize);
		Tmp3.Content = IntContent;
		result = Tmp2.SaveToBuffer(ref OutBuffer, ref OutSize);
		return result;
	}

	/* assumes that BytesInKey has already been calculated; 

		the last two parameters are used to indicate the requested buffer size if the `OutBuffer` parameter is empty */
	internal static int DSS2PrivateKey(byte[] Buffer, int P, int BytesInKey, ref byte[] OutBuffer, ref int OutSize)
	{ 
		int result, j;
		byte[] P_Key = null, Q_Key = null, G_Key = null, X_Key = null, Y_Key = null;
		SBMath.TLInt tX = default(SBMath.TLInt), tG = default(SBMath.TLInt), tP = default(SBMath.TLInt), tY = default(SBMath.TLInt);
		// read next key in OLE format
		SBUtils.__Global.SetLength(ref P_Key, BytesInKey);
		// Blob integers are stored least significant byte first; each loop reverses one of them
		// into big-endian order. The fields are read back to back from P: P (BytesInKey), Q (20),
		// G (BytesInKey) and X (20). With BytesInKey 128 that consumes 296 bytes.
		j = BytesInKey - 1;
		while (j >= 0)
		{
			P_Key[j] = Buffer[P];
			P++;
			j--;
		}
		SBUtils.__Global.SetLength(ref Q_Key, 20);
		j = 20 - 1;
		while (j >= 0)
		{
			Q_Key[j] = Buffer[P];
			P++;
			j--;
		}
		SBUtils.__Global.SetLength(ref G_Key, BytesInKey);
		j = BytesInKey - 1;
		while (j >= 0)
		{
			G_Key[j] = Buffer[P];
			P++;
			j--;
		}
		SBUtils.__Global.SetLength(ref X_Key, 20);
		j = 20 - 1;
		while (j >= 0)
		{
			X_Key[j] = Buffer[P];
			P++;
			j--;
		}
		// Y is not read from the blob, so a placeholder of G's length plus 4 bytes stands in for
		// the first encoding pass.
		SBUtils.__Global.SetLength(ref Y_Key, (G_Key == null ? 0 : G_Key.Length) + 4);
		// The first encode runs before the costly exponentiation. If it fails, BUFFER_TOO_SMALL is
		// returned at once; the comment above says it reports the needed size through OutSize.
		if (!SBDSA.__Global.EncodePrivateKey(P_Key, Q_Key, G_Key, Y_Key, X_Key, ref OutBuffer, ref OutSize))
		{
			result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
			return result;
		}
		
		SBMath.__Global.LCreate(ref tX);
		SBMath.__Global.LCreate(ref tG);
		SBMath.__Global.LCreate(ref tP);
		SBMath.__Global.LCreate(ref tY);
		SBUtils.__Global.PointerToLInt(ref tX, X_Key, 20);
		SBUtils.__Global.PointerToLInt(ref tG, G_Key, BytesInKey);
		SBUtils.__Global.PointerToLInt(ref tP, P_Key, BytesInKey);
		// Computes Y = G^X mod P, the DSA public value. The second encode needs it because the
		// blob holds only the private key X.
		SBMath.__Global.LMModPower(tG, tX, tP, ref tY);
		// Y_Key is resized to 4 bytes per limb of tY before conversion back to bytes.
		SBUtils.__Global.SetLength(ref Y_Key, tY.Length * 4);
		SBUtils.__Global.LIntToPointer(tY, ref Y_Key);
		SBMath.__Global.LDestroy(ref tX);
		SBMath.__Global.LDestroy(ref tG);
		SBMath.__Global.LDestroy(ref tP);
		SBMath.__Global.LDestroy(ref tY);
		if (SBDSA.__Global.EncodePrivateKey(P_Key, Q_Key, G_Key, Y_Key, X_Key, ref OutBuffer, ref OutSize))
		{
			result = 0;
		}
		else
		{
			result = SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL;
		}
		return result;
	}

	/* Buffer contains PKCS#8; returns OLE file size */
	internal static int EstimateBlobSize(byte[] Buffer, byte BlobType)
	{
		SBASN1Tree.TElASN1ConstrainedTag Tmp;
		int Size_prime, result;
		// For RSA, the input must be one constructed element with exactly 9 children. Field 1's
		// content length n (the modulus, possibly with a sign byte) gives 5n+16. Example: a
		// 1024-bit key with a sign byte has n = 129 and an estimate of 661, while WriteMSKeyBlob
		// writes 8+12+128+5*64+128 = 596.
		if (BlobType == SB_KEY_BLOB_RSA)
		{
			Tmp = new SBASN1Tree.TElASN1ConstrainedTag();
			if (!Tmp.LoadFromBuffer(Buffer))
			{
				// The message is empty because WriteMSKeyBlob swallows every exception and reports
				// only false.
				throw new Exception("");
			}
			if (Tmp.Count != 1 || !Tmp.GetField(0).IsConstrained)
			{
				throw new Exception("");
			}
			if (((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).Count != 9)
			{
				throw new Exception("");
			}
			else
			{
				Size_prime = (((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).GetField(1)).FContent == null ? 0 : ((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).GetField(1)).FContent.Length);
				result = Size_prime * 5 + 16;
			}
		}
		else if (BlobType == SB_KEY_BLOB_DSS)
		{
			// For DSS, the input must be one constructed element with exactly 6 children. Field
			// 1's content length n gives 2n+96; n = 129 yields 354.
			Tmp = new SBASN1Tree.TElASN1ConstrainedTag();
			if (!Tmp.LoadFromBuffer(Buffer))
			{
				throw new Exception("");
			}
			if (Tmp.Count != 1 || !Tmp.GetField(0).IsConstrained)
			{
				throw new Exception("");
			}
			if (((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).Count != 6)
			{
				throw new Exception("");
			}
			else
			{
				Size_prime = (((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).GetField(1)).FContent == null ? 0 : ((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Tmp.GetField(0)).GetField(1)).FContent.Length);
				result = Size_prime * 2 + 96;
			}
		}
		else
		{
			
			// Returns 0 for an unknown type; WriteMSKeyBlob then continues into its
			// unknown-algorithm branch.
			result = 0;
		}
		return result;
	}

	/* dumps the contents of buffer into the dest as SH `PRIVATEKEYBLOB`; returns the number of bytes written */
	internal static int WriteDSSPrivateKey(byte[] Buffer, ref byte[] Dest, int Offset)
	{
		// Returns -1 if decoding fails, otherwise the body length written from Offset.
		int result = -1, G_Size, X_Size, P_Size, Q_Size, Y_Size;
		byte[] P = null, Q = null, X = null, Y = null, G = null;
		int KeyBitLen;
		int k, t, t2;
		G_Size = 0;
		X_Size = 0;
		P_Size = 0;
		Q_Size = 0;
		Y_Size = 0;
		G = null;
		// The first DecodePrivateKey call, with empty buffers, only fills in the sizes. The arrays
		// are then allocated, and the second call fills the values.
		SBDSA.__Global.DecodePrivateKey(Buffer, P, ref P_Size, ref Q, ref Q_Size, ref X, ref X_Size, ref Y, ref Y_Size, ref G, ref G_Size);
		SBUtils.__Global.SetLength(ref P, P_Size);
		SBUtils.__Global.SetLength(ref Q, Q_Size);
		SBUtils.__Global.SetLength(ref X, X_Size);
		SBUtils.__Global.SetLength(ref Y, Y_Size);
		SBUtils.__Global.SetLength(ref G, G_Size);
		
		if (!SBDSA.__Global.DecodePrivateKey(Buffer, P, ref P_Size, ref Q, ref Q_Size, ref X, ref X_Size, ref Y, ref Y_Size, ref G, ref G_Size))
		{
			return result;
		}
		SBUtils.__Global.SetLength(ref P, P_Size);
		SBUtils.__Global.SetLength(ref Q, Q_Size);
		SBUtils.__Global.SetLength(ref X, X_Size);
		SBUtils.__Global.SetLength(ref G, G_Size);
		// Strips the leading zero sign bytes that ASN.1 integers carry. P loses every leading
		// zero, Q and G stop at 20 bytes, and X stops at P's length.
		while (P[0] == 0)
		{
			P = SBUtils.__Global.Copy(P, 1, P == null ? 0 : P.Length);
		}
		while (Q[0] == 0 && (Q == null ? 0 : Q.Length) > 20)
		{
			Q = SBUtils.__Global.Copy(Q, 1, Q == null ? 0 : Q.Length);
		}
		while (X[0] == 0 && (X == null ? 0 : X.Length) > (P == null ? 0 : P.Length))
		{
			X = SBUtils.__Global.Copy(X, 1, X == null ? 0 : X.Length);
		}
		while (G[0] == 0 && (G == null ? 0 : G.Length) > 20)
		{
			G = SBUtils.__Global.Copy(G, 1, G == null ? 0 : G.Length);
		}
		

		P_Size = P == null ? 0 : P.Length;
		Q_Size = Q == null ? 0 : Q.Length;
		G_Size = G == null ? 0 : G.Length;
		X_Size = X == null ? 0 : X.Length;

		// The bit length comes from P's byte count: 128 bytes gives 1024, stored as 00 04 00 00.
		KeyBitLen = P_Size << 3;
		// The 8-byte key struct holds a 4-character ASCII tag, then the bit length least
		// significant byte first.
		k = Offset;
		/* .. and the bloody PUBKEYSTUC */
		Dest[k + 0] = (byte)'D';
		Dest[k + 1] = (byte)'S';
		Dest[k + 2] = (byte)'S';
		Dest[k + 3] = (byte)'2';
		/* KeyBitLen as ordinary integer */
		Dest[k + 4] = (byte)(KeyBitLen & 0xFF);
		Dest[k + 5] = (byte)((KeyBitLen >> 8) & 0xFF);
		Dest[k + 6] = (byte)((KeyBitLen >> 16) & 0xFF);
		Dest[k + 7] = (byte)(KeyBitLen >> 24);
		k += 8;
		

		// Integers are written reversed, least significant byte first, back to back with no length
		// prefixes, in the order P, Q, X, G. A reader must derive their sizes from the bit length.
		for (t = 0, t2 = (P_Size-1); t<=t2;t++)
		{
			Dest[k + t] = P[P_Size - t - 1];
		}
		k += P_Size;
		for (t = 0, t2 = (Q_Size-1); t<=t2;t++)
		{
			Dest[k + t] = Q[Q_Size - t - 1];
		}
		k += Q_Size;
		for (t = 0, t2 = (X_Size-1); t<=t2;t++)
		{
			Dest[k + t] = X[X_Size - t - 1];
		}
		k += X_Size;
		for (t = 0, t2 = (G_Size-1); t<=t2;t++)
		{
			Dest[k + t] = G[G_Size - t - 1];
		}
		k += G_Size;
		// After the integers come 4 bytes of 0xFF and then 20 bytes from SBRndGenerate(256), so
		// two calls on the same key give different output.
		for (t = 0; t <= 3; t++)
		{
			Dest[k + t] = 0xFF; // counter ?
		}
		k += 4;
		for (t = 0; t <= 19; t++)
		{
			Dest[k + t] = (byte)SBUtils.__Global.SBRndGenerate(256);
		}
		k += 20;
		// With a 128-byte P, a 20-byte Q and X, and a 128-byte G, this returns
		// 8+128+20+20+128+4+20 = 328.
		result = k - Offset;
		return result;
	}

	internal static int WriteRSAPrivateKey(byte[] Buffer, ref byte[]Dest, int Offset)
	{
		// Returns -1 on any structural failure, otherwise the body length written from Offset.
		int result = -1;
		SBASN1Tree.TElASN1ConstrainedTag Tmp;
		int i, KeyBitLen, Key_2Bytes;
		SBASN1Tree.TElASN1SimpleTag Tmp2;
		byte[] Content = null, Modulus = null, Padded = null;
		int j;
		Tmp = new SBASN1Tree.TElASN1ConstrainedTag();
		if (!Tmp.LoadFromBuffer(Buffer))
		{
			return result;
		}
		// Requires one constructed element with at least 9 children. The first 9 must be
		// primitive, because each one is cast to TElASN1SimpleTag below.
		if (Tmp.Count != 1 || !Tmp.GetField(0).IsConstrained || ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).Count < 9)
		{
			return result;
		}
		
		for (i = 0; i <= 8; i++)
		{
			if (((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(i).IsConstrained)
			{
				return result;
			}
		}
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(1);
		Content = Tmp2.FContent;
		/* account leading zero byte in modulus */
		for (i = 0; i <= (Content == null ? 0 : Content.Length) && Content[i] == 0; i++)
			;
		// Stripping leading zeros makes the bit length follow the real modulus size: content 00 C3
		// plus 127 more bytes becomes 128 bytes, so KeyBitLen is 1024.
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		KeyBitLen = (Content == null ? 0 : Content.Length) << 3;
		Modulus = Content;
		j = Offset;
		/* .. and the bloody PUBKEYSTUC */
		Dest[j + 0] = (byte)'R';
		Dest[j + 1] = (byte)'S';
		Dest[j + 2] = (byte)'A';
		Dest[j + 3] = (byte)'2';
		/* KeyBitLen as ordinary integer */
		Dest[j + 4] = (byte)(KeyBitLen & 0xFF);
		Dest[j + 5] = (byte)((KeyBitLen >> 8) & 0xFF);
		Dest[j + 6] = (byte)((KeyBitLen >> 16) & 0xFF);
		Dest[j + 7] = (byte)((KeyBitLen >> 24) & 0xFF);
		// Field 2, the public exponent, must fit in 4 bytes. A shorter value is left-padded, so 01
		// 00 01 becomes 00 01 00 01 and is written reversed as 01 00 01 00.
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(2);
		Content = Tmp2.FContent;
		if ((Content == null ? 0 : Content.Length) > 4)
		{
			return result;
		}
		if ((Content == null ? 0 : Content.Length) < 4)
		{
			SBUtils.__Global.SetLength(ref Padded, 4);
			SBUtils.__Global.FillChar(Padded, 4, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, 4 - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, 4);
			SBUtils.__Global.Move(Padded, 0, Content, 0, 4);
		}
		Dest[j + 8] = Content[3];
		Dest[j + 9] = Content[2];
		Dest[j + 10] = Content[1];
		Dest[j + 11] = Content[0];
		j += 12;
		/* Modulus */
		for (i = 0; i <= (Modulus == null ? 0 : Modulus.Length) - 1; i++)
		{
			Dest[j + i] = Modulus[(Modulus == null ? 0 : Modulus.Length) - i - 1];
		}
		j += Modulus == null ? 0 : Modulus.Length;
		/* Prime1 */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(4);
		Content = Tmp2.FContent;
		// The scan stops at the first nonzero byte, so the value must contain one.
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 4;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		/* Prime2 */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(5);
		Content = Tmp2.FContent;
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 4;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		/* Exponent1 */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(6);
		Content = Tmp2.FContent;
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 4;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		/* Exponent2 */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(7);
		Content = Tmp2.FContent;
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 4;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		/* Coefficient */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(8);
		Content = Tmp2.FContent;
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 4;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		/* privateExponent */
		Tmp2 = (SBASN1Tree.TElASN1SimpleTag) ((SBASN1Tree.TElASN1ConstrainedTag) Tmp.GetField(0)).GetField(3);
		Content = Tmp2.FContent;
		for (i = 0; Content[i] == 0; i++)
			;
		Content = SBUtils.__Global.Copy(Content, i, Content == null ? 0 : Content.Length);
		Key_2Bytes = KeyBitLen >> 3;
		if ((Content == null ? 0 : Content.Length) < Key_2Bytes)
		{
			SBUtils.__Global.SetLength(ref Padded, Key_2Bytes);
			SBUtils.__Global.FillChar(Padded, Key_2Bytes, (byte)0, 0);
			SBUtils.__Global.Move(Content, 0, Padded, Key_2Bytes - (Content == null ? 0 : Content.Length), Content == null ? 0 : Content.Length);
			SBUtils.__Global.SetLength(ref Content, Key_2Bytes);
			SBUtils.__Global.Move(Padded, 0, Content, 0, Key_2Bytes);
		}
		for (i = 0; i <= (Content == null ? 0 : Content.Length) - 1; i++)
		{
			Dest[j + i] = Content[(Content == null ? 0 : Content.Length) - i - 1];
		}
		j += Content == null ? 0 : Content.Length;
		// For a 1024-bit key this is 12+128+5*64+128 = 588 bytes.
		result = j - Offset;
		return result;
	}
}
}
