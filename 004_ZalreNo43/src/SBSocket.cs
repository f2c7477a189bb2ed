using System.Runtime.InteropServices;


namespace SBSocket
{
	/// <summary>
	/// Implements namespace-level routines
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)] 
	public class __Global
	{	
		// Socket states
		/// <summary>
		/// Defined state 'Not A Socket'.
		/// </summary>
		public const int issNotASocket = 0;
		/// <summary>
		/// Defined state 'Initializing'.
		/// </summary>
		public const int issInitializing = 1;
		/// <summary>
		/// Defined state 'Initialized'.
		/// </summary>
		public const int issInitialized = 2;
		/// <summary>
		/// Defined state 'Bound'.
		/// </summary>
		public const int issBound = 3;
		/// <summary>
		/// Defined state 'Connected'.
		/// </summary>
		public const int issConnected = 4;
		/// <summary>
		/// Defined state 'Listening'.
		/// </summary>
		public const int issListening = 5;
		/// <summary>
		/// Defined state 'Connecting'.
		/// </summary>
		public const int issConnecting = 6;
		
		// Socket types
		/// <summary>
		/// Defined type 'Streaming'.
		/// </summary>
		public const int istStream = 0;
		/// <summary>
		///  Defined type 'Datagram'.
		/// </summary>
		public const int istDatagram = 1;
		
		// External layer types
		/// <summary>
		/// Defined layer 'Socks v4'.
		/// </summary>
		public const int elSocks4 = 0;
		/// <summary>
		/// Defined layer 'Socks v5'.
		/// </summary>
		public const int elSocks5 = 1;
		
		// SOCKS authentication constants
		/// <summary>
		/// Defined value 'No authentication'.
		/// </summary>
		public const int saNoAuthentication = 0;
		/// <summary>
		/// Defined value 'Username and password'.
		/// </summary>
		public const int saUsercode = 1;
		
		// Web Proxy authentication constants
		/// <summary>
		/// Defined value 'No authentication'.
		/// </summary>
		public const int wtaNoAuthentication = 0;
		/// <summary>
		/// Defined value 'Has to authenticate'.
		/// </summary>
		public const int wtaRequiresAuthentication = 1;
		
		// Shutdown options
		/// <summary>
		/// Stop receiving.
		/// </summary>
		public const int SD_RECEIVE = 0X00000000;
		/// <summary>
		/// Stop sending.
		/// </summary>
		public const int SD_SEND = 0X00000001;
		/// <summary>
		/// Stop receiving and sending
		/// </summary>
		public const int SD_BOTH = 0X00000002;
		
		// Default socket parameters
		internal const int DEF_BUFFER_SIZE = 16384;
					
		// Socket API
		internal const int SOCKET_ERROR = (- 1);
		/// <summary>
		/// A const of type object can only be null, so an invalid socket is a null reference.
		/// </summary>
		internal const object INVALID_SOCKET = null;
		
		// Microsoft-specific error codes
		internal const int WSAETIMEDOUT = 10060;
		/// <summary>
		/// In Winsock, WSAEWOULDBLOCK and WSAEINPROGRESS mean a non-blocking call has not finished
		/// yet, not that it failed.
		/// </summary>
		internal const int WSAEWOULDBLOCK = 10035;
		internal const int WSAEISCONN = 10056;
		internal const int WSAEINPROGRESS = 10036;
		
		/// <summary>
		/// This is static, so it is shared by every socket and thread in the process. It starts at
		/// 0.
		/// </summary>
		internal static int LastNetError = 0;
	}
}
