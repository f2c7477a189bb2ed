using SBConstants;

namespace SBUtils
{
	public partial class __Global
	{
		/// <summary>
		/// Returns the DER content of the OID of a hash algorithm (SB_ALGORITHM_DGST_*), or an empty buffer.
		/// </summary>
		public static byte[] GetOIDByHashAlgorithm(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return SBConstants.__Global.SB_OID_SHA1;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return SBConstants.__Global.SB_OID_MD5;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2: return SBConstants.__Global.SB_OID_MD2;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: return SBConstants.__Global.SB_OID_SHA256;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return SBConstants.__Global.SB_OID_SHA384;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return SBConstants.__Global.SB_OID_SHA512;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224: return SBConstants.__Global.SB_OID_SHA224;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD4: return SBConstants.__Global.SB_OID_MD4;
				default: return EmptyBuffer;
			}
		}

		/// <summary>
		/// Returns the hash algorithm (SB_ALGORITHM_DGST_*) for a DER OID, or SB_ALGORITHM_UNKNOWN.
		/// </summary>
		public static int GetHashAlgorithmByOID(byte[] OID)
		{
			for (int Alg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1; Alg <= SBConstants.__Global.SB_ALGORITHM_DGST_MD4; Alg++)
			{
				if (CompareContent(OID, GetOIDByHashAlgorithm(Alg)))
					return Alg;
			}
			return SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
		}
	}
}
