using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBMath
{
	public struct TRC4Random
	{
		public byte[] S;
		public int I, J;
		
		public void Initialize()
		{
			S = new byte[256];
		}
	}
}
