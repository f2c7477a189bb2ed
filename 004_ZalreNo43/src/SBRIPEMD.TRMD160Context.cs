/*
 * Holds a hash state of a 16-word buffer, five chaining words and a two-word length. Initialize
 * allocates only the buffer.
 */
using System;
using System.Runtime.InteropServices;


namespace SBRIPEMD
{
	[StructLayout(LayoutKind.Sequential)]
	public struct TRMD160Context
	{
		public uint[] Buffer;
		public uint BufSize;
		public uint h1;
		public uint h2;
		public uint h3;
		public uint h4;
		public uint h5;
		public uint MessageSizeLo;
		public uint MessageSizeHi;

		public void Initialize()
		{
			Buffer = new uint[16];
		}
	}
}
