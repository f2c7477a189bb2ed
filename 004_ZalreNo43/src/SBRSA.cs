using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;
using SBMD;
using SBSHA;
using SBSHA2;
using SBHashFunction;
using SBMath;
using SBASN1Tree;
using SBASN1;

namespace SBRSA
{
	/// <summary>
	/// Implements the RSA algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{

		public __Global()
		{
		}

		/// <summary>
		/// Checks a PKCS#1 v1.5 signature against a hash that is already computed. The signature is
		/// raised to PublicExponent modulo PublicModulus and the result is cut to the modulus byte
		/// length. The block must then hold a 00 01 or 01 header, a run of FF bytes, a zero
		/// separator and exactly the Hash bytes at its end. Hash is compared as raw bytes, so any
		/// DigestInfo wrapping must already be part of it. Returns false at the first mismatch.
		/// </summary>
		public static bool ValidateSignature(byte[] Hash, byte[] PublicModulus, byte[] PublicExponent, byte[] Signature)
		{
			TLInt Temp = null;
			TLInt TempHash = null;
			TLInt TempMod = null;
			TLInt TempExp = null;
			byte[] Pointer;
			int Size;
			bool result = false;
			SBMath.__Global.LCreate(ref Temp);
			SBMath.__Global.LCreate(ref TempHash);
			SBMath.__Global.LCreate(ref TempMod);
			SBMath.__Global.LCreate(ref TempExp);
			SBUtils.__Global.PointerToLInt(ref TempHash, Signature, (Signature != null) ? ((System.Array)Signature).Length : 0);
			SBUtils.__Global.PointerToLInt(ref TempExp, PublicExponent, (PublicExponent != null) ? ((System.Array)PublicExponent).Length : 0);
			SBUtils.__Global.PointerToLInt(ref TempMod, PublicModulus, (PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			// Temp = signature ^ exponent mod modulus, the recovered padded block as an integer;
			// TempHash holds the signature despite its name.
			SBMath.__Global.LMModPower(TempHash, TempExp, TempMod, ref Temp);
			// The byte buffer is sized at Temp.Length * 4 bytes, and the Size that LIntToPointer
			// hands back is what SetLength trims Pointer to after the TLInt values are released.
			Size = Temp.Length * 4;
			Pointer = new byte[Size];
			SBUtils.__Global.LIntToPointer(Temp, ref Pointer, ref Size);
			SBMath.__Global.LDestroy(ref TempHash);
			SBMath.__Global.LDestroy(ref TempExp);
			SBMath.__Global.LDestroy(ref TempMod);
			SBMath.__Global.LDestroy(ref Temp);
			SBUtils.__Global.SetLength(ref Pointer, Size);
			// If the converted value is longer than the modulus, only its last
			// PublicModulus.Length bytes are kept, shifted to the front. Example: a 132-byte
			// result against a 128-byte modulus drops its first 4 bytes. A shorter result is left
			// as is, so its first byte may be the 01 marker rather than 00; the header test below
			// accepts both forms.
			if (Size > ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0))
			{
				SBUtils.__Global.Move(Pointer, Size - ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0), Pointer, 0, ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0));
				SBUtils.__Global.SetLength(ref Pointer, ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0));
			}

			// Rejects the block unless it starts with 00 01 or with 01. Example: 00 01 FF ...
			// passes and the FF scan starts at index 2. 01 FF ... passes and the scan starts at
			// index 1. 00 02 ... fails.
			if ((Pointer[0] != 0 || Pointer[1] != 1) && Pointer[0] != 1)
			{
				return result;
			}

			// Size becomes the index just past the header, where the FF run begins; the same
			// 1-or-2 offset is subtracted again in the check below to count the FF bytes.
			if (Pointer[0] == 1)
			{
				Size = 1;
			}
			else
			{
				Size = 2;
			}
			// Advances Size over consecutive FF bytes and stops at the end of the block or at the
			// first other byte, which the next check requires to be the zero separator.
			while (Size < ((Pointer != null) ? ((System.Array)Pointer).Length : 0) && Pointer[Size] == 255)
			{
				Size++;
			}
			// PKCS#1 v1.5: at least eight FF bytes, then the zero separator, then the hash and nothing else
			if (Size >= ((Pointer != null) ? ((System.Array)Pointer).Length : 0) || Pointer[Size] != 0 ||
				Size - (Pointer[0] == 1 ? 1 : 2) < 8 ||
				Size + 1 + ((Hash != null) ? ((System.Array)Hash).Length : 0) != ((Pointer != null) ? ((System.Array)Pointer).Length : 0))
			{
				return result;
			}

			// Compares the last Hash.Length bytes of the block with Hash. Example: a 128-byte
			// block with header 00 01 and a 20-byte hash passes the length test only when the
			// separator sits at index 107 (107 + 1 + 20 = 128), that is, with 105 FF bytes.
			result = SBUtils.__Global.CompareMem(
				Pointer, ((Pointer != null) ? ((System.Array)Pointer).Length : 0) - ((Hash != null) ? ((System.Array)Hash).Length : 0),
				Hash, 0);
			return result;
		}

		/// <summary>
		/// Generates a key and writes the modulus, the public exponent and the private exponent
		/// into the caller's arrays. The modulus and private exponent buffers need Bits / 8 bytes
		/// and the public exponent buffer needs 4. With smaller buffers, all three sizes are set to
		/// Bits / 8 and false is returned before anything is generated. Example: Bits = 1024 needs
		/// 128, 128 and 4 bytes.
		/// </summary>
		public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize)
		{
			TLInt P = null;
			TLInt Q = null;
			TLInt Mod = null;
			TLInt Exp = null;
			TLInt Temp = null;
			TLInt PrivExp = null;
			int Size = Bits >> 3;
			bool result;
			if ((PublicModulusSize < Size) || (PrivateExponentSize < Size) || (PublicExponentSize < 4))
			{
				PublicModulusSize = Size;
				PrivateExponentSize = Size;
				PublicExponentSize = Size;
				result = false;
				return result;
			}
			SBMath.__Global.LCreate(ref P);
			SBMath.__Global.LCreate(ref Q);
			SBMath.__Global.LCreate(ref Mod);
			SBMath.__Global.LCreate(ref Exp);
			SBMath.__Global.LCreate(ref Temp);
			SBMath.__Global.LCreate(ref PrivExp);
			// Both primes are requested with the size argument Bits >> 6 (16 for Bits = 1024);
			// their product in Mod is the modulus.
			SBMath.__Global.LGenPrime(P, Bits >> 6, true);
			SBMath.__Global.LGenPrime(Q, Bits >> 6, true);
			SBMath.__Global.LMult(P, Q, ref Mod);
			// The freshly created Exp is subtracted from each prime, and the two differences are
			// multiplied back into Exp, the value LGCD pairs with the public exponent. Temp and
			// PrivExp serve only as scratch here and are overwritten right after.
			SBMath.__Global.LSub(P, Exp, ref Temp);
			SBMath.__Global.LSub(Q, Exp, ref PrivExp);
			SBMath.__Global.LMult(Temp, PrivExp, ref Exp);
			// PrivExp now holds the public exponent, initialised from the string "00010001"; this
			// is the value written to PublicExponent.
			SBMath.__Global.LInit(ref PrivExp, "00010001");
			// LGCD's fourth output, Temp, is written out as the private exponent. Its third output
			// lands in P and overwrites the prime, which is not read again in this method.
			SBMath.__Global.LGCD(PrivExp, Exp, ref P, ref Temp);
			SBUtils.__Global.LIntToPointer(Mod, ref PublicModulus, ref PublicModulusSize);
			SBUtils.__Global.LIntToPointer(PrivExp, ref PublicExponent, ref PublicExponentSize);
			SBUtils.__Global.LIntToPointer(Temp, ref PrivateExponent, ref PrivateExponentSize);
			SBMath.__Global.LDestroy(ref P);
			SBMath.__Global.LDestroy(ref Q);
			SBMath.__Global.LDestroy(ref Mod);
			SBMath.__Global.LDestroy(ref Exp);
			SBMath.__Global.LDestroy(ref Temp);
			SBMath.__Global.LDestroy(ref PrivExp);
			result = true;
			return result;
		}
		/// <summary>
		/// Performs the same generation as the shorter overload and also writes a private key blob.
		/// The blob is a SEQUENCE of nine INTEGERs: version 0, modulus, public exponent, private
		/// exponent, P, Q, the private exponent reduced by A1 and by A2, and a coefficient from
		/// LGCD(Q, P). Sign, Decrypt and the nine-field DecodePrivateKey read these fields back by
		/// position.
		/// </summary>
		public static bool Generate(int Bits, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize, ref byte[] PrivateKeyBlob, ref int PrivateKeyBlobSize)
		{
			TLInt P = null;
			TLInt Q = null;
			TLInt Mod = null;
			TLInt Exp = null;
			TLInt PrivExp = null;
			TLInt UVal = null;
			TLInt A1 = null;
			TLInt A2 = null;
			TLInt R = null;
			int Size = Bits >> 3;
			int size;
			byte[] TempPtr;
			TElASN1ConstrainedTag NewTag;
			TElASN1SimpleTag NewField;
			bool result;

			// Rough estimation of PKCS#1-encoded private key size (actual number is a bit 
			// larger)
			size = Size * 4 + ((Size >> 1) + 1) + 5 + 64;

			// For Bits = 1024 (Size = 128) the blob estimate is 128 * 4 + 65 + 5 + 64 = 646 bytes.
			// A smaller PrivateKeyBlobSize returns false with that number, and the other sizes are
			// set as in the shorter overload.
			if ((PublicModulusSize < Size) || (PrivateExponentSize < Size) ||
				(PublicExponentSize < 4) || (PrivateKeyBlobSize < size))
			{
				PublicModulusSize = Size;
				PrivateExponentSize = Size;
				PublicExponentSize = Size;
				PrivateKeyBlobSize = size;
				result = false;
				return result;
			}

			SBMath.__Global.LCreate(ref P);
			SBMath.__Global.LCreate(ref Q);
			SBMath.__Global.LCreate(ref Mod);
			SBMath.__Global.LCreate(ref Exp);
			SBMath.__Global.LCreate(ref PrivExp);
			SBMath.__Global.LCreate(ref UVal);
			SBMath.__Global.LCreate(ref A1);
			SBMath.__Global.LCreate(ref A2);
			SBMath.__Global.LCreate(ref R);

			// P and Q stay alive to the end because they are encoded into the blob. A1 and A2,
			// each prime minus the freshly created UVal, are also kept for the two reduced
			// exponents.
			SBMath.__Global.LGenPrime(P, Bits >> 6, true);
			SBMath.__Global.LGenPrime(Q, Bits >> 6, true);
			SBMath.__Global.LMult(P, Q, ref Mod);
			SBMath.__Global.LSub(P, UVal, ref A1);
			SBMath.__Global.LSub(Q, UVal, ref A2);
			SBMath.__Global.LMult(A1, A2, ref UVal);
			SBMath.__Global.LInit(ref R, "00010001");
			// R is the public exponent. LGCD's fourth output becomes the private exponent in
			// PrivExp, and its third output Exp is scratch that is overwritten later.
			SBMath.__Global.LGCD(R, UVal, ref Exp, ref PrivExp);
			SBUtils.__Global.LIntToPointer(Mod, ref PublicModulus, ref PublicModulusSize);
			SBUtils.__Global.LIntToPointer(R, ref PublicExponent, ref PublicExponentSize);
			SBUtils.__Global.LIntToPointer(PrivExp, ref PrivateExponent, ref PrivateExponentSize);

			// Builds the blob tree field by field. AddField(false) appends a primitive child whose
			// index GetField turns back into the tag, and each child is tagged INTEGER before its
			// content is set.
			NewTag = new TElASN1ConstrainedTag();
			NewTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			NewField.Content = VersionZero;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			// INTEGER content is signed, so a value whose first byte is 128 or more gets a zero
			// byte in front. The copy starts at index 1 of an array one byte longer, which leaves
			// index 0 at its default zero. Example: a modulus starting C3 is stored as 00 C3 ....
			if (PublicModulus[0] >= 128)
			{
				TempPtr = new byte[PublicModulus.Length + 1];
				SBUtils.__Global.Move(PublicModulus, 0, TempPtr, 1, PublicModulus.Length);
			}
			else
			{
				TempPtr = new byte[PublicModulus.Length];
				SBUtils.__Global.Move(PublicModulus, 0, TempPtr, 0, PublicModulus.Length);
			}
			NewField.Content = TempPtr;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			if (PublicExponent[0] >= 128)
			{
				TempPtr = new byte[PublicExponent.Length + 1];
				SBUtils.__Global.Move(PublicExponent, 0, TempPtr, 1, PublicExponent.Length);
			}
			else
			{
				TempPtr = new byte[PublicExponent.Length];
				SBUtils.__Global.Move(PublicExponent, 0, TempPtr, 0, PublicExponent.Length);
			}
			NewField.Content = TempPtr;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			if (PrivateExponent[0] >= 128)
			{
				TempPtr = new byte[PrivateExponent.Length + 1];
				SBUtils.__Global.Move(PrivateExponent, 0, TempPtr, 1, PrivateExponent.Length);
			}
			else
			{
				TempPtr = new byte[PrivateExponent.Length];
				SBUtils.__Global.Move(PrivateExponent, 0, TempPtr, 0, PrivateExponent.Length);
			}
			NewField.Content = TempPtr;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			// P and Q are converted straight from TLInt into a Length * 4-byte buffer. When the
			// first byte has its high bit set, the buffer grows by one, its bytes move up one
			// place and a zero is put in front, the same sign fix as above.
			Size = P.Length * 4;
			TempPtr = new byte[Size];
			SBUtils.__Global.LIntToPointer(P, ref TempPtr, ref Size);
			if (TempPtr[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref TempPtr, TempPtr.Length + 1);
				SBUtils.__Global.Move(TempPtr, 0, TempPtr, 1, TempPtr.Length - 1);
				TempPtr[0] = 0;
			}
			NewField.Content = TempPtr;
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			Size = Q.Length * 4;
			TempPtr = new byte[Size];
			SBUtils.__Global.LIntToPointer(Q, ref TempPtr, ref Size);
			if (TempPtr[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref TempPtr, TempPtr.Length + 1);
				SBUtils.__Global.Move(TempPtr, 0, TempPtr, 1, TempPtr.Length - 1);
				TempPtr[0] = 0;
			}
			NewField.Content = TempPtr;
			// Field 6 is PrivExp mod A1 and field 7, below, is PrivExp mod A2; the blob-based Sign
			// and Decrypt use them as the exponents for the two per-prime powers.
			SBMath.__Global.LMod(PrivExp, A1, ref Exp);
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			Size = Exp.Length * 4;
			TempPtr = new byte[Size];
			SBUtils.__Global.LIntToPointer(Exp, ref TempPtr, ref Size);
			if (TempPtr[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref TempPtr, TempPtr.Length + 1);
				SBUtils.__Global.Move(TempPtr, 0, TempPtr, 1, TempPtr.Length - 1);
				TempPtr[0] = 0;
			}
			NewField.Content = TempPtr;
			SBMath.__Global.LMod(PrivExp, A2, ref Exp);
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			Size = Exp.Length * 4;
			TempPtr = new byte[Size];
			SBUtils.__Global.LIntToPointer(Exp, ref TempPtr, ref Size);
			if (TempPtr[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref TempPtr, TempPtr.Length + 1);
				SBUtils.__Global.Move(TempPtr, 0, TempPtr, 1, TempPtr.Length - 1);
				TempPtr[0] = 0;
			}
			NewField.Content = TempPtr;
			// The coefficient comes from LGCD(Q, P): its fourth output, Exp, is encoded as field
			// 8. The blob-based Sign and Decrypt multiply the difference of the two partial
			// results by this value, modulo P.
			SBMath.__Global.LGCD(Q, P, ref UVal, ref Exp);
			NewField = (TElASN1SimpleTag)NewTag.GetField(NewTag.AddField(false));
			NewField.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			Size = Exp.Length * 4;
			TempPtr = new byte[Size];
			SBUtils.__Global.LIntToPointer(Exp, ref TempPtr, ref Size);
			if (TempPtr[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref TempPtr, TempPtr.Length + 1);
				SBUtils.__Global.Move(TempPtr, 0, TempPtr, 1, TempPtr.Length - 1);
				TempPtr[0] = 0;
			}
			NewField.Content = TempPtr;
			// SaveToBuffer writes into the caller's blob buffer and its result becomes the
			// method's result; the TLInt values are destroyed whether it succeeds or not.
			result = NewTag.SaveToBuffer(ref PrivateKeyBlob, ref PrivateKeyBlobSize);
			SBMath.__Global.LDestroy(ref P);
			SBMath.__Global.LDestroy(ref Q);
			SBMath.__Global.LDestroy(ref Mod);
			SBMath.__Global.LDestroy(ref Exp);
			SBMath.__Global.LDestroy(ref PrivExp);
			SBMath.__Global.LDestroy(ref UVal);
			SBMath.__Global.LDestroy(ref A1);
			SBMath.__Global.LDestroy(ref A2);
			SBMath.__Global.LDestroy(ref R);
			return result;
		}
		/// <summary>
		/// TLInt variant of key generation. It generates P and Q into the caller's objects and
		/// swaps them locally so that P is not greater than Q. It then fills PublicModulus,
		/// PublicExponent (fixed at 65537), PrivateExponent and U. If any of the six arguments is
		/// null, it returns false before touching anything. The finally block destroys the
		/// temporaries even if a library call throws.
		/// </summary>
		public static bool Generate(int Bits, SBMath.TLInt PublicModulus, SBMath.TLInt PublicExponent, SBMath.TLInt PrivateExponent, SBMath.TLInt P, SBMath.TLInt Q, SBMath.TLInt U)
		{
			TLInt UVal = null;
			TLInt A1 = null;
			TLInt A2 = null;
			TLInt TempVal = null;

			bool result = PublicModulus != null && PublicExponent != null && PrivateExponent != null && P != null && Q != null && U != null;
			if (!result)
			{
				return result;
			}
			SBMath.__Global.LCreate(ref UVal);
			SBMath.__Global.LCreate(ref A1);
			SBMath.__Global.LCreate(ref A2);
			SBMath.__Global.LCreate(ref TempVal);
			try
			{
				SBMath.__Global.LGenPrime(P, Bits >> 6, true);
				SBMath.__Global.LGenPrime(Q, Bits >> 6, true);
				// If P > Q the two values are swapped through TempVal, so the product and U below
				// are computed with the smaller prime as P.
				if (SBMath.__Global.LGreater(P, Q))
				{
					SBMath.__Global.LCopy(ref TempVal, P);
					SBMath.__Global.LCopy(ref P, Q);
					SBMath.__Global.LCopy(ref Q, TempVal);
				}
				SBMath.__Global.LMult(P, Q, ref PublicModulus);
				SBMath.__Global.LSub(P, UVal, ref A1);
				SBMath.__Global.LSub(Q, UVal, ref A2);
				SBMath.__Global.LMult(A1, A2, ref UVal);
				// The public exponent is written directly as a single digit of value 65537 with
				// Length set to 1, replacing whatever the caller's object held.
				PublicExponent.Digits[0] = 65537;
				PublicExponent.Length = 1;
				// LGCD(PublicExponent, UVal) yields the private exponent as its fourth output. The
				// next call, LGCD(P, Q), yields U the same way. TempVal takes the third output
				// both times.
				SBMath.__Global.LGCD(PublicExponent, UVal, ref TempVal, ref PrivateExponent);
				SBMath.__Global.LGCD(P, Q, ref TempVal, ref U);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref UVal);
				SBMath.__Global.LDestroy(ref A1);
				SBMath.__Global.LDestroy(ref A2);
				SBMath.__Global.LDestroy(ref TempVal);
			}
			result = true;
			return result;
		}
		/// <summary>
		/// Signs a hash that is already computed with a PKCS#1 v1.5 type 1 block and the plain
		/// private exponent, without prime factors. The block length is the modulus length without
		/// its leading zero bytes. SignatureSize must be at least the full modulus array length;
		/// otherwise it is set to that length and false is returned.
		/// </summary>
		public static bool Sign(byte[] Hash, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] Signature, ref int SignatureSize)
		{
			byte[] tmpBuf;
			TLInt tmpA = null;
			TLInt tmpB = null;
			TLInt tmpC = null;
			TLInt tmpD = null;
			int i;
			int PaddedSize;
			int HashSize = ((Hash != null) ? ((System.Array)Hash).Length : 0);
			int k = ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			int Start;
			bool result;
			if (SignatureSize < k)
			{
				SignatureSize = k;
				result = false;
				return result;
			}
			i = 0;
			while (i < k && PublicModulus[i] == 0)
			{
				i++;
			}
			Start = k - i;
			// The 00 01 header, at least eight FF bytes and the zero separator take 11 bytes of
			// the block, so a longer hash sets SignatureSize to 0 and fails. Example: a 129-byte
			// modulus with one leading zero gives Start = 128 and allows hashes of up to 117
			// bytes.
			if (HashSize > Start - 11)
			{
				SignatureSize = 0;
				result = false;
				return result;
			}
			PaddedSize = Start;
			tmpBuf = new byte[PaddedSize];
			// Layout for a 128-byte block and a 32-byte hash: the hash at indexes 96 to 127, the
			// separator at 95, FF bytes at 2 to 94 (93 bytes), and 00 01 at 0 and 1.
			SBUtils.__Global.Move(Hash, 0, tmpBuf, PaddedSize - HashSize, HashSize);
			tmpBuf[0] = 0;
			tmpBuf[1] = 1;
			Start = PaddedSize - HashSize - 2;
			i = 2;
			while (i <= Start)
			{
				tmpBuf[i] = 255;
				i++;
			}
			tmpBuf[PaddedSize - HashSize - 1] = 0;
			SBMath.__Global.LCreate(ref tmpA);
			SBMath.__Global.LCreate(ref tmpD);
			SBMath.__Global.LCreate(ref tmpC);
			SBMath.__Global.LCreate(ref tmpB);
			SBUtils.__Global.PointerToLInt(ref tmpA, tmpBuf, (tmpBuf != null) ? ((System.Array)tmpBuf).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpB, PrivateExponent, (PrivateExponent != null) ? ((System.Array)PrivateExponent).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpC, PublicModulus, (PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			// Signature = block ^ PrivateExponent mod PublicModulus, written into the caller's
			// array by LIntToPointer with SignatureSize as its size argument.
			SBMath.__Global.LMModPower(tmpA, tmpB, tmpC, ref tmpD);
			SBUtils.__Global.LIntToPointer(tmpD, ref Signature, ref SignatureSize);
			SBMath.__Global.LDestroy(ref tmpA);
			SBMath.__Global.LDestroy(ref tmpD);
			SBMath.__Global.LDestroy(ref tmpB);
			SBMath.__Global.LDestroy(ref tmpC);
			result = true;
			return result;
		}
		/// <summary>
		/// Signs a hash with a nine-field private key blob in the layout Generate writes. The power
		/// is computed separately modulo each prime and the two halves are recombined. The blob
		/// must load as one constructed element holding exactly nine primitive INTEGERs; anything
		/// else returns false.
		/// </summary>
		public static bool Sign(byte[] Hash, byte[] PrivateKeyBlob, ref byte[] Signature, ref int SignatureSize)
		{
			TElASN1ConstrainedTag Tag;
			TElASN1ConstrainedTag Tag2;
			int i;
			TLInt A1 = null;
			TLInt A2 = null;
			TLInt A3 = null;
			TLInt A4 = null;
			TLInt A5 = null;
			TLInt A6 = null;
			TLInt A7 = null;
			TLInt A8 = null;
			TLInt A9 = null;
			TLInt A10 = null;
			TLInt A11 = null;
			TLInt A12 = null;
			int PaddedHashSize;
			byte[] TempBuf;
			int j;
			bool result = false;
			Tag2 = new TElASN1ConstrainedTag();
			if (!Tag2.LoadFromBuffer(PrivateKeyBlob))
			{
				return result;
			}
			if (!Tag2.GetField(0).IsConstrained || Tag2.Count != 1)
			{
				return result;
			}
			Tag = (TElASN1ConstrainedTag)Tag2.GetField(0);
			if (Tag.Count != 9)
			{
				return result;
			}
			i = 0;
			while (i <= 8)
			{
				if (Tag.GetField(i).IsConstrained || Tag.GetField(i).TagId != SBASN1Tree.__Global.SB_ASN1_INTEGER)
				{
					return result;
				}
				i++;
			}
			// The buffer check uses the stored modulus content length, sign byte included: for
			// example, a modulus stored as 129 bytes requires SignatureSize >= 129. A hash longer
			// than that length minus 11 sets SignatureSize to 0 and fails.
			if (SignatureSize < ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length)
			{
				SignatureSize = ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length;
				return result;
			}
			if (((Hash != null) ? ((System.Array)Hash).Length : 0) > ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length - 11)
			{
				SignatureSize = 0;
				result = false;
				return result;
			}
			SBMath.__Global.LCreate(ref A1);
			SBMath.__Global.LCreate(ref A2);
			SBMath.__Global.LCreate(ref A3);
			SBMath.__Global.LCreate(ref A4);
			SBMath.__Global.LCreate(ref A5);
			SBMath.__Global.LCreate(ref A6);
			SBMath.__Global.LCreate(ref A7);
			SBMath.__Global.LCreate(ref A8);
			SBMath.__Global.LCreate(ref A9);
			SBMath.__Global.LCreate(ref A10);
			SBMath.__Global.LCreate(ref A11);
			SBMath.__Global.LCreate(ref A12);
			// Field-to-variable map: A1 is the modulus, A2 the private exponent, A3 and A4 the two
			// primes, A5 and A6 the reduced exponents, and A7 the coefficient. The signature is
			// computed from A3 to A7.
			SBUtils.__Global.PointerToLInt(ref A1, ((TElASN1SimpleTag)Tag.GetField(1)).FContent);
			SBUtils.__Global.PointerToLInt(ref A2, ((TElASN1SimpleTag)Tag.GetField(3)).FContent);
			SBUtils.__Global.PointerToLInt(ref A3, ((TElASN1SimpleTag)Tag.GetField(4)).FContent);
			SBUtils.__Global.PointerToLInt(ref A4, ((TElASN1SimpleTag)Tag.GetField(5)).FContent);
			SBUtils.__Global.PointerToLInt(ref A5, ((TElASN1SimpleTag)Tag.GetField(6)).FContent);
			SBUtils.__Global.PointerToLInt(ref A6, ((TElASN1SimpleTag)Tag.GetField(7)).FContent);
			SBUtils.__Global.PointerToLInt(ref A7, ((TElASN1SimpleTag)Tag.GetField(8)).FContent);
			PaddedHashSize = ((Hash != null) ? ((System.Array)Hash).Length : 0);
			i = 0;
			while (i < ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length && ((TElASN1SimpleTag)Tag.GetField(1)).FContent[i] == 0)
			{
				i++;
			}
			// The padded block has the modulus content length minus its leading zero bytes. It is
			// filled as in the other Sign overload: 00 01, FF bytes, a zero separator, and the
			// hash at the end.
			TempBuf = new byte[((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length - i];
			TempBuf[0] = 0;
			TempBuf[1] = 1;
			j = TempBuf.Length - PaddedHashSize - 2;
			i = 2;
			while (i <= j)
			{
				TempBuf[i] = 255;
				i++;
			}
			TempBuf[TempBuf.Length - PaddedHashSize - 1] = 0;
			SBUtils.__Global.Move(Hash, 0, TempBuf, TempBuf.Length - PaddedHashSize, PaddedHashSize);
			SBUtils.__Global.PointerToLInt(ref A10, TempBuf);
			// A8 = m ^ A5 mod A3 and A9 = m ^ A6 mod A4 are the two partial results for the padded
			// block m held in A10.
			SBMath.__Global.LMModPower(A10, A5, A3, ref A8);
			SBMath.__Global.LMModPower(A10, A6, A4, ref A9);
			// A12 must become (A8 - A9) mod A3 without a negative intermediate. If A8 > A9, the
			// plain difference is used. Otherwise A11 = A9 - A8, and A12 = A3 - A11 when A3 > A11,
			// or else A3 minus (A11 mod A3). Example with A3 = 11: A8 = 3 and A9 = 7 give A11 = 4
			// and A12 = 7, and 7 equals 3 - 7 modulo 11.
			if (SBMath.__Global.LGreater(A8, A9))
			{
				SBMath.__Global.LSub(A8, A9, ref A12);
			}
			else
			{
				SBMath.__Global.LSub(A9, A8, ref A11);
				if (SBMath.__Global.LGreater(A3, A11))
				{
					SBMath.__Global.LSub(A3, A11, ref A12);
				}
				else
				{
					SBMath.__Global.LModEx(A11, A3, ref A12);
					SBMath.__Global.LSub(A3, A12, ref A11);
					SBMath.__Global.LCopy(ref A12, A11);
				}
			}
			// Recombines the halves: A12 = (A12 * A7) mod A3, and the signature is A11 = A9 + A12
			// * A4. Continuing the example with A4 = 13 and A7 = 6 (13 * 6 = 78 = 7 * 11 + 1): 7 *
			// 6 mod 11 = 9, and 7 + 9 * 13 = 124, which is 3 mod 11 and 7 mod 13.
			SBMath.__Global.LMult(A12, A7, ref A11);
			SBMath.__Global.LModEx(A11, A3, ref A12);
			SBMath.__Global.LMult(A12, A4, ref A6);
			SBMath.__Global.LAdd(A9, A6, ref A11);
			SBUtils.__Global.LIntToPointer(A11, ref Signature, ref SignatureSize);
			SBMath.__Global.LDestroy(ref A1);
			SBMath.__Global.LDestroy(ref A2);
			SBMath.__Global.LDestroy(ref A3);
			SBMath.__Global.LDestroy(ref A4);
			SBMath.__Global.LDestroy(ref A5);
			SBMath.__Global.LDestroy(ref A6);
			SBMath.__Global.LDestroy(ref A7);
			SBMath.__Global.LDestroy(ref A8);
			SBMath.__Global.LDestroy(ref A9);
			SBMath.__Global.LDestroy(ref A10);
			SBMath.__Global.LDestroy(ref A11);
			SBMath.__Global.LDestroy(ref A12);
			result = true;
			return result;
		}
		/// <summary>
		/// Encrypts data with a PKCS#1 v1.5 type 2 block: 00 02, nonzero random bytes, a zero
		/// separator and the data, raised to PublicExponent modulo PublicModulus. The input limit
		/// uses the modulus length without leading zeros, while OutSize must reach the full array
		/// length. Too much input sets OutSize to 0, and too small an OutSize is replaced by the
		/// array length; both cases return false.
		/// </summary>
		public static bool Encrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PublicExponent, ref byte[] OutBuffer, ref int OutSize)
		{
			TLInt tmpA = null;
			TLInt tmpB = null;
			TLInt tmpC = null;
			TLInt tmpD = null;
			byte[] Temp;
			int i;
			int j;
			int InSize;
			int k = ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			j = 0;
			// k counts the modulus bytes after its leading zeros and is the padded block length.
			// Example: a 129-byte modulus with one leading zero gives k = 128 and allows up to 117
			// input bytes.
			while (k > 0 && PublicModulus[j] == 0)
			{
				k--;
				j++;
			}
			bool result;
			if (((InBuffer != null) ? ((System.Array)InBuffer).Length : 0) > k - 11)
			{
				OutSize = 0;
				result = false;
				return result;
			}
			if (OutSize < ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0))
			{
				OutSize = ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
				result = false;
				return result;
			}
			InSize = ((InBuffer != null) ? ((System.Array)InBuffer).Length : 0);
			Temp = new byte[k];
			Temp[0] = 0;
			Temp[1] = 2;
			i = Temp.Length - InSize - 2;
			j = 2;
			// Pad bytes run from index 2 to Temp.Length - InSize - 2, and each is
			// SBRndGenerate(255) + 1, which keeps results from 0 to 254 off zero. Decrypt takes
			// the first zero after the header as the separator. Example: k = 128 and 16 input
			// bytes give padding at 2 to 110, the zero at 111 and the data at 112 to 127.
			while (j <= i)
			{
				Temp[j] = (byte)(SBUtils.__Global.SBRndGenerate(255) + 1);
				j++;
			}
			Temp[Temp.Length - InSize - 1] = 0;
			SBUtils.__Global.Move(InBuffer, 0, Temp, Temp.Length - InSize, InSize);
			SBMath.__Global.LCreate(ref tmpA);
			SBMath.__Global.LCreate(ref tmpB);
			SBMath.__Global.LCreate(ref tmpC);
			SBMath.__Global.LCreate(ref tmpD);
			SBUtils.__Global.PointerToLInt(ref tmpA, Temp, (Temp != null) ? ((System.Array)Temp).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpB, PublicExponent, (PublicExponent != null) ? ((System.Array)PublicExponent).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpC, PublicModulus, (PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			SBMath.__Global.LMModPower(tmpA, tmpB, tmpC, ref tmpD);
			SBUtils.__Global.LIntToPointer(tmpD, ref OutBuffer, ref OutSize);
			SBMath.__Global.LDestroy(ref tmpA);
			SBMath.__Global.LDestroy(ref tmpB);
			SBMath.__Global.LDestroy(ref tmpC);
			SBMath.__Global.LDestroy(ref tmpD);
			result = true;
			return result;
		}
		/// <summary>
		/// Performs the same type 2 encryption with the key given as TLInt values. OutSize is
		/// checked against PublicModulus.Length * 4 bytes, and the block length comes from the
		/// modulus bit count. The result is written only if its Length * 4 fits OutSize.
		/// </summary>
		public static bool Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, SBMath.TLInt PublicModulus, SBMath.TLInt PublicExponent)
		{
			byte[] Temp;
			int i;
			int j;
			TLInt tmpA = null;
			TLInt tmpB = null;

			bool result = false;
			if (OutSize < PublicModulus.Length << 2)
			{
				OutSize = PublicModulus.Length * 4;
				return result;
			}
			// Byte length of the modulus bit count: a 1024-bit modulus gives (1023 >> 3) + 1 =
			// 128, and a 1025-bit one gives 129.
			j = (int)((SBMath.__Global.LBitCount(PublicModulus) - 1 >> 3) + 1);
			if (((InBuffer != null) ? ((System.Array)InBuffer).Length : 0) > j - 11)
			{
				return result;
			}
			Temp = new byte[j];
			Temp[0] = 0;
			Temp[1] = 2;
			i = ((Temp != null) ? ((System.Array)Temp).Length : 0) - ((InBuffer != null) ? ((System.Array)InBuffer).Length : 0) - 2;
			j = 2;
			// Draws bytes from SBRndGenerate(256) and advances j only when the byte is nonzero, so
			// zero draws are retried and no pad byte equals the separator.
			while (j <= i)
			{
				Temp[j] = (byte)SBUtils.__Global.SBRndGenerate(256);
				if (Temp[j] != 0)
				{
					j++;
				}
			}
			Temp[(((Temp != null) ? ((System.Array)Temp).Length : 0) - ((InBuffer != null) ? ((System.Array)InBuffer).Length : 0)) - 1] = 0;
			SBUtils.__Global.Move(
				InBuffer, 0, 
				Temp, 
				((Temp != null) ? ((System.Array)Temp).Length : 0) - ((InBuffer != null) ? ((System.Array)InBuffer).Length : 0), 
				((InBuffer != null) ? ((System.Array)InBuffer).Length : 0));
			SBMath.__Global.LCreate(ref tmpA);
			SBMath.__Global.LCreate(ref tmpB);
			SBUtils.__Global.PointerToLInt(ref tmpA, Temp, (Temp != null) ? ((System.Array)Temp).Length : 0);
			SBMath.__Global.LMModPower(tmpA, PublicExponent, PublicModulus, ref tmpB);
			SBMath.__Global.LDestroy(ref tmpA);
			// tmpA has already been released at this point, so only tmpB needs destroying on this
			// early exit.
			if (tmpB.Length * 4 > OutSize)
			{
				SBMath.__Global.LDestroy(ref tmpB);
				result = false;
				return result;
			}
			SBUtils.__Global.LIntToPointer(tmpB, ref OutBuffer, ref OutSize);
			SBMath.__Global.LDestroy(ref tmpB);
			result = true;
			return result;
		}
		/// <summary>
		/// Decrypts a PKCS#1 v1.5 block with the plain private exponent. The input is raised to
		/// PrivateExponent modulo PublicModulus and cut to the modulus array length. After the
		/// header is checked, everything after the first zero byte past index 1 is copied to
		/// OutBuffer. OutSize must reach the modulus array length on entry and holds the message
		/// length on success.
		/// </summary>
		public static bool Decrypt(byte[] InBuffer, byte[] PublicModulus, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize)
		{
			TLInt tmpA = null;
			TLInt tmpB = null;
			TLInt tmpC = null;
			TLInt tmpD = null;
			byte[] Temp;
			int TempSize;
			bool result;
			if (OutSize < ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0))
			{
				OutSize = ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
				result = false;
				return result;
			}
			SBMath.__Global.LCreate(ref tmpA);
			SBMath.__Global.LCreate(ref tmpB);
			SBMath.__Global.LCreate(ref tmpC);
			SBMath.__Global.LCreate(ref tmpD);
			SBUtils.__Global.PointerToLInt(ref tmpA, InBuffer, (InBuffer != null) ? ((System.Array)InBuffer).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpB, PrivateExponent, (PrivateExponent != null) ? ((System.Array)PrivateExponent).Length : 0);
			SBUtils.__Global.PointerToLInt(ref tmpC, PublicModulus, (PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0);
			SBMath.__Global.LMModPower(tmpA, tmpB, tmpC, ref tmpD);
			TempSize = tmpD.Length * 4;
			Temp = new byte[TempSize];
			SBUtils.__Global.LIntToPointer(tmpD, ref Temp, ref TempSize);
			SBMath.__Global.LDestroy(ref tmpA);
			SBMath.__Global.LDestroy(ref tmpB);
			SBMath.__Global.LDestroy(ref tmpC);
			SBMath.__Global.LDestroy(ref tmpD);
			SBUtils.__Global.SetLength(ref Temp, TempSize);
			// A result longer than the modulus array keeps only its last PublicModulus.Length
			// bytes, as in ValidateSignature.
			if (TempSize > ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0))
			{
				SBUtils.__Global.Move(Temp, TempSize - ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0), Temp, 0, ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0));
				SBUtils.__Global.SetLength(ref Temp, ((PublicModulus != null) ? ((System.Array)PublicModulus).Length : 0));
			}
			// The block must start with 00 followed by 02 or 01, so blocks padded for encryption
			// and blocks padded for signing both pass this test.
			if (Temp[0] != 0 || Temp[1] != 2 && Temp[1] != 1)
			{
				result = false;
				return result;
			}
			TempSize = 2;
			// Finds the separator. Example: a 128-byte block of 00 02, 100 random bytes, 00 and 25
			// message bytes stops the scan at index 102, and OutSize becomes 128 - 102 - 1 = 25.
			// If no zero follows index 1, the method fails.
			while (TempSize < ((Temp != null) ? ((System.Array)Temp).Length : 0) && Temp[TempSize] != 0)
			{
				TempSize++;
			}
			if (TempSize >= ((Temp != null) ? ((System.Array)Temp).Length : 0))
			{
				result = false;
				return result;
			}
			SBUtils.__Global.Move(Temp, TempSize + 1, OutBuffer, 0, ((Temp != null) ? ((System.Array)Temp).Length : 0) - TempSize - 1);
			OutSize = ((Temp != null) ? ((System.Array)Temp).Length : 0) - TempSize - 1;
			result = true;
			return result;
		}
		/// <summary>
		/// Decrypts with a nine-field private key blob. The blob is checked as in the blob-based
		/// Sign, and the same per-prime powers and recombination are used. Padding is then removed
		/// as in the other Decrypt overload. OutSize is compared with the modulus field content
		/// length, sign byte included.
		/// </summary>
		public static bool Decrypt(byte[] InBuffer, byte[] PrivateKeyBlob, ref byte[] OutBuffer, ref int OutSize)
		{
			TElASN1ConstrainedTag Tag;
			TElASN1ConstrainedTag Tag2;
			int i;
			byte[] Temp;
			byte[] Modulus;
			TLInt A1 = null;
			TLInt A2 = null;
			TLInt A3 = null;
			TLInt A4 = null;
			TLInt A5 = null;
			TLInt A6 = null;
			TLInt A7 = null;
			TLInt A8 = null;
			TLInt A9 = null;
			TLInt A10 = null;
			TLInt A11 = null;
			TLInt A12 = null;
			int TempSize;
			bool result = false;
			Tag2 = new TElASN1ConstrainedTag();
			if (!Tag2.LoadFromBuffer(PrivateKeyBlob))
			{
				return result;
			}
			if (!Tag2.GetField(0).IsConstrained || Tag2.Count != 1)
			{
				return result;
			}
			Tag = (TElASN1ConstrainedTag)Tag2.GetField(0);
			if (Tag.Count != 9)
			{
				return result;
			}
			i = 0;
			while (i <= 8)
			{
				if (Tag.GetField(i).IsConstrained || Tag.GetField(i).TagId != SBASN1Tree.__Global.SB_ASN1_INTEGER)
				{
					return result;
				}
				i++;
			}
			if (OutSize < ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length)
			{
				OutSize = ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length;
				return result;
			}
			SBMath.__Global.LCreate(ref A1);
			SBMath.__Global.LCreate(ref A2);
			SBMath.__Global.LCreate(ref A3);
			SBMath.__Global.LCreate(ref A4);
			SBMath.__Global.LCreate(ref A5);
			SBMath.__Global.LCreate(ref A6);
			SBMath.__Global.LCreate(ref A7);
			SBMath.__Global.LCreate(ref A8);
			SBMath.__Global.LCreate(ref A9);
			SBMath.__Global.LCreate(ref A10);
			SBMath.__Global.LCreate(ref A11);
			SBMath.__Global.LCreate(ref A12);
			SBUtils.__Global.PointerToLInt(ref A1, ((TElASN1SimpleTag)Tag.GetField(1)).FContent);
			// Modulus keeps the modulus field content so that its length can bound the trimming
			// after the TLInt values are destroyed.
			Modulus = ((TElASN1SimpleTag)Tag.GetField(1)).FContent;
			SBUtils.__Global.PointerToLInt(ref A2, ((TElASN1SimpleTag)Tag.GetField(3)).FContent);
			SBUtils.__Global.PointerToLInt(ref A3, ((TElASN1SimpleTag)Tag.GetField(4)).FContent);
			SBUtils.__Global.PointerToLInt(ref A4, ((TElASN1SimpleTag)Tag.GetField(5)).FContent);
			SBUtils.__Global.PointerToLInt(ref A5, ((TElASN1SimpleTag)Tag.GetField(6)).FContent);
			SBUtils.__Global.PointerToLInt(ref A6, ((TElASN1SimpleTag)Tag.GetField(7)).FContent);
			SBUtils.__Global.PointerToLInt(ref A7, ((TElASN1SimpleTag)Tag.GetField(8)).FContent);
			SBUtils.__Global.PointerToLInt(ref A10, InBuffer);
			// Same steps as the blob-based Sign: two partial powers of the ciphertext in A10, a
			// non-negative difference modulo A3, multiplication by the coefficient A7, and A9 +
			// A12 * A4 as the padded block.
			SBMath.__Global.LMModPower(A10, A5, A3, ref A8);
			SBMath.__Global.LMModPower(A10, A6, A4, ref A9);
			if (SBMath.__Global.LGreater(A8, A9))
			{
				SBMath.__Global.LSub(A8, A9, ref A12);
			}
			else
			{
				SBMath.__Global.LSub(A9, A8, ref A11);
				if (SBMath.__Global.LGreater(A3, A11))
				{
					SBMath.__Global.LSub(A3, A11, ref A12);
				}
				else
				{
					SBMath.__Global.LModEx(A11, A3, ref A12);
					SBMath.__Global.LSub(A3, A12, ref A11);
					SBMath.__Global.LCopy(ref A12, A11);
				}
			}
			SBMath.__Global.LMult(A12, A7, ref A11);
			SBMath.__Global.LModEx(A11, A3, ref A12);
			SBMath.__Global.LMult(A12, A4, ref A6);
			SBMath.__Global.LAdd(A9, A6, ref A11);
			TempSize = A11.Length * 4;
			Temp = new byte[TempSize];
			SBUtils.__Global.LIntToPointer(A11, ref Temp, ref TempSize);
			SBMath.__Global.LDestroy(ref A1);
			SBMath.__Global.LDestroy(ref A2);
			SBMath.__Global.LDestroy(ref A3);
			SBMath.__Global.LDestroy(ref A4);
			SBMath.__Global.LDestroy(ref A5);
			SBMath.__Global.LDestroy(ref A6);
			SBMath.__Global.LDestroy(ref A7);
			SBMath.__Global.LDestroy(ref A8);
			SBMath.__Global.LDestroy(ref A9);
			SBMath.__Global.LDestroy(ref A10);
			SBMath.__Global.LDestroy(ref A11);
			SBMath.__Global.LDestroy(ref A12);
			SBUtils.__Global.SetLength(ref Temp, TempSize);
			// Trimming and header checks match the other Decrypt overload, with the length of the
			// stored modulus field as the bound.
			if (TempSize > ((Modulus != null) ? ((System.Array)Modulus).Length : 0))
			{
				SBUtils.__Global.Move(Temp, TempSize - ((Modulus != null) ? ((System.Array)Modulus).Length : 0), Temp, 0, ((Modulus != null) ? ((System.Array)Modulus).Length : 0));
				SBUtils.__Global.SetLength(ref Temp, ((Modulus != null) ? ((System.Array)Modulus).Length : 0));
			}
			if (Temp[0] != 0 || Temp[1] != 2 && Temp[1] != 1)
			{
				result = false;
				return result;
			}
			TempSize = 2;
			while (TempSize < ((Temp != null) ? ((System.Array)Temp).Length : 0) && Temp[TempSize] != 0)
			{
				TempSize++;
			}
			if (TempSize >= ((Temp != null) ? ((System.Array)Temp).Length : 0))
			{
				result = false;
				return result;
			}
			SBUtils.__Global.Move(Temp, TempSize + 1, OutBuffer, 0, ((Temp != null) ? ((System.Array)Temp).Length : 0) - TempSize - 1);
			OutSize = ((Temp != null) ? ((System.Array)Temp).Length : 0) - TempSize - 1;
			result = true;
			return result;
		}
		/// <summary>
		/// Reads the modulus, public exponent and private exponent from a private key blob. The
		/// outer element must hold a constructed SEQUENCE of at most nine primitive INTEGERs whose
		/// first field is a single zero byte; fields 1 to 3 are read by position. Sizes are written
		/// back whether or not the buffers were large enough, and bytes are copied only when all
		/// three fit. This allows the two-call size protocol and also accepts the four-field blobs
		/// from the internal EncodePrivateKey.
		/// </summary>
		public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, ref int PrivateExponentSize)
		{
			TElASN1ConstrainedTag MainTag;
			TElASN1ConstrainedTag Tag;
			int i;
			byte[] Content;
			bool result = false;
			MainTag = new TElASN1ConstrainedTag();
			if (!MainTag.LoadFromBuffer(Buffer) || MainTag.Count < 1 || MainTag.GetField(0).TagId != SBASN1Tree.__Global.SB_ASN1_SEQUENCE ||
				!MainTag.GetField(0).IsConstrained)
			{
				return result;
			}
			Tag = (TElASN1ConstrainedTag)MainTag.GetField(0);
			if (Tag.Count > 9)
			{
				return result;
			}
			i = 0;
			while (i < Tag.Count)
			{
				if (Tag.GetField(i).TagId != SBASN1Tree.__Global.SB_ASN1_INTEGER || Tag.GetField(i).IsConstrained)
				{
					return result;
				}
				i++;
			}
			Content = ((TElASN1SimpleTag)Tag.GetField(0)).FContent;
			// Version check: the first INTEGER must be exactly one byte of value 0; an empty or
			// longer encoding fails.
			if ((Content != null ? ((System.Array)Content).Length : 0) != 1 || Content[0] != 0)
			{
				return result;
			}
			if (PublicModulusSize < ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length || 
				PublicExponentSize < ((TElASN1SimpleTag)Tag.GetField(2)).FContent.Length ||
				PrivateExponentSize < ((TElASN1SimpleTag)Tag.GetField(3)).FContent.Length)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			PublicModulusSize = ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length;
			PublicExponentSize = ((TElASN1SimpleTag)Tag.GetField(2)).FContent.Length;
			PrivateExponentSize = ((TElASN1SimpleTag)Tag.GetField(3)).FContent.Length;
			if (result)
			{
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(1)).FContent, 0, PublicModulus, 0, PublicModulusSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(2)).FContent, 0, PublicExponent, 0, PublicExponentSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(3)).FContent, 0, PrivateExponent, 0, PrivateExponentSize);
			}
			return result;
		}
		/// <summary>
		/// Full variant that returns all eight key values, from the modulus to the coefficient. It
		/// requires exactly nine fields. Once the structure is valid, all eight sizes are updated,
		/// and the eight copies happen only when every buffer is large enough.
		/// </summary>
		public static bool DecodePrivateKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, 
			ref byte[] PublicExponent, ref int PublicExponentSize, ref byte[] PrivateExponent, 
			ref int PrivateExponentSize, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, 
			ref byte[] E1, ref int E1Size, ref byte[] E2, ref int E2Size, ref byte[] U, ref int USize)
		{
			TElASN1ConstrainedTag MainTag;
			TElASN1ConstrainedTag Tag;
			int i;
			byte[] Content;
			bool result = false;
			MainTag = new TElASN1ConstrainedTag();
			if (!MainTag.LoadFromBuffer(Buffer) || MainTag.Count < 1 || MainTag.GetField(0).TagId != SBASN1Tree.__Global.SB_ASN1_SEQUENCE ||
				!MainTag.GetField(0).IsConstrained)
			{
				return result;
			}
			Tag = (TElASN1ConstrainedTag)MainTag.GetField(0);
			if (Tag.Count != 9)
			{
				return result;
			}
			i = 0;
			while (i <= 8)
			{
				if (Tag.GetField(i).TagId != SBASN1Tree.__Global.SB_ASN1_INTEGER || Tag.GetField(i).IsConstrained)
				{
					return result;
				}
				i++;
			}
			Content = ((TElASN1SimpleTag)Tag.GetField(0)).FContent;
			if ((Content != null ? ((System.Array)Content).Length : 0) != 1 || Content[0] != 0)
			{
				return result;
			}
			if (PublicModulusSize < ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length || 
				PublicExponentSize < ((TElASN1SimpleTag)Tag.GetField(2)).FContent.Length ||
				PrivateExponentSize < ((TElASN1SimpleTag)Tag.GetField(3)).FContent.Length || 
				PSize < ((TElASN1SimpleTag)Tag.GetField(4)).FContent.Length ||
				QSize < ((TElASN1SimpleTag)Tag.GetField(5)).FContent.Length || 
				E1Size < ((TElASN1SimpleTag)Tag.GetField(6)).FContent.Length ||
				E2Size < ((TElASN1SimpleTag)Tag.GetField(7)).FContent.Length || 
				USize < ((TElASN1SimpleTag)Tag.GetField(8)).FContent.Length)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			PublicModulusSize = ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length;
			PublicExponentSize = ((TElASN1SimpleTag)Tag.GetField(2)).FContent.Length;
			PrivateExponentSize = ((TElASN1SimpleTag)Tag.GetField(3)).FContent.Length;
			PSize = ((TElASN1SimpleTag)Tag.GetField(4)).FContent.Length;
			QSize = ((TElASN1SimpleTag)Tag.GetField(5)).FContent.Length;
			E1Size = ((TElASN1SimpleTag)Tag.GetField(6)).FContent.Length;
			E2Size = ((TElASN1SimpleTag)Tag.GetField(7)).FContent.Length;
			USize = ((TElASN1SimpleTag)Tag.GetField(8)).FContent.Length;
			if (result)
			{
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(1)).FContent, 0, PublicModulus, 0, PublicModulusSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(2)).FContent, 0, PublicExponent, 0, PublicExponentSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(3)).FContent, 0, PrivateExponent, 0, PrivateExponentSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(4)).FContent, 0, P, 0, PSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(5)).FContent, 0, Q, 0, QSize);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(6)).FContent, 0, E1, 0, E1Size);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(7)).FContent, 0, E2, 0, E2Size);
				SBUtils.__Global.Move(((TElASN1SimpleTag)Tag.GetField(8)).FContent, 0, U, 0, USize);
			}
			return result;
		}

		/// <summary>
		/// Encodes the nine-field private key SEQUENCE: a version INTEGER of 0 followed by the
		/// eight values, in the order DecodePrivateKey reads them, each written through
		/// asymWriteInteger. The caller's OutBuffer and OutSize go straight to SaveToBuffer, so the
		/// size handling is that method's.
		/// </summary>
		public static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, 
			byte[] Prime1, byte[] Prime2, byte[] Exponent1, byte[] Exponent2, byte[] Coef, 
			ref byte[] OutBuffer, ref int OutSize)
		{
			TElASN1ConstrainedTag MainTag;
			TElASN1SimpleTag Tag;

            MainTag = new TElASN1ConstrainedTag();
            MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
            Tag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, PublicModulus);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, PublicExponent);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, PrivateExponent);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, Prime1);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, Prime2);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, Exponent1);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, Exponent2);
            Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
            SBASN1Tree.__Global.asymWriteInteger(Tag, Coef);
            bool result = MainTag.SaveToBuffer(ref OutBuffer, ref OutSize);
			return result;
		}
		
		/// <summary>
		/// Four-field form holding the version, the modulus and both exponents, used by the
		/// component overload of SignPSS. The seven-output DecodePrivateKey accepts it; the readers
		/// that demand nine fields do not.
		/// </summary>
		internal static bool EncodePrivateKey(byte[] PublicModulus, byte[] PublicExponent, byte[] PrivateExponent, ref byte[] OutBuffer, ref int OutSize)
		{
			TElASN1ConstrainedTag MainTag = new TElASN1ConstrainedTag();
			MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			TElASN1SimpleTag Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
			Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			Tag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
			Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
			SBASN1Tree.__Global.asymWriteInteger(Tag, PublicModulus);
			Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
			SBASN1Tree.__Global.asymWriteInteger(Tag, PublicExponent);
			Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
			SBASN1Tree.__Global.asymWriteInteger(Tag, PrivateExponent);
			bool result = MainTag.SaveToBuffer(ref OutBuffer, ref OutSize);
			return result;
		}
					
		/// <summary>
		/// Checks a nine-field private key blob in three steps. Both primes must pass LIsPrime, and
		/// their product must equal the modulus. Then a test combines the exponents with the
		/// primes. A blob that does not decode returns false.
		/// </summary>
		public static bool IsValidKey(byte[] Blob)
		{
			byte[] Modulus = null, PubExp = null, PrivExp = null, P = null, Q = null, E1 = null, E2 = null, U = null;
            int PubExpSize, PrivExpSize, PSize, QSize, E1Size, E2Size, USize;
            int ModulusSize;
			TLInt tmpP = null, tmpQ = null, tmpPE = null, A10 = null;
			bool result = false;

			ModulusSize = 0;
			PubExpSize = 0;
			PrivExpSize = 0;
			PSize = 0;
			QSize = 0;
			E1Size = 0;
			E2Size = 0;
			USize = 0;

			// The first pass, with null arrays and zero sizes, only collects field lengths; the
			// arrays are then allocated at those lengths for the second pass. If the blob is
			// malformed, the sizes stay 0 and the second call returns false.
			DecodePrivateKey(Blob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, 
				ref PrivExp, ref PrivExpSize, ref P, ref PSize, ref Q, ref QSize, 
				ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize);

			Modulus = new byte[ModulusSize];
			PubExp = new byte[PubExpSize];
			PrivExp = new byte[PrivExpSize];
			P = new byte[PSize];
			Q = new byte[QSize];
			E1 = new byte[E1Size];
			E2 = new byte[E2Size];
			U = new byte[USize];

			if (!DecodePrivateKey(Blob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize,
				ref PrivExp, ref PrivExpSize, ref P, ref PSize, ref Q, ref QSize,
				ref E1, ref E1Size, ref E2, ref E2Size, ref U, ref USize))
			{
				return result;
			}
			
			SBMath.__Global.LCreate(ref tmpP);
			SBMath.__Global.LCreate(ref tmpQ);
			SBMath.__Global.LCreate(ref tmpPE);
			SBMath.__Global.LCreate(ref A10);

            try
            {
                SBUtils.__Global.PointerToLInt(ref tmpP, P);
                SBUtils.__Global.PointerToLInt(ref tmpQ, Q);

                // Primality is tested before the modulus comparison. Either failure returns false,
                // and the finally block still releases the four TLInt values.
                if (!SBMath.__Global.LIsPrime(tmpP) || !SBMath.__Global.LIsPrime(tmpQ))
                {
                    return result;
                }

                SBUtils.__Global.PointerToLInt(ref tmpPE, Modulus);
                SBMath.__Global.LMult(tmpP, tmpQ, ref A10);
                if (!SBMath.__Global.LEqual(A10, tmpPE))
                {
                    return result;
                }

                // tmpP and tmpQ are passed through LDec and multiplied into A10, then reused for
                // PubExp and PrivExp. Their product, reduced modulo A10 and passed through LDec
                // once more, is the value LNull must accept for the key to count as valid.
                SBMath.__Global.LDec(ref tmpP);
                SBMath.__Global.LDec(ref tmpQ);
                SBMath.__Global.LMult(tmpP, tmpQ, ref A10);
                SBUtils.__Global.PointerToLInt(ref tmpP, PubExp);
                SBUtils.__Global.PointerToLInt(ref tmpQ, PrivExp);
                SBMath.__Global.LMult(tmpP, tmpQ, ref tmpPE);
                SBMath.__Global.LMod(tmpPE, A10, ref tmpP);
                SBMath.__Global.LDec(ref tmpP);
                result = SBMath.__Global.LNull(tmpP);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref tmpP);
                SBMath.__Global.LDestroy(ref tmpQ);
                SBMath.__Global.LDestroy(ref tmpPE);
                SBMath.__Global.LDestroy(ref A10);
            }

			return result;
		}
		/// <summary>
		/// Parses a public key structure: a SEQUENCE holding an algorithm SEQUENCE that starts with
		/// SB_OID_RSAENCRYPTION, followed by a BIT STRING that wraps a SEQUENCE of two INTEGERs,
		/// the modulus then the exponent. Both trees are released in finally blocks on every path
		/// out of the nested checks.
		/// </summary>
		public static bool DecodePublicKey(byte[] Buffer, ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, 
			ref int PublicExponentSize, ref byte[] AlgID)
		{
			TElASN1ConstrainedTag MainTag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag;
			TElASN1ConstrainedTag TagDecodedKey;
			byte[] TempBuf;
			int ModulusSize;
			int ExponentSize;
			bool result = false;
		
            try
            {
                if (MainTag.LoadFromBuffer(Buffer))
                {
                    if (MainTag.Count == 1 && MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
                    {
                        Tag = (TElASN1ConstrainedTag)MainTag.GetField(0);
                        if (Tag.Count == 2 && Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) && Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_BITSTRING, false))
                        {
                            // Only the first element of the algorithm SEQUENCE is examined;
                            // anything after the identifier is not read.
                            if (((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) &&
                                SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(0)).FContent, SBConstants.__Global.SB_OID_RSAENCRYPTION))
                            {
                                AlgID = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(0)).FContent;
                                TempBuf = ((TElASN1SimpleTag)Tag.GetField(1)).FContent;
                                // The first byte of the BIT STRING content is dropped (length - 1
                                // bytes from offset 1) before the rest is parsed as the key
                                // SEQUENCE; EncodePublicKey puts a zero byte there.
                                TempBuf = SBUtils.__Global.Copy(TempBuf, 1, ((TempBuf != null) ? ((System.Array)TempBuf).Length : 0) - 1);
                                TagDecodedKey = new TElASN1ConstrainedTag();
                                try
                                {
                                    if (TagDecodedKey.LoadFromBuffer(TempBuf))
                                    {
                                        if (TagDecodedKey.Count == 1 && TagDecodedKey.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
                                        {
                                            Tag = (TElASN1ConstrainedTag)TagDecodedKey.GetField(0);
                                            if (Tag.Count == 2 && Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false) && Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
                                            {
                                                ModulusSize = ((TElASN1SimpleTag)Tag.GetField(0)).FContent.Length;
                                                ExponentSize = ((TElASN1SimpleTag)Tag.GetField(1)).FContent.Length;
                                                // When either output buffer is too short, both sizes
                                                // report the needed lengths and nothing is copied;
                                                // AlgID has already been set at this point.
                                                if (PublicModulusSize < ModulusSize || PublicExponentSize < ExponentSize)
                                                {
                                                    PublicModulusSize = ModulusSize;
                                                    PublicExponentSize = ExponentSize;
                                                }
                                                else
                                                {
                                                    TempBuf = ((TElASN1SimpleTag)Tag.GetField(0)).FContent;
                                                    PublicModulusSize = (TempBuf != null) ? ((System.Array)TempBuf).Length : 0;
                                                    SBUtils.__Global.Move(TempBuf, 0, PublicModulus, 0, PublicModulusSize);
                                                    TempBuf = ((TElASN1SimpleTag)Tag.GetField(1)).FContent;
                                                    PublicExponentSize = (TempBuf != null) ? ((System.Array)TempBuf).Length : 0;
                                                    SBUtils.__Global.Move(TempBuf, 0, PublicExponent, 0, PublicExponentSize);
                                                    result = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    object obj0 = TagDecodedKey;
                                    SBUtils.__Global.FreeAndNil(ref obj0);
                                    TagDecodedKey = obj0 as TElASN1ConstrainedTag;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                object obj = MainTag;
                SBUtils.__Global.FreeAndNil(ref obj);
                MainTag = obj as TElASN1ConstrainedTag;
            }
			return result;
		}
		/// <summary>
		/// Builds the structure that DecodePublicKey reads: an algorithm SEQUENCE of AlgID and a
		/// NULL, then a BIT STRING whose content is a zero byte followed by the encoded SEQUENCE of
		/// the modulus and exponent. FormatIntegerValue supplies the INTEGER contents. The final
		/// SaveToBuffer works on the caller's OutBuffer and OutSize, and its result is returned.
		/// </summary>
		public static bool EncodePublicKey(byte[] PublicModulus, byte[] PublicExponent, byte[] AlgID, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] Buffer = null;
			int i;
			TElASN1ConstrainedTag MainTag, Seq, Seq1;
			TElASN1SimpleTag Tag;
			bool result = false;
			MainTag = new TElASN1ConstrainedTag();
            try
            {
                // algorithm identifier
                MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                Seq = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
                Seq.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                Tag = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));
                Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
                Tag.Content = AlgID;
                Tag = (TElASN1SimpleTag)Seq.GetField(Seq.AddField(false));
                Tag.TagId = SBASN1Tree.__Global.SB_ASN1_NULL;
                Tag.Content = SBUtils.__Global.EmptyBuffer;
                // key content
                Seq1 = new TElASN1ConstrainedTag();
                try
                {
                    Seq1.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
                    Tag = (TElASN1SimpleTag)Seq1.GetField(Seq1.AddField(false));
                    Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
                    Tag.Content = FormatIntegerValue(PublicModulus);
                    Tag = (TElASN1SimpleTag)Seq1.GetField(Seq1.AddField(false));
                    Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
                    Tag.Content = FormatIntegerValue(PublicExponent);
                    // Two-pass save: the first call with size 0 only learns the encoded length in
                    // i, the buffer is resized to it, and the second call writes. A failed second
                    // call returns false, and the finally blocks still free Seq1 and MainTag.
                    i = 0;
                    Seq1.SaveToBuffer(ref Buffer, ref i);
                    SBUtils.__Global.SetLength(ref Buffer, i);
                    if (!Seq1.SaveToBuffer(ref Buffer, ref i))
                    {
                        return result;
                    }
                    SBUtils.__Global.SetLength(ref Buffer, i);
                    // Prepends one zero byte, the BIT STRING's unused-bits count, by concatenating
                    // the bytes of "\0" with the encoded sequence through the TBufferTypeConst
                    // conversion.
                    Buffer = (byte[])(SBUtils.__Global.BytesOfString("\0") + (SBUtils.TBufferTypeConst)Buffer);
                }
                finally
                {
                    object obj = Seq1;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    Seq1 = obj as TElASN1ConstrainedTag;
                }
                Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
                Tag.TagId = SBASN1Tree.__Global.SB_ASN1_BITSTRING;
                Tag.Content = Buffer;
                result = MainTag.SaveToBuffer(ref OutBuffer, ref OutSize);
            }
            finally
            {
                object obj0 = MainTag;
                SBUtils.__Global.FreeAndNil(ref obj0);
                MainTag = obj0 as TElASN1ConstrainedTag;
            }
			return result;
		}

		/// <summary>
		/// RSAES-OAEP encryption over array slices. It builds 00, the masked seed and the masked
		/// data block (label hash, zero padding, 01 and the message), then raises the result to the
		/// public exponent through PerformExponentiation. The Salt slice is hashed as the label. It
		/// fails for an unknown hash, a message longer than modulus length - 2 * hash length - 2,
		/// or an OutSize below the modulus length, which it reports back.
		/// </summary>
		public static bool EncryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStartIndex, int PublicExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			int HashSize;
			int PadSize;
			int i;
			byte[] LabelHash;
			byte[] Padding;
			byte[] DataBlock;
			byte[] Seed;
			byte[] DBMask;
			byte[] SeedMask;
			byte[] Encoded;
			bool result = false;
			HashSize = SBUtils.__Global.GetDigestSizeBits(HashAlg);
			if (HashSize == -1)
			{
				return result;
			}
			// GetDigestSizeBits gives the digest size in bits, and the shift turns it into bytes,
			// e.g. 160 into 20.
			HashSize >>= 3;
			i = PublicModulusStartIndex;
			// Leading zero bytes of the modulus slice are skipped by moving the start index and
			// shrinking PublicModulusSize, so every length below is the significant modulus
			// length.
			while (PublicModulusSize > 0 && PublicModulus[i] == 0)
			{
				i++;
				PublicModulusSize--;
			}
			PublicModulusStartIndex = i;
			// Example: a 128-byte modulus with a 20-byte hash allows 128 - 40 - 2 = 86 message
			// bytes.
			if (InSize > PublicModulusSize - 2 * HashSize - 2)
			{
				return result;
			}
			if (OutSize < PublicModulusSize)
			{
				OutSize = PublicModulusSize;
				return result;
			}
			LabelHash = CalculateHash(HashAlg, Salt, SaltStartIndex, SaltSize);
			// PadSize is the number of zero bytes between the label hash and the 01 marker, and
			// the new Padding array is all zeros. Example: a 128-byte modulus, a 20-byte hash and
			// a 10-byte message give PadSize = 76 and a data block of 20 + 76 + 1 + 10 = 107
			// bytes, which is 128 - 20 - 1.
			PadSize = PublicModulusSize - InSize - 2 * HashSize - 2;
			Padding = new byte[PadSize];
			DataBlock = new byte[HashSize + PadSize + InSize + 1];
			SBUtils.__Global.Move(LabelHash, 0, DataBlock, 0, HashSize);
			SBUtils.__Global.Move(Padding, 0, DataBlock, HashSize, PadSize);
			DataBlock[HashSize + PadSize] = 1;
			SBUtils.__Global.Move(InBuffer, InStartIndex, DataBlock, HashSize + PadSize + 1, InSize);
			Seed = new byte[HashSize];
			SBUtils.__Global.SBRndGenerate(Seed, 0, HashSize);
			// The data block is masked with MGF1 of the random seed, stretched to the data block
			// length. The seed is then masked with MGF1 of the masked data block. DecryptOAEP
			// undoes these two steps in reverse order.
			DBMask = MGF1(Seed, 0, HashSize, PublicModulusSize - HashSize - 1, HashAlg);
			for (i = 0; i < DataBlock.Length; i++)
			{
				DataBlock[i] = (byte)(DataBlock[i] ^ DBMask[i]);
			}
			SeedMask = MGF1(DataBlock, 0, DataBlock.Length, HashSize, HashAlg);
			for (i = 0; i < Seed.Length; i++)
			{
				Seed[i] = (byte)(Seed[i] ^ SeedMask[i]);
			}
			// Encoded is modulus-length bytes: a zero at index 0, the masked seed at 1 to
			// HashSize, and the masked data block after it. The leading zero keeps its integer
			// value below a modulus whose first byte is nonzero.
			Encoded = new byte[PublicModulusSize];
			Encoded[0] = 0;
			SBUtils.__Global.Move(Seed, 0, Encoded, 1, HashSize);
			SBUtils.__Global.Move(DataBlock, 0, Encoded, 1 + HashSize, DataBlock.Length);
			// PerformExponentiation returns false only for an OutSize below the modulus length,
			// which the check above has already excluded.
			result = PerformExponentiation(
				PublicModulus, PublicModulusStartIndex, PublicModulusSize,
				PublicExponent, PublicExponentStartIndex, PublicExponentSize,
				Encoded, 0, Encoded.Length,
				OutBuffer, OutStartIndex, ref OutSize);
			return result;
		}

		/// <summary>
		/// RSAES-OAEP decryption. The ciphertext slice is raised to the private exponent, and the
		/// block is unmasked with MGF1 in the reverse order of EncryptOAEP. The hash of the Salt
		/// slice must match the first HashSize bytes of the data block. The message after the zero
		/// run and the 01 marker is then copied to OutBuffer, and OutSize is set to its length. It
		/// returns false on a format mismatch.
		/// </summary>
		public static bool DecryptOAEP(byte[] InBuffer, int InStartIndex, int InSize, byte[] PublicModulus, int PublicModulusStartIndex, int PublicModulusSize, byte[] PrivateExponent, int PrivateExponentStartIndex, int PrivateExponentSize, byte[] Salt, int SaltStartIndex, int SaltSize, int HashAlg, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			int HashSize;
			int i;
			byte[] Decoded;
			int DecodedSize;
			byte[] LabelHash;
			byte[] MaskedSeed;
			byte[] DataBlock;
			byte[] DBMask;
			byte[] SeedMask;
			int n;
			byte[] CheckHash;
			int Left;
			bool result = false;
			HashSize = SBUtils.__Global.GetDigestSizeBits(HashAlg);
			if (HashSize == -1)
			{
				return result;
			}
			HashSize >>= 3;
			// This capacity check runs before leading zeros are stripped. The data block leaves at
			// most modulus length - 2 * HashSize - 2 bytes after the label hash and the marker, so
			// a buffer that passes this check holds the message copied at the end.
			if (OutSize < PublicModulusSize - 2 * HashSize - 2)
			{
				OutSize = PublicModulusSize - 2 * HashSize - 2;
				return result;
			}
			i = PublicModulusStartIndex;
			while (PublicModulusSize > 0 && PublicModulus[i] == 0)
			{
				i++;
				PublicModulusSize--;
			}
			PublicModulusStartIndex = i;
			i = InStartIndex;
			// Leading zeros of the ciphertext slice are skipped too. After that, the ciphertext
			// may not be longer than the significant modulus, and the modulus must hold at least 2
			// * HashSize + 2 bytes.
			while (InSize > 0 && InBuffer[i] == 0)
			{
				i++;
				InSize--;
			}
			InStartIndex = i;
			if (InSize > PublicModulusSize)
			{
				return result;
			}
			if (PublicModulusSize < 2 * HashSize + 2)
			{
				return result;
			}
			// The result buffer is the modulus length rounded up to a multiple of four: 128 stays
			// 128, and 129 becomes 132. DecodedSize is passed as the capacity and then read as the
			// length of the result.
			DecodedSize = ((PublicModulusSize - 1 >> 2) + 1) << 2;
			Decoded = new byte[DecodedSize];
			PerformExponentiation(
				PublicModulus, PublicModulusStartIndex, PublicModulusSize,
				PrivateExponent, PrivateExponentStartIndex, PrivateExponentSize,
				InBuffer, InStartIndex, InSize,
				Decoded, 0, ref DecodedSize);
			// Leading zero bytes are skipped until at most modulus length - 1 bytes remain, the
			// size of the masked seed plus the masked data block. A longer result means the
			// block's first byte was not zero, and the method fails. i ends at the first masked
			// seed byte.
			i = 0;
			while (DecodedSize > PublicModulusSize - 1 && Decoded[i] == 0)
			{
				i++;
				DecodedSize--;
			}
			if (DecodedSize > PublicModulusSize - 1)
			{
				return result;
			}
			LabelHash = CalculateHash(HashAlg, Salt, SaltStartIndex, SaltSize);
			MaskedSeed = new byte[HashSize];
			// Splits the block into HashSize bytes of masked seed starting at i and modulus length
			// - HashSize - 1 bytes of masked data block right after it.
			SBUtils.__Global.Move(Decoded, i, MaskedSeed, 0, HashSize);
			i += HashSize;
			DataBlock = new byte[PublicModulusSize - HashSize - 1];
			SBUtils.__Global.Move(Decoded, i, DataBlock, 0, DataBlock.Length);
			SeedMask = MGF1(DataBlock, 0, DataBlock.Length, HashSize, HashAlg);
			for (n = 0; n < HashSize; n++)
			{
				MaskedSeed[n] = (byte)(MaskedSeed[n] ^ SeedMask[n]);
			}
			DBMask = MGF1(MaskedSeed, 0, HashSize, DataBlock.Length, HashAlg);
			for (n = 0; n < DataBlock.Length; n++)
			{
				DataBlock[n] = (byte)(DataBlock[n] ^ DBMask[n]);
			}
			// The first HashSize bytes of the unmasked data block must equal the hash of the
			// label.
			CheckHash = new byte[HashSize];
			SBUtils.__Global.Move(DataBlock, 0, CheckHash, 0, HashSize);
			if (!SBUtils.__Global.CompareMem(CheckHash, 0, LabelHash, 0, HashSize))
			{
				return result;
			}
			// Skips the zero padding after the label hash, and the next byte must be 01. Example:
			// for a 128-byte modulus, a 20-byte hash and a 10-byte message, the data block is 107
			// bytes. Zeros run from 20 to 95, the 01 is at 96, and OutSize becomes 10.
			i = HashSize;
			Left = DataBlock.Length - HashSize;
			while (Left > 0 && DataBlock[i] == 0)
			{
				i++;
				Left--;
			}
			if (Left == 0 || DataBlock[i] != 1)
			{
				return result;
			}
			i++;
			Left--;
			OutSize = Left;
			SBUtils.__Global.Move(DataBlock, i, OutBuffer, OutStartIndex, OutSize);
			result = true;
			return result;
		}

		/// <summary>
		/// PSS signing with a private key blob. It checks the signature buffer against the modulus
		/// length and builds the encoded message with EncodePSS for one bit less than the modulus
		/// bit length. SignRSASP1 then raises the message to the private exponent. Only the modulus
		/// and the two exponents are read, so both four-field and nine-field blobs work.
		/// </summary>
		public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] KeyBlob, int KeyBlobStart, int KeyBlobSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize)
		{
			byte[] EMessage;
			int EMessageSize;
			int ModBits;
			byte[] Modulus = null, PubExp = null, PrivExp = null;
			int ModulusSize, PubExpSize, PrivExpSize, i;
			bool result = false;

			ModulusSize = 0;
			PubExpSize = 0;
			PrivExpSize = 0;
			// Two-call size protocol: the first DecodePrivateKey learns the field lengths, and the
			// second fills arrays of exactly those lengths.
			DecodePrivateKey(KeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize);

			Modulus = new byte[ModulusSize];
			PubExp = new byte[PubExpSize];
			PrivExp = new byte[PrivExpSize];
			if (!DecodePrivateKey(KeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize))
			{
				return result;
			}
			i = 0;
			while (i < ModulusSize && Modulus[i] == 0)
			{
				i++;
			}
			// i becomes the modulus length without leading zero bytes; a SignatureSize below it is
			// replaced by it and the call fails.
			i = ModulusSize - i;
			if (SignatureSize < i)
			{
				SignatureSize = i;
				return result;
			}
			ModBits = GetPublicKeySizeBits(KeyBlob, KeyBlobStart, KeyBlobSize);
			if (ModBits == 0)
			{
				SignatureSize = 0;
				return result;
			}
			// The encoded message covers ModBits - 1 bits, rounded up to bytes. A 1024-bit modulus
			// gives 1023 bits and 128 bytes, and a 1025-bit one gives 1024 bits and also 128
			// bytes.
			ModBits--;
			EMessageSize = (ModBits + 7) / 8;
			if (EMessageSize <= 0 || SignatureSize < EMessageSize)
			{
				if (EMessageSize > 0)
				{
					SignatureSize = EMessageSize;
				}
				return result;
			}
			EMessage = new byte[EMessageSize];
			if (!EncodePSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, ModBits, ref EMessage, 0, ref EMessageSize))
			{
				return result;
			}
			result = SignRSASP1(EMessage, 0, EMessageSize, KeyBlob, KeyBlobStart, KeyBlobSize, ref Signature, SignatureStart, ref SignatureSize);
			return result;
		}

		/// <summary>
		/// Wraps a bare modulus and exponents into a four-field private key blob with the internal
		/// EncodePrivateKey and signs through the blob overload. The first encode, with size 0,
		/// only measures, and a measured size of 0 returns false.
		/// </summary>
		public static bool SignPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, byte[] PrivateExponent, int PrivateExponentStart, int PrivateExponentSize, ref byte[] Signature, int SignatureStart, ref int SignatureSize)
		{
			byte[] KeyBlob = null;
			int KeyBlobSize;
			bool result = false;
			KeyBlobSize = 0;
			EncodePrivateKey(PublicModulus, PublicExponent, PrivateExponent, ref KeyBlob, ref KeyBlobSize);
			if (KeyBlobSize == 0)
			{
				return result;
			}
			SBUtils.__Global.SetLength(ref KeyBlob, KeyBlobSize);
			if (!EncodePrivateKey(PublicModulus, PublicExponent, PrivateExponent, ref KeyBlob, ref KeyBlobSize))
			{
				return result;
			}
			result = SignPSS(HashValue, HashValueStart, HashValueSize, HashAlgorithm, SaltSize, KeyBlob, 0, KeyBlobSize, ref Signature, SignatureStart, ref SignatureSize);
			return result;
		}

		/// <summary>
		/// PSS verification against a hash value that must have the exact digest length.
		/// VerifyRSAVP1 raises the signature to the public exponent. The method then checks, in
		/// order, the trailer byte, the zero bits at the top of the masked block, the zero run, the
		/// 01 marker, and a hash recomputed over eight zero bytes, the hash value and the recovered
		/// salt. SaltSize must match the salt length used when signing.
		/// </summary>
		public static bool VerifyPSS(byte[] HashValue, int HashValueStart, int HashValueSize, int HashAlgorithm, int SaltSize, byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, byte[] Signature, int SignatureStart, int SignatureSize)
		{
			byte[] EMessage, MaskedDB, DBMask, H, SaltBuf, MPrime;
			int i, HashSize, ModBits, EMessageSize;
			SBHashFunction.TElHashFunction HashFunction;
			byte[] HPrime;
			TLInt ModulusVal = null;
			bool result = false;

			if (!SBHashFunction.TElHashFunction.IsAlgorithmSupported(HashAlgorithm))
			{
				return result;
			}
			HashSize = SBHashFunction.TElHashFunction.GetDigestSizeBits(HashAlgorithm) / 8;
			if (HashSize != HashValueSize)
			{
				return result;
			}
			SBMath.__Global.LCreate(ref ModulusVal);
			SBUtils.__Global.PointerToLInt(ref ModulusVal, PublicModulus, PublicModulusSize);
			// ModBits becomes the modulus bit count minus one, the bit length the encoded message
			// is built for; a bit count of zero fails.
			ModBits = (int)SBMath.__Global.LBitCount(ModulusVal);
			SBMath.__Global.LDestroy(ref ModulusVal);
			if (ModBits == 0)
			{
				return result;
			}
			ModBits--;
			// EMessageSize goes in as PublicModulusSize and then serves as the recovered length
			// from which the layout below is measured.
			EMessageSize = PublicModulusSize;
			EMessage = new byte[EMessageSize];
			if (!VerifyRSAVP1(
				Signature, SignatureStart, SignatureSize,
				PublicModulus, PublicModulusStart, PublicModulusSize,
				PublicExponent, PublicExponentStart, PublicExponentSize,
				ref EMessage, 0, ref EMessageSize))
			{
				return result;
			}
			if (EMessageSize < HashSize + SaltSize + 2)
			{
				return result;
			}
			// The last byte must be 188, the value EncodePSS writes at the end of the encoded
			// message.
			if (EMessage[EMessageSize - 1] != 188)
			{
				return result;
			}
			MaskedDB = new byte[EMessageSize - HashSize - 1];
			H = new byte[HashSize];
			SBUtils.__Global.Move(EMessage, 0, MaskedDB, 0, EMessageSize - HashSize - 1);
			SBUtils.__Global.Move(EMessage, EMessageSize - HashSize - 1, H, 0, HashSize);
			DBMask = MGF1(H, 0, HashSize, EMessageSize - HashSize - 1, HashAlgorithm);
			// The top 8 * EMessageSize - ModBits bits of the masked first byte must be zero.
			// Example: a 128-byte message with ModBits = 1023 tests one bit, 1 << 7. With ModBits
			// = 1020 it tests four bits, from bit 7 down to bit 4.
			for (i = 1; i <= 8 * EMessageSize - ModBits; i++)
			{
				if ((MaskedDB[0] & (1 << (8 - i))) != 0)
				{
					return result;
				}
			}
			for (i = 0; i <= EMessageSize - HashSize - 2; i++)
			{
				MaskedDB[i] = (byte)(MaskedDB[i] ^ DBMask[i]);
			}
			// After unmasking, the same top bits are cleared so that mask bits left there cannot
			// disturb the zero-run check.
			for (i = 1; i <= 8 * EMessageSize - ModBits; i++)
			{
				MaskedDB[0] = (byte)(MaskedDB[0] & (~(1 << (8 - i))));
			}
			// Bytes 0 to EMessageSize - HashSize - SaltSize - 3 must be zero, and the next byte
			// must be 01. Example: for a 128-byte message, a 32-byte hash and a 32-byte salt, the
			// zeros are at 0 to 61, the 01 at 62, and the salt at 63 to 94.
			for (i = 0; i <= EMessageSize - HashSize - SaltSize - 3; i++)
			{
				if (MaskedDB[i] != 0)
				{
					return result;
				}
			}
			if (MaskedDB[EMessageSize - HashSize - SaltSize - 2] != 1)
			{
				return result;
			}
			SaltBuf = new byte[SaltSize];
			// M' is eight zero bytes, then the hash value, then the recovered salt; its hash must
			// equal the H taken from the encoded message.
			MPrime = new byte[8 + HashSize + SaltSize];
			SBUtils.__Global.Move(MaskedDB, EMessageSize - HashSize - SaltSize - 1, SaltBuf, 0, SaltSize);
			SBUtils.__Global.FillChar(MPrime, 8, 0, 0);
			SBUtils.__Global.Move(HashValue, HashValueStart, MPrime, 8, HashSize);
			if (SaltSize > 0)
			{
				SBUtils.__Global.Move(SaltBuf, 0, MPrime, 8 + HashSize, SaltSize);
			}
			HashFunction = new SBHashFunction.TElHashFunction(HashAlgorithm);
			HashFunction.Update(MPrime, 0, 8 + SaltSize + HashSize);
			HPrime = HashFunction.Finish();
			if (SBUtils.__Global.CompareMem(H, 0, HPrime, 0, HashSize))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Encodes PSS parameters as a SEQUENCE of context-tagged parts. [A0] holds the hash
		/// identifier, and [A1] holds the MGF1 identifier with the same hash; both are left out for
		/// SB_ALGORITHM_DGST_SHA1. [A2] holds the salt size and is written on every call, and [A3]
		/// holds the trailer when it is not 1. An MGFAlgorithm other than 513, or a failed save,
		/// returns an empty buffer.
		/// </summary>
		public static byte[] WritePSSParams(int HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, int SaltSize = 20, int MGFAlgorithm = 513, int TrailerField = 1)
		{
			TElASN1SimpleTag Tag;
			TElASN1ConstrainedTag MainTag, SubTag;
			int Size;
			byte[] result = SBUtils.__Global.EmptyBuffer;
			if (MGFAlgorithm != 513)
			{
				return result;
			}
			MainTag = new TElASN1ConstrainedTag();
			MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			if (HashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A0;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_NULL;
			}
			// The MGF part reuses HashAlgorithm; unlike WriteOAEPParams, this method takes no
			// separate MGF hash argument.
			if (HashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A1;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = (byte[])SBConstants.__Global.SB_OID_MGF1;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_NULL;
			}
			SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
			SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A2;
			Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
			Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			SBASN1Tree.__Global.ASN1WriteInteger(Tag, SaltSize);
			if (TrailerField != 1)
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A3;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
				SBASN1Tree.__Global.ASN1WriteInteger(Tag, TrailerField);
			}
			// Two-pass save: size 0 first to learn the length, then SetLength and the real write.
			Size = 0;
			MainTag.SaveToBuffer(ref result, ref Size);
			SBUtils.__Global.SetLength(ref result, Size);
			if (!MainTag.SaveToBuffer(ref result, ref Size))
			{
				result = SBUtils.__Global.EmptyBuffer;
			}
			return result;
		}

		/// <summary>
		/// Decodes PSS parameters into the out arguments, starting from defaults:
		/// SB_ALGORITHM_DGST_SHA1, salt size 20, MGF 513, MGF hash SB_ALGORITHM_DGST_SHA1, and
		/// trailer 1. A lone NULL element keeps the defaults and succeeds. Otherwise a SEQUENCE of
		/// up to three context-tagged parts is read, and a missing part keeps its default. MGF is
		/// not changed by the input.
		/// </summary>
		public static bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize, ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
		{
			TElASN1ConstrainedTag MainTag, Seq, Tag;
			int Stage, Index;
			bool result = false;
			HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			SaltSize = 20;
			MGF = 513;
			MGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			TrailerField = 1;
			MainTag = new TElASN1ConstrainedTag();
			MainTag.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize);
			if (MainTag.Count != 1)
			{
				return result;
			}
			if (MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
			{
				result = true;
				return result;
			}
			if (!MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
			{
				return result;
			}
			Seq = (TElASN1ConstrainedTag)MainTag.GetField(0);
			if (Seq.Count > 3)
			{
				return result;
			}
			Stage = 0;
			Index = 0;
			// Stage records the last part read and enforces [A0]-to-[A3] order without repeats: a
			// part is refused once a later part has been seen. Example: [A0] then [A2] moves Stage
			// to 1 and then 3 and succeeds. [A2] then [A0] fails, because Stage is 3 when [A0]
			// arrives.
			while (Stage < 4 && Index < Seq.Count)
			{
				Tag = (TElASN1ConstrainedTag)Seq.GetField(Index);
				Index++;
				if (!Tag.IsConstrained || Tag.Count != 1)
				{
					return result;
				}
				if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A0)
				{
					if (Stage > 0)
					{
						return result;
					}
					if (!Tag.GetField(0).IsConstrained)
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
					{
						return result;
					}
					HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)Tag.GetField(0)).FContent);
					Stage = 1;
				}
				else if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A1)
				{
					if (Stage > 1)
					{
						return result;
					}
					if (!Tag.GetField(0).IsConstrained)
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
					{
						return result;
					}
					if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)Tag.GetField(0)).FContent, SBConstants.__Global.SB_OID_MGF1))
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(1);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
					{
						return result;
					}
					MGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)Tag.GetField(0)).FContent);
					Stage = 2;
				}
				else if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A2)
				{
					if (Stage > 2)
					{
						return result;
					}
					if (!Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
					{
						return result;
					}
					SaltSize = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(0));
					Stage = 3;
				}
				else if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A3)
				{
					if (Stage > 3)
					{
						return result;
					}
					if (!Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
					{
						return result;
					}
					// A trailer value other than 1 fails the whole read, with TrailerField already
					// holding that value.
					TrailerField = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(0));
					if (TrailerField != 1)
					{
						return result;
					}
					Stage = 4;
				}
				else
				{
					return result;
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Encodes OAEP parameters. [A0] holds the hash identifier when HashAlgorithm differs from
		/// SB_ALGORITHM_DGST_SHA1. [A1] holds the MGF1 identifier with MGFHashAlgorithm when that
		/// differs. [A2] holds SB_OID_OAEP_SRC_SPECIFIED and the label bytes when StrLabel is not
		/// empty. Both algorithm parameters default to 28929 when omitted.
		/// </summary>
		public static byte[] WriteOAEPParams([Optional, DefaultParameterValue(28929)] int HashAlgorithm, [Optional, DefaultParameterValue(28929)] int MGFHashAlgorithm, string StrLabel)
		{
			TElASN1SimpleTag Tag;
			TElASN1ConstrainedTag MainTag, SubTag;
			int Size;
			byte[] result = SBUtils.__Global.EmptyBuffer;
			MainTag = new TElASN1ConstrainedTag();
			MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			if (HashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A0;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_NULL;
			}
			if (MGFHashAlgorithm != SBConstants.__Global.SB_ALGORITHM_DGST_SHA1)
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A1;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = (byte[])SBConstants.__Global.SB_OID_MGF1;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = SBUtils.__Global.GetOIDByHashAlgorithm(MGFHashAlgorithm);
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_NULL;
			}
			if (!string.IsNullOrEmpty(StrLabel))
			{
				SubTag = (TElASN1ConstrainedTag)MainTag.GetField(MainTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_A2;
				SubTag = (TElASN1ConstrainedTag)SubTag.GetField(SubTag.AddField(true));
				SubTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tag.Content = (byte[])SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED;
				Tag = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
				Tag.TagId = SBASN1Tree.__Global.SB_ASN1_OCTETSTRING;
				Tag.Content = SBUtils.__Global.BytesOfString(StrLabel);
			}
			Size = 0;
			// With no parts added, the result is WriteNULL(), which ReadOAEPParams accepts as all
			// defaults. Otherwise the SEQUENCE is saved in two passes, and an empty buffer signals
			// failure.
			if (MainTag.Count == 0)
			{
				result = SBASN1.__Global.WriteNULL();
			}
			else
			{
				MainTag.SaveToBuffer(ref result, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				if (!MainTag.SaveToBuffer(ref result, ref Size))
				{
					result = SBUtils.__Global.EmptyBuffer;
				}
			}
			return result;
		}

		/// <summary>
		/// Decodes OAEP parameters, defaulting both hash values to SB_ALGORITHM_DGST_SHA1 and the
		/// label to an empty string. A lone NULL keeps the defaults. Otherwise up to three parts
		/// are read in [A0], [A1], [A2] order under the same Stage rule as ReadPSSParams. [A2] must
		/// hold SB_OID_OAEP_SRC_SPECIFIED and an OCTET STRING, whose bytes become StrLabel.
		/// </summary>
		public static bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
		{
			TElASN1ConstrainedTag MainTag, Seq, Tag;
			int Stage, Index;
			bool result = false;
			HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			MGFHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			StrLabel = "";
			MainTag = new TElASN1ConstrainedTag();
			if (!MainTag.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize))
			{
				return result;
			}
			if (MainTag.Count != 1)
			{
				return result;
			}
			if (MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
			{
				result = true;
				return result;
			}
			if (!MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
			{
				return result;
			}
			Seq = (TElASN1ConstrainedTag)MainTag.GetField(0);
			if (Seq.Count > 3)
			{
				return result;
			}
			Stage = 0;
			Index = 0;
			while (Stage < 3 && Index < Seq.Count)
			{
				Tag = (TElASN1ConstrainedTag)Seq.GetField(Index);
				Index++;
				if (!Tag.IsConstrained || Tag.Count != 1)
				{
					return result;
				}
				if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A0)
				{
					if (Stage > 0)
					{
						return result;
					}
					if (!Tag.GetField(0).IsConstrained)
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
					{
						return result;
					}
					HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)Tag.GetField(0)).FContent);
					Stage = 1;
				}
				else if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A1)
				{
					if (Stage > 1)
					{
						return result;
					}
					if (!Tag.GetField(0).IsConstrained)
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
					{
						return result;
					}
					if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)Tag.GetField(0)).FContent, SBConstants.__Global.SB_OID_MGF1))
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(1);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false) || !Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_NULL, false))
					{
						return result;
					}
					MGFHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((TElASN1SimpleTag)Tag.GetField(0)).FContent);
					Stage = 2;
				}
				else if (Tag.TagId == SBASN1Tree.__Global.SB_ASN1_A2)
				{
					if (Stage > 2)
					{
						return result;
					}
					if (!Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
					{
						return result;
					}
					Tag = (TElASN1ConstrainedTag)Tag.GetField(0);
					if (Tag.Count != 2 || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false))
					{
						return result;
					}
					if (!SBUtils.__Global.CompareContent(((TElASN1SimpleTag)Tag.GetField(0)).FContent, SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED))
					{
						return result;
					}
					if (!Tag.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_OCTETSTRING, false))
					{
						return result;
					}
					StrLabel = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag.GetField(1)).FContent);
					Stage = 3;
				}
				else
				{
					return result;
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Content of the version INTEGER in the blob that Generate builds: one byte of value 0,
		/// which DecodePrivateKey requires.
		/// </summary>
		internal static byte[] VersionZero = new byte[] { 0 };
		/// <summary>
		/// Fixed digests that CalculateHash returns through CopyArray for the SHA1, SHA256, SHA384
		/// and SHA512 cases when Count is zero or negative, in place of hashing an empty range.
		/// </summary>
		internal static byte[] EMPTY_MSG_SHA1 = new byte[]{218, 57, 163, 238, 94, 107, 75, 13, 50, 85, 191, 239, 149, 96, 24, 144, 175, 216, 7, 9};
		internal static byte[] EMPTY_MSG_SHA256 = new byte[]{227, 176, 196, 66, 152, 252, 28, 20, 154, 251, 244, 200, 153, 111, 185, 36, 39, 174, 65, 228, 100, 155, 147, 76, 164, 149, 153, 27, 120, 82, 184, 85};
		internal static byte[] EMPTY_MSG_SHA384 = new byte[] {56, 176, 96, 167, 81, 172, 150, 56, 76, 217, 50, 126, 177, 177, 227, 106, 33, 253, 183, 17, 20, 190, 7, 67, 76, 12, 199, 191, 99, 246, 225, 218, 39, 78, 222, 191, 231, 111, 101, 251, 213, 26, 210, 241, 72, 152, 185, 91};
		internal static byte[] EMPTY_MSG_SHA512 = new byte[] {207, 131, 225, 53, 126, 239, 184, 189, 241, 84, 40, 80, 214, 109, 128, 7, 214, 32, 228, 5, 11, 87, 21, 220, 131, 244, 169, 33, 211, 108, 233, 206, 71, 208, 209, 60, 93, 133, 242, 176, 255, 131, 24, 210, 135, 126, 236, 47, 99, 185, 49, 189, 71, 65, 122, 129, 165, 56, 50, 122, 249, 39, 218, 62};

		/// <summary>
		/// Hashes Count bytes of Buffer from StartIndex with the selected algorithm and returns the
		/// digest as a byte array. For a count of zero or less, the SHA1, SHA256, SHA384 and SHA512
		/// cases return a fixed table, and SHA224 hashes EmptyBuffer. MD5 and MD2 hash a cloned
		/// slice whatever the count. An algorithm without a case returns null, the default value of
		/// h.
		/// </summary>
		internal static byte[] CalculateHash(int Algorithm, byte[] Buffer, int StartIndex, int Count)
		{
            SBUtils.TMessageDigest128 TempDigest128;
            SBUtils.TMessageDigest160 TempDigest160;
            SBUtils.TMessageDigest224 TempDigest224;
            SBUtils.TMessageDigest256 TempDigest256;
            SBUtils.TMessageDigest384 TempDigest384;
            SBUtils.TMessageDigest512 TempDigest512;
			byte[] h = default;
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1:
					if (Count > 0)
					{
						TempDigest160 = SBSHA.__Global.HashSHA1(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count), (uint)Count);
						h = SBUtils.__Global.StructureToByteArray(TempDigest160);
					}
					else
					{
						h = CopyArray(EMPTY_MSG_SHA1);
					}
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5:
					TempDigest128 = SBMD.__Global.HashMD5(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count), (uint)Count);
					h = SBUtils.__Global.StructureToByteArray(TempDigest128);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2:
					TempDigest128 = SBMD.__Global.HashMD2(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count), (uint)Count);
					h = SBUtils.__Global.StructureToByteArray(TempDigest128);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224:
					if (Count > 0)
					{
						TempDigest224 = SBSHA2.__Global.HashSHA224(Buffer, StartIndex, (uint)Count);
						h = SBUtils.__Global.StructureToByteArray(TempDigest224);
					}
					else
					{
						h = SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA224(SBUtils.__Global.EmptyBuffer, 0, 0));
					}
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256:
					if (Count > 0)
					{
						TempDigest256 = SBSHA2.__Global.HashSHA256(Buffer, StartIndex, (uint)Count);
						h = SBUtils.__Global.StructureToByteArray(TempDigest256);
					}
					else
					{
						h = CopyArray(EMPTY_MSG_SHA256);
					}
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384:
					if (Count > 0)
					{
						TempDigest384 = SBSHA2.__Global.HashSHA384(Buffer, StartIndex, (uint)Count);
						h = SBUtils.__Global.StructureToByteArray(TempDigest384);
					}
					else
					{
						h = CopyArray(EMPTY_MSG_SHA384);
					}
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512:
					if (Count > 0)
					{
						TempDigest512 = SBSHA2.__Global.HashSHA512(Buffer, StartIndex, (uint)Count);
						h = SBUtils.__Global.StructureToByteArray(TempDigest512);
					}
					else
					{
						h = CopyArray(EMPTY_MSG_SHA512);
					}
					break;
			}
			return h;
		}
		/// <summary>
		/// Returns a new array with the same bytes, so callers get their own copy of a static table
		/// and cannot change it for later calls.
		/// </summary>
		private static byte[] CopyArray(byte[] Arr)
		{
			byte[] buffer = new byte[(Arr != null) ? Arr.Length : 0];
			SBUtils.__Global.Move(Arr, 0, buffer, 0, (buffer != null) ? ((System.Array)buffer).Length : 0);
			return buffer;
		}
		
		/// <summary>
		/// MGF1 mask generation: hashes the input slice followed by a four-byte counter that starts
		/// at 0 and rises by one per block, appends each digest, and cuts the output to Needed
		/// bytes. An unknown hash or a Needed of zero returns an empty buffer.
		/// </summary>
		internal static byte[] MGF1(byte[] InBuffer, int StartIndex, int Count, int Needed, int HashAlg)
		{
			int i;
			int j;
			int k;
			byte[] Seed;
			byte[] _out = SBUtils.__Global.EmptyBuffer;
			byte[] Temp = SBUtils.__Global.EmptyBuffer;
			i = SBUtils.__Global.GetDigestSizeBits(HashAlg);
			if (i == -1 || Needed == 0)
			{
				return _out;
			}
			i >>= 3;
			// Seed holds the input plus four extra bytes at the end for the counter, which is
			// written most significant byte first. Example: counter 1 appends 00 00 00 01.
			Seed = new byte[Count + 4];
			SBUtils.__Global.Move(InBuffer, StartIndex, Seed, 0, Count);
			j = 0;
			// Repeats until the output holds at least Needed bytes. Example: Needed = 107 with a
			// 20-byte hash runs counters 0 to 5, builds 120 bytes, and the final SetLength keeps
			// 107.
			while ((_out != null ? ((System.Array)_out).Length : 0) < Needed)
			{
				Seed[Count] = (byte)(j >> 24);
				Seed[Count + 1] = (byte)((j >> 16) & 255);
				Seed[Count + 2] = (byte)((j >> 8) & 255);
				Seed[Count + 3] = (byte)(j & 255);
				Temp = CalculateHash(HashAlg, Seed, 0, Count + 4);
				k = (_out != null ? ((System.Array)_out).Length : 0);
				SBUtils.__Global.SetLength(ref _out, k + i);
				SBUtils.__Global.Move(Temp, 0, _out, k, i);
				j++;
			}
			SBUtils.__Global.SetLength(ref _out, Needed);
			return _out;
		}

        /// <summary>
        /// Raises the InBuffer slice to the Exponent slice modulo the Modulus slice and writes the
        /// result to OutBuffer from OutStartIndex. It returns false only when OutSize is below
        /// ModulusSize and true otherwise. The finally block releases the TLInt values even if a
        /// library call throws.
        /// </summary>
        internal static bool PerformExponentiation(
            byte[] Modulus, int ModulusStartIndex, int ModulusSize, 
            byte[] Exponent, int ExponentStartIndex, int ExponentSize, 
            byte[] InBuffer, int InStartIndex, int InSize, 
            byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            TLInt ExponentVal = null, ValInt = null, ModulusVal = null, ResVal = null;
            bool result;
            if (OutSize < ModulusSize)
            {
                result = false;
                return result;
            }
            SBMath.__Global.LCreate(ref ValInt);
            SBMath.__Global.LCreate(ref ExponentVal);
            SBMath.__Global.LCreate(ref ModulusVal);
            SBMath.__Global.LCreate(ref ResVal);
            try
            {
                SBUtils.__Global.PointerToLInt(ref ValInt, InBuffer, InStartIndex, InSize);
                SBUtils.__Global.PointerToLInt(ref ExponentVal, Exponent, ExponentStartIndex, ExponentSize);
                SBUtils.__Global.PointerToLInt(ref ModulusVal, Modulus, ModulusStartIndex, ModulusSize);
                SBMath.__Global.LMModPower(ValInt, ExponentVal, ModulusVal, ref ResVal);
                SBUtils.__Global.LIntToPointer(ResVal, ref OutBuffer, OutStartIndex, ref OutSize);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref ValInt);
                SBMath.__Global.LDestroy(ref ExponentVal);
                SBMath.__Global.LDestroy(ref ModulusVal);
                SBMath.__Global.LDestroy(ref ResVal);
            }
            result = true;
            return result;
        }
		/// <summary>
		/// Returns the bit count of the modulus in the private key blob, or 0 when the blob does
		/// not decode. The whole PrivateKeyBlob array goes through the two-call DecodePrivateKey
		/// protocol.
		/// </summary>
		internal static int GetPublicKeySizeBits(byte[] PrivateKeyBlob, int PrivateKeyBlobStart, int PrivateKeyBlobSize)
		{
			byte[] Modulus = null, PubExp = null, PrivExp = null;
			TLInt ModulusVal = null;
			int ModulusSize, PubExpSize, PrivExpSize;
			int result = 0;

			ModulusSize = 0;
			PubExpSize = 0;
			PrivExpSize = 0;
			DecodePrivateKey(PrivateKeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize);

			Modulus = new byte[ModulusSize];
			PubExp = new byte[PubExpSize];
			PrivExp = new byte[PrivExpSize];

			if (!DecodePrivateKey(PrivateKeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize))
			{
				return result;
			}
			SBMath.__Global.LCreate(ref ModulusVal);
			SBUtils.__Global.PointerToLInt(ref ModulusVal, Modulus, ModulusSize);
			result = (int)SBMath.__Global.LBitCount(ModulusVal);
			SBMath.__Global.LDestroy(ref ModulusVal);
			return result;
		}
        /// <summary>
        /// RSASP1 step for PSS. It decodes the modulus and private exponent from the blob and
        /// requires SignatureSize to reach the significant modulus length. It signs only when the
        /// encoded message, read as an integer, is below the modulus; otherwise it returns false
        /// without writing. On success, SignatureSize is set to the significant modulus length.
        /// </summary>
        internal static bool SignRSASP1(
            byte[] EMessage, int EMessageStart, int EMessageSize, 
            byte[] KeyBlob, int KeyBlobStart, int KeyBlobSize, 
            ref byte[] Signature, int SignatureStart, ref int SignatureSize)
        {
            byte[] Modulus = null, PubExp = null, PrivExp = null, tmp;
            int ModulusSize, PubExpSize, PrivExpSize, i, tmpSize;
            TLInt tmpA = null, tmpC = null, tmpE = null, tmpS = null;
            bool result = false;

            ModulusSize = 0;
            PubExpSize = 0;
            PrivExpSize = 0;
            tmpSize = 0;
            DecodePrivateKey(KeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize);

            Modulus = new byte[ModulusSize];
            PubExp = new byte[PubExpSize];
            PrivExp = new byte[PrivExpSize];
            if (!DecodePrivateKey(KeyBlob, ref Modulus, ref ModulusSize, ref PubExp, ref PubExpSize, ref PrivExp, ref PrivExpSize))
            {
                return result;
            }
            i = 0;
            while (i < ModulusSize && Modulus[i] == 0)
            {
                i++;
            }
            i = ModulusSize - i;
            if (SignatureSize < i)
            {
                SignatureSize = i;
                return result;
            }
            SBMath.__Global.LCreate(ref tmpA);
            SBMath.__Global.LCreate(ref tmpC);
            SBMath.__Global.LCreate(ref tmpE);
            SBMath.__Global.LCreate(ref tmpS);
            try
            {
                SBUtils.__Global.PointerToLInt(ref tmpA, Modulus, ModulusSize);
                SBUtils.__Global.PointerToLInt(ref tmpE, EMessage, EMessageSize);
                if (SBMath.__Global.LGreater(tmpA, tmpE))
                {
                    SBUtils.__Global.PointerToLInt(ref tmpC, PrivExp, PrivExpSize);
                    SBMath.__Global.LModPower(tmpE, tmpC, tmpA, ref tmpS);
                    tmp = new byte[tmpS.Length * 4];
                    tmpSize = tmp.Length;
                    SBUtils.__Global.LIntToPointer(tmpS, ref tmp, ref tmpSize);
                    // tmp holds tmpS.Length * 4 bytes, and its last i bytes are copied out.
                    // Example: a Length of 32 gives 128 bytes, and with i = 128 the copy starts at
                    // offset 0.
                    SBUtils.__Global.Move(tmp, 4 * tmpS.Length - i, Signature, SignatureStart, i);
                    SignatureSize = i;
                    result = true;
                }
            }
            finally
            {
                SBMath.__Global.LDestroy(ref tmpA);
                SBMath.__Global.LDestroy(ref tmpC);
                SBMath.__Global.LDestroy(ref tmpE);
                SBMath.__Global.LDestroy(ref tmpS);
            }
            return result;
        }
        /// <summary>
        /// RSAVP1 step for PSS. It requires EMessageSize to reach PublicModulusSize and reports
        /// that size otherwise. It then raises the signature to the public exponent through
        /// PerformExponentiation.
        /// </summary>
        internal static bool VerifyRSAVP1(
            byte[] Signature, int SignatureStart, int SignatureSize, 
            byte[] PublicModulus, int PublicModulusStart, int PublicModulusSize, 
            byte[] PublicExponent, int PublicExponentStart, int PublicExponentSize, 
            ref byte[] EMessage, int EMessageStart, ref int EMessageSize)
        {
            bool result = false;
            if (EMessageSize < PublicModulusSize)
            {
                EMessageSize = PublicModulusSize;
                return result;
            }
            result = PerformExponentiation(
                PublicModulus, PublicModulusStart, PublicModulusSize, 
                PublicExponent, PublicExponentStart, PublicExponentSize, 
                Signature, SignatureStart, SignatureSize, 
                EMessage, EMessageStart, ref EMessageSize);
            return result;
        }
        /// <summary>
        /// Builds a PSS encoded message of (mBits + 7) / 8 bytes. H is the hash of eight zero
        /// bytes, the hash value and a random salt. The data block of zeros, a 01 byte and the salt
        /// is masked with MGF1 of H, and the top 8 * emLen - mBits bits are cleared. H and the byte
        /// 188 follow. It fails for an unsupported hash, too small an EMessageLen (which is
        /// reported back), or too little room for the hash, the salt and two more bytes.
        /// </summary>
        internal static bool EncodePSS(
            byte[] HashValue, int HashValueStart, int HashValueLen, int HashAlgorithm, int SaltLen, 
            int mBits, ref byte[] EMessage, int EMessageStart, ref int EMessageLen)
        {
            int i, emLen, hashLen;
            byte[] tmpBuf, salt, dbMask, H;
            SBHashFunction.TElHashFunction mainHash;
            bool result = false;

            if (!SBHashFunction.TElHashFunction.IsAlgorithmSupported(HashAlgorithm))
            {
                return result;
            }

            salt = new byte[SaltLen];
            if (SaltLen > 0)
            {
                // The salt is filled by SBRndGenerate on every call with a positive SaltLen, so
                // the encoded message varies between calls for the same hash.
                SBUtils.__Global.SBRndGenerate(ref salt, SaltLen);
            }
            emLen = (mBits + 7) / 8;
            if (emLen > EMessageLen)
            {
                EMessageLen = emLen;
                return result;
            }
            // Example: an emLen of 128 with a 32-byte hash value allows salts of up to 94 bytes,
            // since 32 + 94 + 2 = 128.
            if (HashValueLen + SaltLen + 2 > emLen)
            {
                return result;
            }

            tmpBuf = new byte[8 + SaltLen + HashValueLen];
            SBUtils.__Global.FillChar(tmpBuf, 8, 0, 0);
            SBUtils.__Global.Move(HashValue, HashValueStart, tmpBuf, 8, HashValueLen);
            if (SaltLen > 0)
            {
                SBUtils.__Global.Move(salt, 0, tmpBuf, 8 + HashValueLen, SaltLen);
            }
            hashLen = SBHashFunction.TElHashFunction.GetDigestSizeBits(HashAlgorithm) / 8;
            mainHash = new SBHashFunction.TElHashFunction(HashAlgorithm);
            mainHash.Update(tmpBuf, 0, (tmpBuf != null) ? ((System.Array)tmpBuf).Length : 0);
            H = mainHash.Finish();
            // Layout for mBits = 1023, a 32-byte digest and a 32-byte salt: emLen is 128, and the
            // data block is 95 bytes, with zeros at 0 to 61, the 01 at 62 and the salt at 63 to
            // 94. H follows at 95 to 126, and 188 is at 127.
            tmpBuf = new byte[emLen - hashLen - 1];
            dbMask = new byte[emLen - hashLen - 1];

            SBUtils.__Global.FillChar(tmpBuf, emLen - SaltLen - hashLen - 2, 0, 0);
            tmpBuf[emLen - SaltLen - hashLen - 2] = 1;
            SBUtils.__Global.Move(salt, 0, tmpBuf, emLen - SaltLen - hashLen - 1, SaltLen);
            dbMask = MGF1(H, 0, (H != null) ? ((System.Array)H).Length : 0, emLen - hashLen - 1, HashAlgorithm);
            for (i = 0; i <= emLen - hashLen - 2; i++)
            {
                tmpBuf[i] = (byte)(tmpBuf[i] ^ dbMask[i]);
            }
            // Clears the top 8 * emLen - mBits bits of the first byte so the block, read as an
            // integer, fits in mBits bits. With emLen = 128 and mBits = 1023, only bit 7 is
            // cleared.
            for (i = 1; i <= 8 * emLen - mBits; i++)
            {
                tmpBuf[0] = (byte)(tmpBuf[0] & (~(1 << (8 - i))));
            }
            SBUtils.__Global.Move(tmpBuf, 0, EMessage, 0, emLen - hashLen - 1);
            SBUtils.__Global.Move(H, 0, EMessage, emLen - hashLen - 1, hashLen);
            EMessage[emLen - 1] = 188;
            result = true;
            return result;
        }
		
		/// <summary>
		/// Returns INTEGER content for an unsigned value stored most significant byte first. An
		/// empty input becomes the bytes of the one-character string "\0", and a first byte of 128
		/// or more gets a zero byte in front. Example: 80 01 becomes 00 80 01, while 7F 01 is
		/// copied unchanged.
		/// </summary>
		internal static byte[] FormatIntegerValue(byte[] Buffer)
		{
            int j;
            j = (Buffer != null) ? ((System.Array)Buffer).Length : 0;
            byte[] r = default;
            if (j == 0)
			{
				r = SBUtils.__Global.BytesOfString("\0");
			}
			else
			{
				if (Buffer[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref r, j + 1);
					SBUtils.__Global.Move(Buffer, 0, r, 1, j);
					r[0] = 0;
				}
				else
				{
					SBUtils.__Global.SetLength(ref r, j);
					SBUtils.__Global.Move(Buffer, 0, r, 0, j);
				}
			}

			return r;
		}
	}
}
