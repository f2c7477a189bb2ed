/*
 * Holds only cbSize, the CryptoAPI structure's size in bytes.
 */
using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBWinCrypt
{
	public struct _CERT_SYSTEM_STORE_INFO
	{
		public uint cbSize;
	}
}
