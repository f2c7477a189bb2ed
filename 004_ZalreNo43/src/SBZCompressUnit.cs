using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBZCompressUnit
{
	public struct config_s
	{
		public ushort good_length;
		public ushort max_lazy;
		public ushort nice_length;
		public ushort max_chain;
		public compress_func func;
	}
}
