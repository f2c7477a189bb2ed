/*
 * Declares plain value records for hash digest words and cipher contexts, a 64-bit set type for
 * license kinds, a stream-cipher exception, and many static classes, some empty and the rest
 * holding one public static Default field. The digest records keep their words as named fields,
 * and their constructors fill them one to one in parameter order. The license set keeps all
 * members in one ulong, with element n as bit n, and builds union, intersection, difference,
 * subset tests and membership from plain bit operations. Apart from the Blowfish context's
 * Initialize, nothing here allocates the array fields, so they stay null until assigned.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using SBHashFunction;

namespace SBUtils {
	/// <summary>
	/// Eight 64-bit words, 8 × 64 = 512 bits, in two groups of four.
	/// </summary>
	public struct TMessageDigest512 {
		public long A1;
		public long B1;
		public long C1;
		public long D1;
		public long A2;
		public long B2;
		public long C2;
		public long D2;
	
		/// <summary>
		/// Argument order is field order: VA1 goes to A1 and so on up to VD2 going to D2.
		/// </summary>
		public TMessageDigest512(
			long VA1,
			long VB1,
			long VC1,
			long VD1,
			long VA2,
			long VB2,
			long VC2,
			long VD2)
		{
			A1 = VA1;
			B1 = VB1;
			C1 = VC1;
			D1 = VD1;
			A2 = VA2;
			B2 = VB2;
			C2 = VC2;
			D2 = VD2;
		}
	}
}

namespace SBIDEA {

	/// <summary>
	/// Assigning this struct copies TailLen and BytesLeft, but both copies point at the same
	/// ExpandedKey, Vector and Tail arrays.
	/// </summary>
	public struct TIDEAContext {
		public ushort[] ExpandedKey;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
		public int BytesLeft;
	} 
}

namespace SBUtils {

	/// <summary>
	/// Five 32-bit words, 5 × 32 = 160 bits, filled in order by the constructor.
	/// </summary>
	public struct TMessageDigest160 {
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;	

		public TMessageDigest160(
			uint VA,
			uint VB,
			uint VC,
			uint VD,
			uint VE)
		{
			A = VA;
			B = VB;
			C = VC;
			D = VD;
			E = VE;
		}
	}

	/// <summary>
	/// Four 32-bit words, 4 × 32 = 128 bits.
	/// </summary>
	public struct TMessageDigest128 {
		public uint A;
		public uint B;
		public uint C;
		public uint D;	
	
		public TMessageDigest128(
			uint VA,
			uint VB,
			uint VC,
			uint VD)
		{
			A = VA;
			B = VB;
			C = VC;
			D = VD;
		}
	}
}

namespace SBBlowfish {

	/// <summary>
	/// P and S are null in a default instance, so Initialize must run before either is indexed.
	/// </summary>
	public struct TSBBlowfishContext {
		public uint[] P; // size: 18
		public uint[,] S; // size: 4 x 256
		public uint OldL;
		public uint OldR;
		public int BytesLeft;
		/// <summary>
		/// Allocates fresh zeroed arrays, an 18-entry P and a 4 × 256 S with 1024 entries,
		/// replacing any earlier ones; OldL, OldR and BytesLeft keep their values.
		/// </summary>
		public void Initialize() {
			P = new uint[18];
			S = new uint[4, 256];
		}
	}
}

namespace SBWinCrypt {

	/// <summary>
	/// The 64-bit Windows file time is dwHighDateTime × 2^32 + dwLowDateTime; for example, high 1
	/// and low 5 give 4294967301.
	/// </summary>
	public struct _FILETIME {
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}
}

namespace SBUtils {

	/// <summary>
	/// Ten 32-bit words in two groups of five, 10 × 32 = 320 bits.
	/// </summary>
	public struct TMessageDigest320 {
		public uint A1;
		public uint B1;
		public uint C1;
		public uint D1;
		public uint E1;
		public uint A2;
		public uint B2;
		public uint C2;
		public uint D2;
		public uint E2;
	
		public TMessageDigest320(
			uint VA1,
			uint VB1,
			uint VC1,
			uint VD1,
			uint VE1,
			uint VA2,
			uint VB2,
			uint VC2,
			uint VD2,
			uint VE2)
		{
			A1	= VA1;
			B1	= VB1;
			C1	= VC1;
			D1	= VD1;
			E1	= VE1;
			A2	= VA2;
			B2	= VB2;
			C2	= VC2;
			D2	= VD2;
			E2	= VE2;
		}
	}

	/// <summary>
	/// Six 64-bit words, 6 × 64 = 384 bits.
	/// </summary>
	public struct TMessageDigest384 {
		public long A;
		public long B;
		public long C;
		public long D;
		public long E;
		public long F;

		public TMessageDigest384(
			long VA,
			long VB,
			long VC,
			long VD,
			long VE,
			long VF)
		{
			A = VA;
			B = VB;
			C = VC;
			D = VD;
			E = VE;
			F = VF;
		}
	}
}

namespace SBWinCrypt {

	/// <summary>
	/// Has no constructor, so a default instance has cAttribute 0 and default-valued blob and
	/// attribute fields.
	/// </summary>
	public struct CTL_ENTRY {
		public CRYPTOAPI_BLOB SubjectIdentifier;
		public uint cAttribute;
		public _CRYPT_ATTRIBUTE rgAttribute;
	}
}


namespace SBUtils {

	/// <summary>
	/// Element n of the set is bit n of ed, and the lt constants below are those element numbers.
	/// For example, ltPGP = 6 is mask 1 &lt;&lt; 6 = 64.
	/// </summary>
	[Serializable] public struct TSBLicenseTypes
	{
		/// <summary>
		/// Holds every member of the set; a default instance has no bits set and is the empty set.
		/// </summary>
		ulong ed;

		public const int ltPKI = 0;
		public const int ltSSLC = 1;
		public const int ltSSLS = 2;
		public const int ltSSHC = 3;
		public const int ltSSHS = 4;
		public const int ltSFTP = 5;
		public const int ltPGP = 6;
		public const int ltMIME = 7;
		public const int ltTrial = 8;
		public const int ltSFTPS = 9;
		public const int ltPDF = 10;
		public const int ltXML = 11;
		public const int ltFTPS = 12;
		public const int ltHTTPS = 13;

		/// <summary>
		/// Number of ulong words behind the set. With 1 word, the range checks aElement / 64 &lt;
		/// ee admit only elements 0 to 63.
		/// </summary>
		const int ee= 1;

		/// <summary>
		/// Rebuilds a set from ToArray output. A null array or any length other than one throws
		/// ArgumentOutOfRangeException, so only a ToArray result round-trips.
		/// </summary>
		public TSBLicenseTypes(ulong[] aData)
		{
			if (aData == null || aData.Length != ee)
				throw new ArgumentOutOfRangeException();
			ed = aData[ 0 ];
		}

		/// <summary>
		/// Returns a new one-element array, so changing it does not change the set.
		/// </summary>
		public ulong[] ToArray()
		{
			ulong[] v = new ulong[ ee ];
			v[ 0 ] = ed;
			return v;
		}

		public void Set(int aElement)
		{
			// The uint cast turns negatives into values of 2^31 or more, so both -1 and 64 fail
			// this test and throw, while 0 to 63 pass.
			if ((uint)aElement / 64 >= ee)
				throw new ArgumentOutOfRangeException();
			// ORs in the element's bit, so setting an element twice leaves the set unchanged. For
			// element 5 the mask is 32.
			ed |= 1ul << ((int)aElement % 64);
		}

		public void SetRange(int aLeft, int aRight)
		{
			// Both ends are inclusive, and when aLeft > aRight nothing is set. Elements go in one
			// at a time, so SetRange(60, 70) sets 60 to 63, then throws at 64 and keeps the
			// earlier bits.
			for (int i = aLeft; i <= aRight; ++i)
				Set(i);
		}

		public void Clear(int aElement)
		{
			if ((uint)aElement / 64 >= ee)
				throw new ArgumentOutOfRangeException();
			// ANDs with the inverted mask, so clearing an element that is not in the set has no
			// effect.
			ed &= ~(1ul << ((int)aElement % 64));
		}

		/// <summary>
		/// SpecialName marks this as an operator method for compilers that map an in operator to
		/// op_In. From C# it is called as an ordinary static method.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static bool op_In(int aElement, TSBLicenseTypes aSource)
		{
			// The mask is built before the range check. C# takes ulong shift counts modulo 64, so
			// this line itself never fails, and the next check then rejects elements outside 0 to
			// 63.
			ulong dm = 1ul << aElement;
			if ((uint)aElement / 64 >= ee)
				throw new ArgumentOutOfRangeException();
			return (aSource.ed & dm) != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public static bool op_In(TSBLicenseType aElement, TSBLicenseTypes aSource)
		{
			// Converts the enum value to its number and uses the int overload, so the same 0 to 63
			// check applies.
			return op_In((int) aElement, aSource);
		}

		public override int GetHashCode()
		{
			ulong dm = ed;
			// Folds the upper 32 bits onto the lower ones so that elements above 31 still change
			// the hash. Sets that are equal under == get equal hashes.
			return (int)((dm >> 32) ^ dm);
		}

		public static bool operator ==(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			return aFirst.ed == aSecond.ed;
		}

		public static bool operator !=(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			return !(aFirst == aSecond);
		}

		public override bool Equals(object obj)
		{
			// Returns false for null or for any other type, and otherwise defers to ==.
			return obj is TSBLicenseTypes && this == (TSBLicenseTypes) obj;
		}

		public static TSBLicenseTypes operator +(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			TSBLicenseTypes p;
			// Union. With ed 0b0110 and 0b0011, the result is 0b0111.
			p.ed = aFirst.ed | aSecond.ed;
			return p;
		}
		public static TSBLicenseTypes operator *(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			TSBLicenseTypes p;
			// Intersection. With ed 0b0110 and 0b0011, the result is 0b0010.
			p.ed = aFirst.ed & aSecond.ed;
			return p;
		}
		public static TSBLicenseTypes operator -(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			TSBLicenseTypes p;
			// Difference. With ed 0b0110 minus 0b0011, the result is 0b0100.
			p.ed = aFirst.ed & ~aSecond.ed;
			return p;
		}

		public static bool operator >=(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			// True when every element of aFirst is also in aSecond. With aFirst = {1} (ed 2) and
			// aSecond = {1, 3} (ed 10), 2 & 10 = 2 equals aFirst, so the result is true.
			return (aFirst * aSecond) == aFirst;
		}

		public static bool operator <=(TSBLicenseTypes aFirst, TSBLicenseTypes aSecond)
		{
			// True when every element of aSecond is also in aFirst, tested as aSecond & aFirst ==
			// aSecond.
			return (aSecond * aFirst) == aSecond;
		}
	}
}

namespace SBDES {

	/// <summary>
	/// ExpandedKey is an array of two-dimensional byte arrays. As with the other array fields here,
	/// it is null until assigned.
	/// </summary>
	public struct T3DESContext
	{
		public byte[][,] ExpandedKey;
		public byte[] Vector;
		public byte[] Tail;
		public uint TailLen;
	}
}

namespace SBStreamCipher {

	/// <summary>
	/// Adds no members of its own; its three constructors pass the message and inner exception
	/// straight to EElStreamCipherError.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElStreamCipherInternalError : EElStreamCipherError {
	
		public EElStreamCipherInternalError() 
		{
			
		}

		public EElStreamCipherInternalError(string message)	: base(message) 
		{
			
		}

		public EElStreamCipherInternalError(string message, Exception innerException ) : base(message, innerException)
		{
		
		}
	}
}

namespace SBUtils {

	/// <summary>
	/// Eight 32-bit words, 8 × 32 = 256 bits.
	/// </summary>
	public struct TMessageDigest256 {
		public uint A1;
		public uint B1;
		public uint C1;
		public uint D1;
		public uint A2;
		public uint B2;
		public uint C2;
		public uint D2;
	
		public TMessageDigest256(
			uint VA1,
			uint VB1,
			uint VC1,
			uint VD1,
			uint VA2,
			uint VB2,
			uint VC2,
			uint VD2)
		{
			A1 = VA1;
			B1 = VB1;
			C1 = VC1;
			D1 = VD1;
			A2 = VA2;
			B2 = VB2;
			C2 = VC2;
			D2 = VD2;
		}
	}

	/// <summary>
	/// Seven 32-bit words, 7 × 32 = 224 bits; the second group stops at C2 and has no D2.
	/// </summary>
	public struct TMessageDigest224 {
		public uint A1;
		public uint B1;
		public uint C1;
		public uint D1;
		public uint A2;
		public uint B2;
		public uint C2;
	
		public TMessageDigest224(
			uint VA1,
			uint VB1,
			uint VC1,
			uint VD1,
			uint VA2,
			uint VB2,
			uint VC2)
		{
			A1 = VA1;
			B1 = VB1;
			C1 = VC1;
			D1 = VD1;
			A2 = VA2;
			B2 = VB2;
			C2 = VC2;
		}
	}
}

namespace SBWinCrypt {

	/// <summary>
	/// Every class below that has a Default field only declares it and never sets it. Each one
	/// starts at its type's default: null for arrays and classes, zero for numbers, and default
	/// field values for structs.
	/// </summary>
	static class PfnCertEnumSystemStore { public static PFN_CERT_ENUM_SYSTEM_STORE Default; }


	static class CRYPT_OBJID_BLOB { public static CRYPTOAPI_BLOB Default; }


	static class CERT_NAME_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBSocket {

	static class TElSocksVersion { public static int Default; }
}



namespace SBWinCrypt {

	static class HCRYPTOIDFUNCADDR { public static IntPtr Default; }


	static class PCERT_EXTENSION { public static CERT_EXTENSION Default; }
}


namespace SBUtils {

	/// <summary>
	/// Empty static class with no members.
	/// </summary>
	static class TAlOID
	{

	}
}



namespace SBWinCrypt {

	static class CERT_RDN_VALUE_BLOB { public static CRYPTOAPI_BLOB Default; }
}


namespace SBUtils {

	static class imparrtypeut1
	{

	}
}


namespace SBWinCrypt {

	static class CRYPT_DIGEST_BLOB { public static CRYPTOAPI_BLOB Default; }
}


namespace SBAES {

	/// <summary>
	/// Default is a null uint[] until something assigns it, and no length is fixed here.
	/// </summary>
	static class TAESExpandedKey128 { public static uint[] Default; }

}

namespace SBAES {

	static class TAESExpandedKey192 { public static uint[] Default; }

}

namespace SBWinCrypt {

	static class PCCRL_CONTEXT { public static CRL_CONTEXT Default; }
}





namespace SB3DES {

	static class T3DESBuffer
	{

	}

}

namespace SBAES {

	static class TAESExpandedKey256 { public static uint[] Default; }

}





namespace SBSerpent {

	static class TSerpentExpandedKey { public static uint[,] Default; }

}

namespace SBZCompressUnit {

	static class charf { public static byte[] Default; }

}

namespace SBUtils {

	/// <summary>
	/// Both start at zero.
	/// </summary>
	static class UTF16 { public static ushort Default; }
	static class UTF32 { public static uint Default; }
}

namespace SBWinCrypt {

	static class FILETIME { public static _FILETIME Default; }
}

namespace SBUtils {

	static class IntegerArray { public static int[] Default; }
	static class BOOL { public static uint Default; }
}

namespace SBMath {

	/// <summary>
	/// Default starts at the default value of TLInt.
	/// </summary>
	static class PLInt { public static TLInt Default; }
}

namespace SBWinCrypt {

	static class PROV_ENUMALGS { public static _PROV_ENUMALGS Default; }
}

namespace SBConstants {

	static class TSBVersions { public static short Default; }
}

namespace SBTwofish {

	static class TTwofishKey { public static byte[] Default; }

}

namespace SBWinCrypt {

	static class PCRYPT_ATTRIBUTE { public static _CRYPT_ATTRIBUTE Default; }
}

namespace SBZCompressUnit {

	/// <summary>
	/// This class, internal_state_p and deflate_state each declare their own static field of
	/// internal_state_s; they are three separate fields, not one shared field.
	/// </summary>
	static class internal_state { public static internal_state_s Default; }

}

namespace SBRC2 {

	static class TRC2Key { public static byte[] Default; }

}

namespace SBUtils {

	static class INT { public static int Default; }
	/// <summary>
	/// A jagged array. The outer array is null, so there are no inner arrays to index.
	/// </summary>
	static class ArrayOfByteArray { public static byte[][] Default; }
}

namespace SBWinCrypt {

	static class GUID { public static _GUID Default; }
}

namespace SBUtils {

	static class CharArray { public static char[] Default; }
	static class ByteArray { public static byte[] Default; }
}

namespace SBWinCrypt {

	static class HKEY { public static uint Default; }
}

namespace SBUtils {

	static class BooleanArray { public static bool[] Default; }
}

namespace SBWinCrypt {

	static class CRYPT_INTEGER_BLOB { public static CRYPTOAPI_BLOB Default; }


	static class PCRL_CONTEXT { public static CRL_CONTEXT Default; }


	static class CRYPT_ATTR_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBRC4 {

	static class TRC4Key { public static byte[] Default; }
}

namespace SBWinCrypt {

	static class CRYPT_OID_FUNC_ENTRY { public static _CRYPT_OID_FUNC_ENTRY Default; }
}

namespace SBCamellia {

	static class TSBCamelliaKey { public static byte[] Default; }
}

namespace SBWinCrypt {

	static class CCERT_STORE_PROV_FIND_INFO { public static CERT_STORE_PROV_FIND_INFO Default; }
}





namespace SBZCommonUnit {

	static class PZStreamRec { public static TZStreamRec Default; }
	
}

namespace SBWinCrypt {

	static class CRYPT_ATTRIBUTE { public static _CRYPT_ATTRIBUTE Default; }
}

namespace SBUtils {

	static class AnsiChar { public static byte Default; }
}

namespace SBZCommonUnit {

	static class tree_desc { public static tree_desc_s Default; }

}

namespace SBBlowfish {

	static class TSBBlowfishKey { public static byte[] Default; }
}

namespace SBSocket {

	static class TElSocketType { public static int Default; }
}

namespace SBTwofish {

	static class TTwofishBuffer
	{

	}

}

namespace SBZCompressUnit {

	static class internal_state_p { public static internal_state_s Default; }
}

namespace SBUtils {

	static class UINT { public static uint Default; }
}


namespace SBZUncompressUnit {

	static class inflate_state { public static inflate_state_s Default; }

}

namespace SBUtils {

	static class BufferElementType { public static byte Default; }
}

namespace SBMath {

	static class TSBInt64 { public static ulong Default; }
}

namespace SBUtils {

	/// <summary>
	/// Typed as object, so Default starts as null.
	/// </summary>
	static class TInterfacedObject { public static object Default; }
	static class TInt64Array
	{

	}
}

namespace SBCAST128 {

	static class TCAST128Buffer
	{

	}

}

namespace SBDES {

	/// <summary>
	/// A second empty T3DESBuffer. It lives in SBDES and is distinct from the one in SB3DES because
	/// the namespaces differ.
	/// </summary>
	static class T3DESBuffer
	{

	}

}

namespace SBWinCrypt {

	static class CERT_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBZCommonUnit {

	static class ct_data { public static ct_data_s Default; }
}

namespace SBRC4 {

	static class TRC4ExpandedKey { public static byte[] Default; }
}

namespace SBZCompressUnit {

	static class config { public static config_s Default; }
}

namespace SBUtils {

	static class UTF8 { public static byte Default; }
	static class ULONG { public static uint Default; }
}

namespace SBCamellia {

	static class TCmInt64
	{

	}
}

namespace SB3DES {

	/// <summary>
	/// A jagged uint array, null until assigned.
	/// </summary>
	static class T3DESExpandedKeyEx { public static uint[][] Default; }

}

namespace SBWinCrypt {

	static class FARPROC { public static IntPtr Default; }
}

namespace SBUtils {

	static class TWordArray
	{

	}
	static class DWORD { public static uint Default; }
}

namespace SBWinCrypt {

	static class HCRYPTPROV { public static uint Default; }
}

namespace SBUtils {

	static class TLongWordArray
	{

	}
}

namespace SBWinCrypt {

	static class CRYPT_UINT_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBRC2 {

	static class TRC2ExpandedKey { public static ushort[] Default; }
}

namespace SBAES {

	static class TAESBuffer
	{

	}

}

namespace SBZCommonUnit {

	static class ptr_table { public static ptr_table_s Default; }
}

namespace SBWinCrypt {

	static class _ALG_ID { public static uint Default; }
}

namespace SBSerpent {

	static class TSerpentBuffer
	{

	}

}

namespace SBWinCrypt {

	static class CRYPT_HASH_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBIDEA {

	static class TIDEABuffer
	{

	}

}

namespace SBWinCrypt {

	static class DATA_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBZCommonUnit {

	static class static_tree_desc { public static static_tree_desc_s Default; }

}

namespace SBWinCrypt {

	static class TCertSystemStoreInfo { public static _CERT_SYSTEM_STORE_INFO Default; }
	static class CRL_BLOB { public static CRYPTOAPI_BLOB Default; }
}





namespace SBZCompressUnit {

	static class deflate_state { public static internal_state_s Default; }
}

namespace SBIDEA {

	static class TIDEAExpandedKey { public static ushort[] Default; }

}

namespace SBUtils {

	static class UCHAR { public static byte Default; }
}

namespace SBWinCrypt {

	static class PCTL_INFO { public static CTL_INFO Default; }
	static class CRYPT_DER_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBStringList {

	static class TStringList { public static TElStringList Default; }
}

namespace SBDES {

	/// <summary>
	/// A rectangular byte array, null until assigned.
	/// </summary>
	static class TDESExpandedKey { public static byte[,] Default; }

}

namespace SBCamellia {

	static class TSBCamelliaBuffer
	{

	}
}

namespace SBUtils {

	static class LANGID { public static ushort Default; }
}

namespace SBDES {

	static class TDESBuffer
	{

	}

}

namespace SBWinCrypt {

	static class CRYPT_KEY_PROV_INFO { public static _CRYPT_KEY_PROV_INFO Default; }
}

namespace SBUtils {

	static class SmallIntArray { public static short[] Default; }
}

namespace SBSocket {

	static class TElWebTunnelAuthentication { public static int Default; }
}

namespace SBWinCrypt {

	static class CRYPT_DATA_BLOB { public static CRYPTOAPI_BLOB Default; }
}

namespace SBStringList {

	static class TStrings { public static TElStringList Default; }
}

namespace SBSerpent {

	static class TSerpentKey { public static byte[] Default; }
}

namespace SBWinCrypt {

	static class CRYPT_DECRYPT_MESSAGE_PARA { public static _CRYPT_DECRYPT_MESSAGE_PARA Default; }
	static class CERT_SYSTEM_STORE_INFO { public static _CERT_SYSTEM_STORE_INFO Default; }
}

namespace SBUtils {

	static class ShortIntArray { public static sbyte[] Default; }
}





namespace SBSHA2 {

	static class TSHA384Context
	{

	}

}

namespace SBWinCrypt {

	static class HMODULE { public static int Default; }
}

namespace SBUtils {

	static class WCHAR { public static char Default; }
}

namespace SBBlowfish {

	static class TSBBlowfishBuffer
	{

	}

}

namespace SBRC2 {

	static class TRC2Buffer
	{

	}

}

namespace SBDES {

	static class T3DESKey
	{

	}

}

namespace SBUtils {

	static class TOIDEx
	{

	}
	static class TByteArray
	{

	}
}

namespace SBRIPEMD {

	static class TRMD160Buffer { public static uint[] Default; }
}

namespace SBCAST128 {

	static class TCAST128ExpandedKey { public static uint[] Default; }
}

namespace SBUtils {

	static class WordArray { public static ushort[] Default; }
	static class BufferType { public static byte[] Default; }
	/// <summary>
	/// System.DateTime is a struct, so the unset Default is DateTime.MinValue rather than null.
	/// </summary>
	static class TDateTime { public static System.DateTime Default; }
}

namespace SBWinCrypt {

	static class PCRL_INFO { public static CRL_INFO Default; }
}

namespace SBUtils {

	/// <summary>
	/// Null uint[] until assigned.
	/// </summary>
	static class LongWordArray { public static uint[] Default; }
}
