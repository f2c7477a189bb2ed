using System;
using System.Runtime.InteropServices;


namespace SBWinCrypt
{
	
    /// <summary>
	/// Contains Authenticode signing information
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public class _CRYPT_SIGN_MESSAGE_PARA
	{
        /// <summary>
		/// Size, in bytes, of this structure
		/// </summary>
		public uint cbSize;
		/// <summary>
		//	Encoding type used for the message.
		/// </summary>
		public uint dwMsgEncodingType;
		/// <summary>
		//	Pointer to a CERT_CONTEXT of the certificate that will be used to sign the message.
		//	A CERT_CONTEXT structure is defined in Wincrypt.h.
		/// </summary>
		public System.IntPtr pSigningCert;
		/// <summary>
		//	CRYPT_ALGORITHM_IDENTIFIER structure containing the OID of the hash algorithm to be
		//	used to sign the message. A CRYPT_ALGORITHM_IDENTIFIER structure is defined in Wincrypt.h.
		/// </summary>
		public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
		/// <summary>
		//	Pointer to a params structure containing additional information needed to sign the
		//	message using the specified hash algorithm.
		/// </summary>
		public System.IntPtr pvHashAuxInfo;
		/// <summary>
		//	Number of certificates in the pMsgCert array.
		/// </summary>
		public uint cMsgCert;
		/// <summary>
		//	Pointer to an array of CERT_CONTEXT pointers that point to certificates to be included
		//	in the signed message. If NULL, no certificates are included.
		/// </summary>
		public System.IntPtr rgpMsgCert;
		/// <summary>
		//	Number of CRLs is in the rgpMsgCrl array.
		/// </summary>
		public uint cMsgCrl;
		/// <summary>
		//	Pointer to an array of CRL_CONTEXT pointers that point to CRL certificates to be included
		//	in the signed message. If NULL, no CRL certificates are included.
		/// </summary>
		public System.IntPtr rgpMsgCrl;
		/// <summary>
		//	Number of CRYPT_ATTRIBUTE structures included in the rgAuthAttr array.
		/// </summary>
		public uint cAuthAttr;
		/// <summary>
		//	Pointer to an array of CRYPT_ATTRIBUTE structures to be included in the signed message.
		//	At least one attribute must be present if more than one signer is being specified.
		//	If NULL, no authenticated attributes are included.
		//	The following OIDs are defined in Wincrypt.h and can be used to specify authenticated attributes.
		/// </summary>
		public System.IntPtr rgAuthAttr;
		/// <summary>
		//	Number of CRYPT_ATTRIBUTE structures included in the rgUnauthAttr array.
		/// </summary>
		public uint cUnauthAttr;
		/// <summary>
		//	Pointer to an array of CRYPT_ATTRIBUTE structures to be included in the signed message.
		//	At least one attribute must be present if more than one signer is specified.
		//	If NULL, no unauthenticated attributes are included.
		/// </summary>
		public System.IntPtr rgUnauthAttr;
		/// <summary>
		//	This member is a DWORD bit field composed of one or more of the following flags: CRYPT_MESSAGE_BARE_CONTENT_OUT_FLAG.
		//	If this member is CRYPT_MESSAGE_BARE_CONTENT_OUT_FLAG, the encoded output of the CryptSignMessage function will be
		//	just the signed content, and not contain a PKCS #7 ContentInfo structure. If this member is not specified,
		//	the encoded output will contain a PKCS #7 ContentInfo structure.
		/// </summary>
		public uint dwFlags;
		/// <summary>
		//	DWORD specifying the inner content type of the ContentInfo object. This parameter can be zero if the inner content type
		//	is type data.
		/// </summary>
		public uint dwInnerContentType;
		/// <summary>
		//	Optional. If zero, the same value as HashAlgorithm.pszObjId is used.
		/// </summary>
		public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
		/// <summary>
		//	Optional. Will be ignored if HashEncryptionAlgorithm is not specified.
		/// </summary>
		public System.IntPtr pvHashEncryptionAuxInfo;
	}
}
