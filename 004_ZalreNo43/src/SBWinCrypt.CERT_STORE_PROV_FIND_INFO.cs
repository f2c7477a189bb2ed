/*
 * Mirrors the Windows CryptoAPI find-info structure; pvFindPara points to search data that depends
 * on the find type.
 */
using System;
using System.Windows.Forms;

namespace SBWinCrypt
{
	public struct CERT_STORE_PROV_FIND_INFO
	{
		public uint cbSize;
		public uint dwMsgAndCertEncodingType;
		public uint dwFindFlags;
		public uint dwFindType;
		public IntPtr pvFindPara;
	}
}
