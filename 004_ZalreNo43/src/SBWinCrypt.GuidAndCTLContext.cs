/*
 * Declares managed forms of the Windows GUID and certificate trust list context structures, using
 * IntPtr for native pointers and handles and uint for byte counts.
 */
using System;
using SBSSLUtils;
using SBUtils;

namespace SBWinCrypt
{
	public struct _GUID
	{
		public uint Data1;
		public ushort Data2;
		public ushort Data3;
		public byte[] Data4;
	}

    public struct CTL_CONTEXT
    {
        public uint dwMsgAndCertEncodingType;
        public IntPtr pbCtlEncoded;
        public uint cbCtlEncoded;
        public CTL_INFO pCtlInfo;
        public IntPtr hCertStore;
        public IntPtr hCryptMsg;
        public IntPtr pbCtlContent;
        public uint cbCtlContent;
    }
}
