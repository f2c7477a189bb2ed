/*
 * Builds the AES S-box and a combined SubBytes–MixColumns table when the type loads. It then
 * encrypts one 16-byte block over an expanded key of 32-bit words, with 10, 12 or 14 rounds by key
 * size. Each state column is a little-endian word. A middle round looks up one byte from each of
 * the four columns, rotates the results into place and adds the round key. The last round uses the
 * plain S-box with no MixColumns. The Correct functions give a context its missing vector and tail
 * buffers.
 */
namespace SBAES
{
	// AES (FIPS-197) tables and block encryption over the little-endian key schedule of AESKeyScheduleAndControlBase.cs
	public partial class __Global
	{
		// S-box value in the low byte
		internal static readonly uint[] LastForwardTable = BuildSBox();

		// round constants x^(i-1) in GF(2^8), low byte
		internal static readonly uint[] Rcon = new uint[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80, 0x1b, 0x36 };

		// SubBytes and MixColumns of a byte in row 0: bytes (2s, s, s, 3s) little-endian
		private static readonly uint[] ForwardTable = BuildForwardTable();

		private static uint[] BuildSBox()
		{
			uint[] Result = new uint[256];
			byte P = 1, Q = 1;
			// P runs over the powers of 3, Q over those of its inverse
			do
			{
				// Multiplies P by 3 in GF(2^8) as P xor 2P, reducing 2P by 0x1b when the top bit
				// overflows.
				P = (byte)(P ^ (P << 1) ^ ((P & 0x80) != 0 ? 0x1b : 0));
				// These three shift-xors and the 0x09 reduction divide Q by 3, so Q stays the
				// inverse of P at every step.
				Q ^= (byte)(Q << 1);
				Q ^= (byte)(Q << 2);
				Q ^= (byte)(Q << 4);
				if ((Q & 0x80) != 0)
					Q ^= 0x09;
				// Affine step: the inverse xored with its 1- to 4-bit rotations; the constant 0x63
				// is added on the next line.
				uint X = (uint)(Q ^ (Q << 1 | Q >> 7) ^ (Q << 2 | Q >> 6) ^ (Q << 3 | Q >> 5) ^ (Q << 4 | Q >> 4));
				Result[P] = (X ^ 0x63) & 0xff;
			}
			while (P != 1);
			// Zero has no inverse and P never reaches it, so its entry is set directly.
			Result[0] = 0x63;
			return Result;
		}

		private static uint[] BuildForwardTable()
		{
			uint[] Result = new uint[256];
			for (int i = 0; i < 256; i++)
			{
				uint S = LastForwardTable[i];
				// S2 is 2·S in GF(2^8); 0x11b reduces the product and the mask keeps the low byte,
				// so S = 0x80 gives 0x1b.
				uint S2 = ((S << 1) ^ ((S & 0x80) != 0 ? 0x11bu : 0)) & 0xff;
				// From low byte to high the word is 2S, S, S, 3S, the first MixColumns column
				// scaled by S.
				Result[i] = S2 | S << 8 | S << 16 | (S2 ^ S) << 24;
			}
			return Result;
		}

		private static uint RotateLeft(uint X, int N)
		{
			// N must be between 1 and 31; only 8, 16 and 24 are used here.
			return X << N | X >> (32 - N);
		}

		private static void Encrypt(byte[] InBuf, uint[] ExpandedKey, int Rounds, out byte[] OutBuf)
		{
			uint[] S = new uint[4];
			uint[] T = new uint[4];
			// Input bytes are loaded little-endian into the four columns, and round key 0 is
			// added.
			for (int c = 0; c < 4; c++)
				S[c] = (uint)(InBuf[c * 4] | InBuf[c * 4 + 1] << 8 | InBuf[c * 4 + 2] << 16 | InBuf[c * 4 + 3] << 24) ^ ExpandedKey[c];
			// Runs Rounds-1 full rounds. Swapping S and T reuses the two arrays instead of
			// allocating new ones each round.
			for (int r = 1; r < Rounds; r++)
			{
				// Row r of column c comes from column c+r mod 4, which is ShiftRows. Rotating the
				// table word by 8r moves its MixColumns column into row r.
				for (int c = 0; c < 4; c++)
					T[c] = ForwardTable[S[c] & 0xff] ^ RotateLeft(ForwardTable[(S[(c + 1) & 3] >> 8) & 0xff], 8) ^
						RotateLeft(ForwardTable[(S[(c + 2) & 3] >> 16) & 0xff], 16) ^ RotateLeft(ForwardTable[S[(c + 3) & 3] >> 24], 24) ^
						ExpandedKey[r * 4 + c];
				uint[] Swap = S;
				S = T;
				T = Swap;
			}
			// OutBuf is always a new array of TAESBufferSize bytes, never the caller's.
			OutBuf = new byte[TAESBufferSize];
			for (int c = 0; c < 4; c++)
			{
				// Final round: S-box bytes only, with the same ShiftRows indexing and the last
				// round key at Rounds*4.
				uint W = (LastForwardTable[S[c] & 0xff] | LastForwardTable[(S[(c + 1) & 3] >> 8) & 0xff] << 8 |
					LastForwardTable[(S[(c + 2) & 3] >> 16) & 0xff] << 16 | LastForwardTable[S[(c + 3) & 3] >> 24] << 24) ^
					ExpandedKey[Rounds * 4 + c];
				for (int b = 0; b < 4; b++)
					OutBuf[c * 4 + b] = (byte)(W >> (8 * b));
			}
		}

		public static void Encrypt128(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			// Ten rounds read key words 0 to 43, so the expanded key needs (10+1)*4 = 44 words.
			Encrypt(InBuf, ExpandedKey, 10, out OutBuf);
		}

		public static void Encrypt192(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			Encrypt(InBuf, ExpandedKey, 12, out OutBuf);
		}

		public static void Encrypt256(byte[] InBuf, uint[] ExpandedKey, out byte[] OutBuf)
		{
			Encrypt(InBuf, ExpandedKey, 14, out OutBuf);
		}

		internal static void CorrectAESContext128(ref TAESContext128 Context)
		{
			if (Context.Vector == null)
				Context.Vector = new byte[TAESBufferSize];
			if (Context.Tail == null)
				Context.Tail = new byte[TAESBufferSize];
		}

		internal static void CorrectAESContext192(ref TAESContext192 Context)
		{
			if (Context.Vector == null)
				Context.Vector = new byte[TAESBufferSize];
			if (Context.Tail == null)
				Context.Tail = new byte[TAESBufferSize];
		}

		internal static void CorrectAESContext256(ref TAESContext256 Context)
		{
			if (Context.Vector == null)
				Context.Vector = new byte[TAESBufferSize];
			if (Context.Tail == null)
				Context.Tail = new byte[TAESBufferSize];
		}
	}
}
