/*
 * Groups one cipher context's state: key flag, vector, pending tail and expanded key.
 */
using System;
using SBUtils;
namespace SBCamellia
{
	public struct TCamelliaContext
	{
		public bool LongKey;
		public System.Byte[] Vector;
		public System.Byte[] Tail;
		public uint TailLen;
		public TSBCamelliaExpandedKey ExpandedKey;
	}
}
