using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBMath
{
	/// <summary>
	/// A struct, so every method takes it by ref to keep updates to I, J and S with the caller.
	/// </summary>
	public struct TRC4RandomContext
	{
		public byte[] S;
		public int I, J;
		public bool RandomInit;
		
		public void Initialize()
		{
			S = new byte[256];
		}
	}
}
