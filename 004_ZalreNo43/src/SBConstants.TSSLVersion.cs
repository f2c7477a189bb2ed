/*
 * Holds a version as two bytes: Major and Minor.
 */
using System.Windows.Forms;
namespace SBConstants
{
	public struct TSSLVersion
	{
		public byte Major;
		public byte Minor;
	}
}
