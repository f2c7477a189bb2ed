/*
 * Describes one Huffman tree in the zlib deflate layout: dynamic nodes, the largest code, and a
 * static descriptor.
 */
using System.Windows.Forms;
using SBUtils;

namespace SBZCommonUnit
{
	public struct tree_desc_s
	{
		public ct_data_s[] dyn_tree;
		public int max_code;
		public static_tree_desc_s stat_desc;
	}
}
