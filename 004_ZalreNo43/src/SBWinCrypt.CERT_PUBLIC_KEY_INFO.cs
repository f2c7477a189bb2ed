/*
 * Pairs a public key's algorithm identifier with its key bits.
 */
using SBUtils;
using SBASN1;

namespace SBWinCrypt
{
    public struct CERT_PUBLIC_KEY_INFO 
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }
}
