using System.Runtime.InteropServices;
using SBUtils;

namespace SBZCommonUnit
{
	[StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Ansi)] 
	public struct static_tree_desc_s
	{
	  public ct_data_s[] static_tree; /* static tree or NULL */
	  public int[] extra_bits; /* extra bits for each code or NULL */
	  public int extra_base; /* base index for extra_bits */
	  public int elems; /* max number of elements in the tree */
	  public int max_length; /* max bit length for the codes */
	}

	public delegate byte[] alloc_func(byte[] AppData, int Items, int Size);
	public delegate void free_func(byte[] AppData, byte[] Block);

	public class TZStreamRec
	{
		public byte[] next_in; /* next input byte */
		public uint next_in_index;
		public int avail_in; /* number of bytes available at next_in */
		public int total_in; /* total nb of input bytes read so far */
		public byte[] next_out; /* next output byte should be put there */
		public uint next_out_index;
		public int avail_out; /* remaining free space at next_out */
		public int total_out; /* total nb of bytes output so far */
		public string msg; /* last error message, NULL if no error */
		public object @internal; /* not visible by applications */
		public alloc_func zalloc; /* used to allocate the internal state */
		public free_func zfree; /* used to free the internal state */
		public byte[] AppData; /* private data object passed to zalloc and zfree */
		public int data_type; /* best guess about the data type: binary or text */
		public uint adler; /* adler32 value of the uncompressed data */
	}

}
