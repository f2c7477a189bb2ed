/*
 * Sequential-layout class mirroring CryptoAPI CRYPT_DECRYPT_MESSAGE_PARA: size, encoding type,
 * store count and a pointer to store handles.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SBConstants;
namespace SBWinCrypt
{
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
	public class _CRYPT_DECRYPT_MESSAGE_PARA
	{
		public uint cbSize;
		public uint dwMsgAndCertEncodingType;
		public uint cCertStore;
		public IntPtr rghCertStore;
	}
}
