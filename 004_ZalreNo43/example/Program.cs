// ZalreNo example: hashes a text with SHA-256 and MD5 and computes its HMAC-SHA-256 under a key.
// Usage: ZalreNoExample.exe [text] [key]

using System;
using System.Text;
using SBHashFunction;
using SBHMAC;
using SBUtils;

namespace ZalreNoExample
{
	static class Program
	{
		/// <summary>
		/// BitConverter gives uppercase byte pairs joined by dashes, so {0xAB, 0x01} becomes
		/// "AB-01", and the result here is "ab01".
		/// </summary>
		static string Hex(byte[] Digest)
		{
			return BitConverter.ToString(Digest).Replace("-", "").ToLowerInvariant();
		}

		/// <summary>
		/// Makes a hash object for the algorithm constant, feeds all of Data in one Update call
		/// from offset 0 and prints the Finish result as hex.
		/// </summary>
		static string Hash(int Algorithm, byte[] Data)
		{
			TElHashFunction Function = new TElHashFunction(Algorithm);
			Function.Update(Data, 0, Data.Length);
			return Hex(Function.Finish());
		}

		static void Main(string[] args)
		{
			byte[] Text = Encoding.UTF8.GetBytes((args.Length > 0) ? args[0] : "The quick brown fox jumps over the lazy dog");
			byte[] Key = Encoding.UTF8.GetBytes((args.Length > 1) ? args[1] : "key");

			Console.WriteLine("SHA-256:     " + Hash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, Text));
			Console.WriteLine("MD5:         " + Hash(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, Text));

			// The HMAC context is a struct passed by ref, so initialize, hash and finalize must
			// run in that order on this one variable; the finished digest structure is turned into
			// bytes only for printing.
			TMACSHA256Context Mac = default(TMACSHA256Context);
			SBHMAC.__Global.InitializeMACSHA256(ref Mac, Key);
			SBHMAC.__Global.HashMACSHA256(ref Mac, Text, 0, Text.Length);
			Console.WriteLine("HMAC-SHA256: " + Hex(SBUtils.__Global.StructureToByteArray(SBHMAC.__Global.FinalizeMACSHA256(ref Mac))));
		}
	}
}
