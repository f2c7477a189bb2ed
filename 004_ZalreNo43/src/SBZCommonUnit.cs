using System.Runtime.InteropServices;
using SBUtils;

namespace SBZCommonUnit
{
	/// <summary>
	/// Describes one fixed Huffman tree for deflate, using the field layout of zlib's
	/// static_tree_desc.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Ansi)] 
	public struct static_tree_desc_s
	{
	  public ct_data_s[] static_tree; /* static tree or NULL */
	  public int[] extra_bits; /* extra bits for each code or NULL */
	  public int extra_base; /* base index for extra_bits */
	  public int elems; /* max number of elements in the tree */
	  public int max_length; /* max bit length for the codes */
	}

}
