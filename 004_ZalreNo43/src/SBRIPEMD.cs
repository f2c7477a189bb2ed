/*
 * Computes RIPEMD-160 digests. InitializeRMD160 sets the five chaining values and clears the
 * counters, HashRMD160 feeds bytes into a 16-word buffer and compresses each full 64-byte block
 * with HashBlockRMD160, and FinalizeRMD160 pads, appends the bit length and returns the chaining
 * values as the digest. The one-shot overloads run all three steps on a fresh context; string
 * input first goes through BytesOfString.
 */
using System;
using SBUtils;
namespace SBRIPEMD
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public partial class __Global
	{
		internal const int RMD_BLOCKSIZE = 64;

		public static void  InitializeRMD160(ref TRMD160Context Context)
		{
			// An existing 16-word buffer is kept as it is; BufSize 0 marks it empty.
			if (((Context.Buffer == null) ? 0 : Context.Buffer.Length) != 16)
				Context.Buffer = new uint[16];
			Context.BufSize = 0;
			Context.MessageSizeLo = 0;
			Context.MessageSizeHi = 0;
			Context.h1 = 0x67452301;
			Context.h2 = 0xEFCDAB89;
			Context.h3 = 0x98BADCFE;
			Context.h4 = 0x10325476;
			Context.h5 = 0xC3D2E1F0;
		}

		public static void  HashRMD160(ref TRMD160Context Context, byte[] Chunk, uint Size)
		{
			int P;
			
			P = 0;
			// Loops while buffered plus remaining bytes fill a 64-byte block; each pass tops the
			// buffer up, hashes it and advances P by the bytes taken. Example: BufSize 20, Size
			// 100 copies 44 bytes and sets P to 44; 56 remain, so the loop ends.
			while (!((Size - P + Context.BufSize) < RMD_BLOCKSIZE))
			{
				Buffer.BlockCopy(Chunk, P, Context.Buffer, (int) Context.BufSize, (int) (RMD_BLOCKSIZE - Context.BufSize));
				HashBlockRMD160(ref Context, ref Context.Buffer);
				Context.MessageSizeLo += RMD_BLOCKSIZE;
				// MessageSizeLo counts bytes; a wrap past 2^32 carries into MessageSizeHi.
				if (Context.MessageSizeLo < RMD_BLOCKSIZE)
					Context.MessageSizeHi++;
				P = P + RMD_BLOCKSIZE - (int) Context.BufSize;
				Context.BufSize = 0;
			}

			// Leftover bytes go after any buffered ones and wait for the next call or for
			// finalization.
			if (P < Size)
			{
				Buffer.BlockCopy(Chunk, P, Context.Buffer, (int) Context.BufSize, (int) Size - P);
				Context.BufSize = (uint) (Context.BufSize + Size - P);
			}
		}

		public static void  HashRMD160(ref TRMD160Context Context, byte[] Chunk)
		{
			HashRMD160(ref Context, Chunk, (uint)(Chunk == null ? 0 : Chunk.Length));
		}

		public static TMessageDigest160 HashRMD160(byte[] Buffer, uint Size)
		{
			TRMD160Context Context = new TRMD160Context();
			InitializeRMD160(ref Context);
			HashRMD160(ref Context, Buffer, Size);
			return FinalizeRMD160(ref Context);
		}

		public static TMessageDigest160 HashRMD160(byte[] Buffer)
		{
			return HashRMD160(Buffer, (uint)((Buffer == null) ? 0 : Buffer.Length));
		}
		
		public static TMessageDigest160 HashRMD160(string Buffer)
		{
			return HashRMD160(SBUtils.__Global.BytesOfString(Buffer));
		}

		public static TMessageDigest160 FinalizeRMD160(ref TRMD160Context Context)
		{
			byte[] TempBuf;

			// Adds the buffered bytes to the total, with the same carry into the high word.
			Context.MessageSizeLo += Context.BufSize;
			if (Context.MessageSizeLo < Context.BufSize)
				Context.MessageSizeHi++;

			// Zeroes the buffer from BufSize to its end, then puts the 0x80 marker byte right
			// after the data.
			TempBuf = new byte[RMD_BLOCKSIZE - Context.BufSize];
			Buffer.BlockCopy(TempBuf, 0, Context.Buffer, (int) Context.BufSize, (int) (RMD_BLOCKSIZE - Context.BufSize));
			if (TempBuf.Length < 1)
				TempBuf = new byte[1]; 
			TempBuf[0] = 0x80;
			Buffer.BlockCopy(TempBuf, 0, Context.Buffer, (int) Context.BufSize, 1);

			// From byte 56 on there is no room for the 8-byte length, so this block is hashed and
			// an all-zero block follows.
			if (Context.BufSize >= 56)
			{
				HashBlockRMD160(ref Context, ref Context.Buffer);
				SBUtils.__Global.FillChar(Context.Buffer, (Context.Buffer == null) ? 0 : Context.Buffer.Length, 0, 0);
			}

			// Words 14 and 15 hold the message length in bits, the byte count times eight split
			// across both words. Example: 138 bytes puts 1104 in word 14 and 0 in word 15.
			Context.Buffer[14] = Context.MessageSizeLo << 3;
			Context.Buffer[15] = Context.MessageSizeLo >> 29 | Context.MessageSizeHi << 3;

			HashBlockRMD160(ref Context, ref Context.Buffer);

			TMessageDigest160 result = new TMessageDigest160();
			result.A = Context.h1;
			result.B = Context.h2;
			result.C = Context.h3;
			result.D = Context.h4;
			result.E = Context.h5;

			return result;
		}

		/// <summary>
		/// Runs two separate lines of five 16-step rounds over the same 16 words: the left line
		/// uses RMD_r, RMD_s and RMD_K, the right line RMD_rd, RMD_sd and RMD_Kd, with a different
		/// boolean function per round. Each step rotates the sum left, adds the fifth register and
		/// rotates the third by 10.
		/// </summary>
		internal static void  HashBlockRMD160(ref TRMD160Context Context, ref uint[] Chunk)
		{
			uint a, aa, b, bb, c, cc, d, dd, e, ee, tmp;
			uint i;

			a = Context.h1;
			aa = Context.h1;
			b = Context.h2;
			bb = Context.h2;
			c = Context.h3;
			cc = Context.h3;
			d = Context.h4;
			dd = Context.h4;
			e = Context.h5;
			ee = Context.h5;

			for (i = 0; i <= 15; i++)
			{
				tmp = a + (b ^ c ^ d) + Chunk[RMD_r[i]] + RMD_K[0];
				tmp = (tmp << RMD_s[i] | tmp >> (32 - RMD_s[i])) + e;
				a = e;
				e = d;
				d = c << 10 | c >> 22;
				c = b;
				b = tmp;

				tmp = aa + (bb ^ (cc | ~ dd)) + Chunk[RMD_rd[i]] + RMD_Kd[0];
				tmp = (tmp << RMD_sd[i] | tmp >> (32 - RMD_sd[i])) + ee;
				aa = ee;
				ee = dd;
				dd = cc << 10 | cc >> 22;
				cc = bb;
				bb = tmp;
			}

			for (i = 16; i <= 31; i++)
			{
				tmp = a + ((b & c) | (~ b & d)) + Chunk[RMD_r[i]] + RMD_K[1];
				tmp = (tmp << RMD_s[i] | tmp >> (32 - RMD_s[i])) + e;
				a = e;
				e = d;
				d = c << 10 | c >> 22;
				c = b;
				b = tmp;

				tmp = aa + ((bb & dd) | (cc & ~ dd)) + Chunk[RMD_rd[i]] + RMD_Kd[1];
				tmp = (tmp << RMD_sd[i] | tmp >> (32 - RMD_sd[i])) + ee;
				aa = ee;
				ee = dd;
				dd = cc << 10 | cc >> 22;
				cc = bb;
				bb = tmp;
			}

			for (i = 32; i <= 47; i++)
			{
				tmp = a + ((b | ~ c) ^ d) + Chunk[RMD_r[i]] + RMD_K[2];
				tmp = (tmp << RMD_s[i] | tmp >> (32 - RMD_s[i])) + e;
				a = e;
				e = d;
				d = c << 10 | c >> 22;
				c = b;
				b = tmp;

				tmp = aa + ((bb | ~ cc) ^ dd) + Chunk[RMD_rd[i]] + RMD_Kd[2];
				tmp = (tmp << RMD_sd[i] | tmp >> (32 - RMD_sd[i])) + ee;
				aa = ee;
				ee = dd;
				dd = cc << 10 | cc >> 22;
				cc = bb;
				bb = tmp;
			}

			for (i = 48; i <= 63; i++)
			{
				tmp = a + ((b & d) | (c & ~ d)) + Chunk[RMD_r[i]] + RMD_K[3];
				tmp = (tmp << RMD_s[i] | tmp >> (32 - RMD_s[i])) + e;
				a = e;
				e = d;
				d = c << 10 | c >> 22;
				c = b;
				b = tmp;

				tmp = aa + ((bb & cc) | (~ bb & dd)) + Chunk[RMD_rd[i]] + RMD_Kd[3];
				tmp = (tmp << RMD_sd[i] | tmp >> (32 - RMD_sd[i])) + ee;
				aa = ee;
				ee = dd;
				dd = cc << 10 | cc >> 22;
				cc = bb;
				bb = tmp;
			}

			for (i = 64; i <= 79; i++)
			{
				tmp = a + (b ^ (c | ~ d)) + Chunk[RMD_r[i]] + RMD_K[4];
				tmp = (tmp << RMD_s[i] | tmp >> (32 - RMD_s[i])) + e;
				a = e;
				e = d;
				d = c << 10 | c >> 22;
				c = b;
				b = tmp;

				tmp = aa + (bb ^ (cc ^ dd)) + Chunk[RMD_rd[i]] + RMD_Kd[4];
				tmp = (tmp << RMD_sd[i] | tmp >> (32 - RMD_sd[i])) + ee;
				aa = ee;
				ee = dd;
				dd = cc << 10 | cc >> 22;
				cc = bb;
				bb = tmp;
			}

			// Each new chaining value joins the old next value with one left and one right
			// register; the new h1 waits in tmp until last because h5's update still needs the old
			// h1.
			tmp = Context.h2 + c + dd;
			Context.h2 = Context.h3 + d + ee;
			Context.h3 = Context.h4 + e + aa;
			Context.h4 = Context.h5 + a + bb;
			Context.h5 = Context.h1 + b + cc;
			Context.h1 = tmp;
		}
	}
}
