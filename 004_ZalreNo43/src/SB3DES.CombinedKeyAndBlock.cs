namespace SB3DES
{
	// 3DES (EDE, NIST SP 800-67) built on SBDES
	public partial class __Global
	{
		// Key holds K1, K2 and K3 one after another
		public static void ExpandKeyForEncryption(byte[] Key, ref T3DESExpandedKey ExpandedKey)
		{
			// Key must hold at least 24 bytes: K1, K2 and K3 at offsets 0, 8 and 16.
			ExpandKeyForEncryption(KeyPart(Key, 0), KeyPart(Key, 1), KeyPart(Key, 2), ref ExpandedKey);
		}

		// decryption runs D(K3), E(K2), D(K1)
		public static void ExpandKeyForDecryption(byte[] Key, ref T3DESExpandedKey ExpandedKey)
		{
			ExpandKeyForDecryption(KeyPart(Key, 2), KeyPart(Key, 1), KeyPart(Key, 0), ref ExpandedKey);
		}

		private static byte[] KeyPart(byte[] Key, int Index)
		{
			byte[] Result = new byte[8];
			SBUtils.__Global.Move(Key, Index * 8, Result, 0, 8);
			return Result;
		}

		internal static void Correct3DESContext(ref T3DESContext Context)
		{
			if (Context.ExpandedKeyEx == null)
				Context.ExpandedKeyEx = new uint[][] { new uint[192], new uint[192], new uint[192] };
			if (Context.Vector == null)
				Context.Vector = new byte[8];
			if (Context.Tail == null)
				Context.Tail = new byte[8];
		}

		// one 8-byte block through the three key schedules
		public static void Encrypt(byte[] InBuf, uint[][] KeyEx, ref byte[] OutBuf)
		{
			// Reallocated only when missing or shorter than one 8-byte block.
			if (OutBuf == null || OutBuf.Length < 8)
				OutBuf = new byte[8];
			SBDES.__Global.ProcessBlock(InBuf, 0, OutBuf, 0, KeyEx[0], KeyEx[1], KeyEx[2]);
		}
	}
}
