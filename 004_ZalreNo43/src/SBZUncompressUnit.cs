using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBZUncompressUnit
{
	public struct code
	{
		public byte op;
		public byte bits;
		public ushort val;
		
		public code(byte aOP, byte aBits, ushort aVal)
		{
			op = aOP;
			bits = aBits;
			val = aVal;
		}
	}

	public enum inflate_mode
	{
		HEAD, DICTID, DICT, TYPEB, TYPEDO, STORED, COPY, TABLE, LENLENS, CODELENS,
		LEN, LENEXT, DIST, DISTEXT, MATCH, LIT, CHECK, DONE, BAD, MEM
	}

	public enum codetype
	{
		CODES, LENS, DISTS
	}

	public class inflate_state_s
	{
		public inflate_mode mode; /* current inflate mode */
		public int last; /* true if processing last block */
		public int wrap; /* bit 0 true for zlib, bit 1 true for gzip */
		public int havedict; /* true if dictionary provided */
		public uint dmax; /* zlib header max distance */
		public uint check; /* protected copy of check value */
		public uint total; /* protected copy of output count */
		public uint wbits; /* log base 2 of requested window size */
		public uint wsize; /* window size or zero if not using window */
		public uint whave; /* valid bytes in the window */
		public uint Write; /* window write index */
		public byte[] window; /* allocated sliding window, if needed */
		public uint hold; /* input bit accumulator */
		public uint bits; /* number of bits in "in" */
		public uint Length; /* literal or length of data to copy */
		public uint offset; /* distance back to copy string from */
		public uint extra; /* extra bits needed */
		public code[] lencode; /* starting table for length/literal codes */
		public code[] distcode; /* starting table for distance codes */
		public uint distcodeoffset;
		public uint lenbits; /* index bits for lencode */
		public uint distbits; /* index bits for distcode */
		public uint ncode; /* number of code length code lengths */
		public uint nlen; /* number of length code lengths */
		public uint ndist; /* number of distance code lengths */
		public uint have; /* number of code lengths in lens[] */
		public int next; /* next available space in codes[] */
		public short[] lens; /* temporary storage for code lengths */
		public short[] work; /* work area for code table building */
		public code[] codes; /* space for code tables */
	}
}
