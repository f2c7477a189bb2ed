/*
 * Holds one keyed-hash context; Initialize allocates the key buffers (iKey 64, oKey 80 bytes) and
 * a 64-byte block buffer.
 */
using System;
using SBUtils;
namespace SBHMAC
{
	public struct TMACMD5Context
	{
		public byte[] NKey;
		public byte[] iKey;
		public byte[] oKey;
		public uint Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public void  Initialize()
		{
			NKey = new byte[64];
			iKey = new byte[64];
			oKey = new byte[80];
			Buffer = new byte[64];
		}
	}
}
