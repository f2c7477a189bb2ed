// WinCryptZlibSocketDeclarations.cs
// The WinCrypt structures, the zlib stream and state records and the socket error and event.

using System;
using System.Runtime.InteropServices;

namespace SBWinCrypt
{
	/// <summary>
	/// C# structs are laid out sequentially by default, so the fields must keep the native order;
	/// reordering them breaks marshalling. cbData is the byte count of the buffer at pbData.
	/// </summary>
	public struct CRYPTOAPI_BLOB
	{
		public uint cbData;
		public IntPtr pbData;
	}

	public struct _CRYPT_ATTRIBUTE
	{
		public string pszObjId;
		public uint cValue;
		public IntPtr rgValue;
	}

	public struct _PROV_ENUMALGS
	{
		public uint aiAlgid;
		public uint dwBitLen;
		public uint dwNameLen;
		public string szName;
	}

	public struct _CRYPT_OID_FUNC_ENTRY
	{
		public string pszOID;
		public IntPtr pvFuncAddr;
	}

	public struct _CRYPT_KEY_PROV_INFO
	{
		public string pwszContainerName;
		public string pwszProvName;
		public uint dwProvType;
		public uint dwFlags;
		public uint cProvParam;
		public IntPtr rgProvParam;
		public uint dwKeySpec;
	}

	/// <summary>
	/// Returning false from the callback ends the system-store enumeration.
	/// </summary>
	public delegate bool PFN_CERT_ENUM_SYSTEM_STORE(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg);
}

namespace SBZCommonUnit
{
	/// <summary>
	/// Should return a block of at least Items * Size bytes; Items 4 and Size 2 need 8.
	/// </summary>
	public delegate byte[] alloc_func(byte[] AppData, int Items, int Size);
	public delegate void free_func(byte[] AppData, byte[] Block);

	public class TZStreamRec
	{
		public byte[] next_in;
		/// <summary>
		/// Each array and index pair takes the place of a C pointer: input starts at
		/// next_in[next_in_index] and output at next_out[next_out_index].
		/// </summary>
		public uint next_in_index;
		public int avail_in;
		public int total_in;
		public byte[] next_out;
		public uint next_out_index;
		public int avail_out;
		public int total_out;
		public string msg;
		public object @internal;
		public alloc_func zalloc;
		public free_func zfree;
		public byte[] AppData;
		public int data_type;
		public uint adler;
	}
}

namespace SBZUncompressUnit
{
	public enum inflate_mode
	{
		/// <summary>
		/// Members are numbered from 0 in this order, so inserting one shifts every later value.
		/// </summary>
		HEAD, DICTID, DICT, TYPEB, TYPEDO, STORED, COPY, TABLE, LENLENS, CODELENS, LEN, LENEXT, DIST, DISTEXT, MATCH, LIT, CHECK, DONE, BAD, MEM
	}

	public class inflate_state_s
	{
		public inflate_mode mode;
		public int last, wrap, havedict;
		public uint dmax, check, total, wbits, wsize, whave, Write, hold, bits, Length, offset, extra;
		public uint lenbits, distbits, ncode, nlen, ndist, have, distcodeoffset;
		public byte[] window;
		public code[] lencode, distcode, codes;
		public int next;
		public short[] lens, work;
	}
}

namespace SBZCompressUnit
{
	/// <summary>
	/// Deflate stream state (deflate.h); only what deflateInit2_ sets up
	/// </summary>
	public class internal_state_s
	{
		public SBZCommonUnit.TZStreamRec strm; /* pointer back to this zlib stream */
		public int status; /* as the name implies */
		public byte[] pending_buf; /* output still pending */
		public int pending; /* nb of bytes in the pending buffer */
		public int wrap; /* bit 0 true for zlib, bit 1 true for gzip */
		public int last_flush; /* value of flush param for previous deflate call */
		/// <summary>
		/// w_size is 1 &lt;&lt; w_bits and w_mask is w_size - 1, so 15 bits gives 32768 and 32767.
		/// </summary>
		public int w_size, w_bits, w_mask; /* LZ77 window size, log2, mask */
		public byte[] window; /* sliding window */
		public ushort[] prev; /* link to older string with same hash index */
		public ushort[] head; /* heads of the hash chains or NIL */
		public int hash_size, hash_bits, hash_mask, hash_shift;
		public int lit_bufsize; /* size of match buffer for literals/lengths */
		public int level; /* compression level (1..9) */
		public int strategy; /* favor or force Huffman coding */
		public byte method; /* STORED (for zip only) or DEFLATED */
	}

	public delegate int compress_func(internal_state_s s, int flush);
}

namespace SBSocket
{
	public class EElSocketError : Exception
	{
		public EElSocketError(string Message) : base(Message)
		{
		}
	}

	public delegate void TElSocketSecondaryEvent(object Sender, TElSocket SecondarySocket, int SecSection, ref bool ShouldBreak);
}
