/*
 * Running SHA-1 state; Initialize only allocates the 64-byte buffer and leaves the counters as
 * they are.
 */
using System;
using SBUtils;
namespace SBSHA
{
	public struct TSHA1Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;
		public void  Initialize()
		{
			Buffer = new byte[64];
		}
	}
}
