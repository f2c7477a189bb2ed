/*
 * Defines an algorithm identifier, an OID string plus a parameter blob, and a bit blob with an
 * unused-bit count.
 */
using System;
using System.Security.Cryptography;
using SBWinCrypt;
using SBUtils;
namespace SBWinCrypt
{
	
	public struct CRYPT_ALGORITHM_IDENTIFIER
	{
		public string pszObjId;
		public CRYPTOAPI_BLOB Parameters;
	}
	
	public struct CRYPT_BIT_BLOB
	{
		public uint cbData;
		public IntPtr pbData;
		public uint cUnusedBits;
	}
}
