/*
 * Declares managed layouts of the Windows CryptoAPI certificate trust list info, CRL entry and CRL
 * context records.
 */
namespace SBWinCrypt
{
    using System;

    public struct CTL_INFO
    {
        public uint dwVersion;
        public CTL_USAGE SubjectUsage;
        public CRYPTOAPI_BLOB ListIdentifier;
        public CRYPTOAPI_BLOB SequenceNumber;
        public _FILETIME ThisUpdate;
        public _FILETIME NextUpdate;
        public CRYPT_ALGORITHM_IDENTIFIER SubjectAlgorithm;
        /// <summary>
        /// cCTLEntry and cExtension give the counts that go with rgCTLEntry and rgExtension.
        /// </summary>
        public uint cCTLEntry;
        public CTL_ENTRY rgCTLEntry;
        public uint cExtension;
        public CERT_EXTENSION rgExtension;
    }

    public struct CRL_ENTRY
    {
        public CRYPTOAPI_BLOB SerialNumber;
        public _FILETIME RevocationDate;
        public uint cExtension;
        public CERT_EXTENSION rgExtension;
    }

    public struct CRL_CONTEXT
    {
        public uint dwCertEncodingType;
        /// <summary>
        /// The address and byte length of the encoded CRL data.
        /// </summary>
        public IntPtr pbCrlEncoded;
        public uint cbCrlEncoded;
        public CRL_INFO pCrlInfo;
        public IntPtr hCertStore;
    }
}
