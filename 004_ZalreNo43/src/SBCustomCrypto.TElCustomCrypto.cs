using System.Runtime.InteropServices;


namespace SBCustomCrypto
{
	/// <summary>
	/// Summary description for TElCustomCrypto.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] 
	public class TElCustomCrypto
	{
		/// <summary>
		/// Holds no state, and the constructor does nothing.
		/// </summary>
		public TElCustomCrypto()
		{
			
		}
	}
}
