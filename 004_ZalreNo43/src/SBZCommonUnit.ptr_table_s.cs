/*
 * Pairs two int fields, org_ptr and new_ptr, with no behaviour.
 */
using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBZCommonUnit
{
	public struct ptr_table_s
	{
		public int org_ptr;
		public int new_ptr;
	}
}
