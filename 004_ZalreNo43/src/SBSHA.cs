/*
 * Implements streaming SHA-1: InitializeSHA1 resets a context, HashSHA1 feeds bytes through it in
 * 64-byte blocks passed to BlockSHA1, and InternalSHA1 runs the 80-step compression over a word
 * schedule. The context's Buffer carries a partial block between calls, with BufSize giving its
 * fill and Size the byte total.
 */
using System;
using SBUtils;
namespace SBSHA
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public partial class __Global
	{
		///<summary>'******************** * SHA-1 * ********************'</summary>
		
		public static void  InitializeSHA1(ref TSHA1Context Context)
		{
			Context.Size = 0;
			// A buffer that is already 64 bytes is reused but zeroed, so no bytes from an earlier
			// message remain.
			if (((Context.Buffer == null) ? 0 : Context.Buffer.Length) != 64)
				Context.Buffer = new byte[64];
			else
				SBUtils.__Global.ZeroMemory(Context.Buffer, 0, (Context.Buffer == null) ? 0 : Context.Buffer.Length);
			Context.BufSize = 0;
			
			Context.A = SBUtils.__Global.GetC1();
			Context.B = 0xEFCDAB89;
			Context.C = 0x98BADCFE;
			Context.D = 0x10325476;
			Context.E = SBUtils.__Global.GetC2();
		}

		public static void  HashSHA1(ref TSHA1Context Context, byte[] Chunk, uint Size)
		{
			uint L, P;
			byte[] TempBlock;

			P = 0;
			// Empty input returns before Size changes, so the context stays as it was.
			if (Size == 0)
				return ;
			Context.Size += (int) Size;
			if (Context.BufSize != 0)
			{
				// Example: BufSize 60 and Size 70 give L 4; those bytes complete the block, one
				// full block is then hashed from offset 4, and the last 2 bytes go to the buffer
				// start.
				L = 64 - Context.BufSize;
				if (L > Size)
				{
					SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int) Context.BufSize, (int) Size);
					Context.BufSize += Size;
					return ;
				}
				else
				{
					SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int) Context.BufSize, (int) L);
					P += L;
					Size -= L;
					BlockSHA1(Context.Buffer, ref Context);
					Context.BufSize = 0;
				}
			}

			L = 0;
			while (Size >= 64)
			{
				TempBlock = new byte[64];
				SBUtils.__Global.Move(Chunk, (int) (P + L), TempBlock, 0, 64);
				SBSHA.__Global.BlockSHA1(TempBlock, ref Context);
				L += 64;
				Size -= 64;
			}

			if (Size != 0)
			{
				SBUtils.__Global.Move(Chunk, (int) (P + L), Context.Buffer, 0, (int) Size);
				Context.BufSize = Size;
			}
			
		}

		public static void  HashSHA1(ref TSHA1Context Context, byte[] Chunk)
		{
			HashSHA1(ref Context, Chunk, (uint)((Chunk == null) ? 0 : Chunk.Length));
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer)
		{
			return HashSHA1(Buffer, (uint)((Buffer == null) ? 0 : Buffer.Length));
		}

		/// <summary>
		/// Chunk needs at least 80 words, one per step. The ref arguments serve as the round
		/// registers; their entry values are saved in a to e and added back at the end. Steps 0–19
		/// use the choose function, 40–59 majority, and 20–39 and 60–79 parity, each range with its
		/// own constant.
		/// </summary>
		public static void  InternalSHA1(uint[] Chunk, ref uint A, ref uint B, ref uint C, ref uint D, ref uint E)
		{
			uint a, b, c, d, e;
			int t;
			uint w;

			a = A;
			b = B;
			c = C;
			d = D;
			e = E;
			
			for (t = 0; t <= 79; t++)
			{
				w = (A << 5 | A >> 27) + E + Chunk[t];

				if (t >= 0 && t <= 19)
				{
					w = w + ((B & C) | ((~ B) & D)) + 0x5A827999;
				}
				else
					if (t >= 20 && t <= 39)
					{
						w = w + (B ^ C ^ D) + 0x6ED9EBA1;
						
					}
					else
						if (t >= 40 && t <= 59)
						{
							w = w + ((B & C) | (B & D) | (C & D)) + 0x8F1BBCDC;
						}
						else
							if (t >= 60 && t <= 79)
							{
								w = w + (B ^ C ^ D) + 0xCA62C1D6;
							}

				E = D;
				D = C;
				C = B << 30 | B >> 2;
				B = A;
				A = w;
			}

			A += a;
			B += b;
			C += c;
			D += d;
			E += e;
		}
	}
}
