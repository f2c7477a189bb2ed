/*
 * Turns PEM decode result codes into EPEMError exceptions, derives key bytes from a passphrase and
 * salt by chained MD5 rounds, and converts hex text into bytes. HexStringToBuffer relies on
 * HexPairToByte for each two-character pair.
 */
using System.Runtime.InteropServices;


namespace SBPEM
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int PEM_DECODE_RESULT_OK = 0x0000;
		public const int PEM_DECODE_RESULT_INVALID_FORMAT = 0x1D01;
		public const int PEM_DECODE_RESULT_INVALID_PASSPHRASE = 0x1D02;
		public const int PEM_DECODE_RESULT_NOT_ENOUGH_SPACE = 0x1D03;
		public const int PEM_DECODE_RESULT_UNKNOWN_CIPHER = 0x1D04;

		/// <summary>
		/// PEM_DECODE_RESULT_OK and any unlisted code return without throwing.
		/// </summary>
		public static void RaisePEMError(int ErrorCode)
		{
			switch (ErrorCode)
			{
				case PEM_DECODE_RESULT_INVALID_FORMAT:
					throw new EPEMError("Invalid file format (possibly not a PEM?)", ErrorCode, 0);
				case PEM_DECODE_RESULT_INVALID_PASSPHRASE:
					throw new EPEMError("Incorrect password", ErrorCode, 0);
				case PEM_DECODE_RESULT_NOT_ENOUGH_SPACE:
					throw new EPEMError("Not enough buffer space", ErrorCode, 0);
				case PEM_DECODE_RESULT_UNKNOWN_CIPHER:
					throw new EPEMError("Unsupported data encryption method", ErrorCode, 0);
				default:
					break;
			}
		}

		/// <summary>
		/// Each round hashes the previous digest (skipped in round one), then the passphrase, then
		/// the salt, and copies up to 16 digest bytes. For Needed = 24, round one gives bytes 0–15
		/// and round two gives the first 8 bytes of MD5(D1 || passphrase || salt). For Needed = 0,
		/// one round runs and an empty array is returned.
		/// </summary>
		internal static byte[] BytesToKey(byte[] Passphrase, byte[] Salt, int Needed)
		{
			byte[] Result;
			SBMD.TMD5Context MD = new SBMD.TMD5Context();
			int Round = 0;
			int I = 0, J;
			SBUtils.TMessageDigest128 Digest;
			byte[] DigestBuffer;
			int K;

			Result = new byte[Needed];
			K = 0;
			DigestBuffer = new byte[16];
			J = Needed;
			while (true)
			{
				SBMD.__Global.InitializeMD5(ref MD);
				Round++;
				if (Round != 1)
					SBMD.__Global.HashMD5(ref MD, DigestBuffer, 16);
				SBMD.__Global.HashMD5(ref MD, Passphrase, (uint)(Passphrase == null ? 0 : Passphrase.Length));
				// A null or empty salt is left out of the hash.
				if ((Salt == null ? 0 : Salt.Length) != 0)
					SBMD.__Global.HashMD5(ref MD, Salt, (uint)(Salt == null ? 0 : Salt.Length));
				Digest = SBMD.__Global.FinalizeMD5(ref MD);
				I = 0;
				DigestBuffer = SBUtils.__Global.StructureToByteArray(Digest);
				while (!(J == 0 || I == 16))
				{
					Result[K] = DigestBuffer[I];
					K++;
					J--;
					I++;
				}
				if (J == 0)
					break;
			}
			return Result;
		}

		internal static byte[] HexStringToBuffer(string HexStr)
		{
			byte[] Result;
			int I;
			// Odd-length text yields EmptyBuffer. Null text counts as length 0 and yields a
			// zero-length array.
			if ((HexStr == null ? 0 : HexStr.Length) % 2 != 0)
			{
				Result = SBUtils.__Global.EmptyBuffer;
			}
			else
			{
				I = 0;
				Result = new byte[(HexStr == null ? 0 : HexStr.Length) / 2];
				while (I < (Result == null ? 0 : Result.Length))
				{
					Result[I] = HexPairToByte(HexStr[I * 2 + 1 - 1], HexStr[I * 2 + 2 - 1]);
					I++;
				}
			}
			return Result;
		}

		/// <summary>
		/// Only digits and uppercase A–F are recognised, and any other character counts as 0, so
		/// "1f" gives 0x10.
		/// </summary>
		static byte HexPairToByte(char B1, char B2)
		{
			byte Result;
			byte a, b;
			if (B1 >= 'A' && B1 <= 'F')
			{
				a = (byte)(B1 - 'A' + 10);
			}
			else if (B1 >= '0' && B1 <= '9')
			{
				a = (byte)(B1 - '0');
			}
			else
			{
				a = 0;
			}
			if (B2 >= 'A' && B2 <= 'F')
			{
				b = (byte)(B2 - 'A' + 10);
			}
			else if (B2 >= '0' && B2 <= '9')
			{
				b = (byte)(B2 - '0');
			}
			else
			{
				b = 0;
			}
			Result = (byte)((a << 4) | b);
			return Result;
		}
	}
}
