/*
 * Mirrors the CryptoAPI CTL_USAGE layout: a count plus a pointer to that many identifiers.
 */
using System;
using System.Windows.Forms;
using SBWinCrypt;
namespace SBWinCrypt
{
	public struct CTL_USAGE
	{
		public uint cUsageIdentifier;
		public IntPtr rgpszUsageIdentifier;
	}
}
