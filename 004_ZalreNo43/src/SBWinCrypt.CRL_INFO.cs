using System;


namespace SBWinCrypt
{
	/// <summary>
	/// Contains information about revoked certificate.
	/// </summary>
    public struct CRL_INFO 
	{
        /// <summary>
		/// Version of the CRL structure.
        /// </summary>
        public uint dwVersion;
        /// <summary>
		/// Algorithm used to sign the CRL.
        /// </summary>
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        /// <summary>
		/// Name of the CRL issuer in BLOB form.
        /// </summary>
        public CRYPTOAPI_BLOB Issuer;
        /// <summary>
		/// Issue date of the CRL.
		/// </summary>
		public _FILETIME ThisUpdate;
        /// <summary>
		/// Date by which the next CRL will be issued.
        /// </summary>
        public _FILETIME NextUpdate;
        /// <summary>
		/// Number of the certificates on the list.
        /// </summary>
		public uint cCRLEntry;
        /// <summary>
		/// An array of CRL entries.
        /// </summary>
        public CRL_ENTRY rgCRLEntry;
        /// <summary>
		/// Number of extensions added to the CRL_INFO structure.
        /// </summary>
        public uint cExtension;
		/// <summary>
		/// An array of extensions.
		/// </summary>
		public CERT_EXTENSION rgExtension;
	}
}
