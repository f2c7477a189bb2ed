/*
 * Wraps a .NET TCP socket in a small state machine (none, initialized, connecting, bound,
 * connected, listening, error) and offers client connect, bind/listen/accept, and send/receive
 * calls that report network failures as return codes. Connect picks one of three routes: a direct
 * connect, a SOCKS 4 or 5 handshake, or an HTTP CONNECT tunnel. Both proxy routes first reach the
 * proxy through AsyncConnect and then exchange handshake messages with SocksSendReceive. Bytes the
 * proxy sends after its reply are pushed back by ReturnData, so the next Receive returns them
 * before reading the socket. Network error codes go to the shared __Global.LastNetError, and calls
 * made in the wrong state throw EElSocketError.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SBUtils;
using SBSocket;


namespace SBSocket
{
	/// <summary>
	/// A single endpoint whose FState gates every operation. Init must run before Address, Port,
	/// Bind or a connect, Bind must run before Listen, and Send or Receive need SST_CONNECTED.
	/// Apart from the caller, the only code in this class that runs on another thread is the
	/// BeginConnect callback, and it writes FState.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSocket : System.IDisposable
	{
		/// <summary>
		/// Values held in FState and exposed through State. Init also uses SST_CONNECTING briefly
		/// while it creates the socket object.
		/// </summary>
		private const int SST_NONE = 0;
		private const int SST_CONNECTING = 1;
		private const int SST_INITIALIZED = 2;
		private const int SST_BOUND = 3;
		private const int SST_CONNECTED = 4;
		private const int SST_LISTENING = 5;
		private const int SST_ERROR = 6;

		/// <summary>
		/// Windows socket error codes that StartAsyncConnect compares with LastNetError. The first
		/// three mean a connect is still pending, and WSAEISCONN means it has already completed.
		/// </summary>
		private const int WSAEWOULDBLOCK = 10035;
		private const int WSAEINPROGRESS = 10036;
		private const int WSAEALREADY = 10037;
		private const int WSAEISCONN = 10056;

		protected System.Net.Sockets.Socket FSocket;
		protected int FState;
		protected string FRemoteAddress;
		protected int FRemotePort;
		protected string FBoundAddress;
		protected int FBoundPort;
		/// <summary>
		/// Pushback buffer: the unread bytes are FBuffer[FBufStart .. FBufLen). Receive drains it
		/// before touching the socket and resets both indices to 0 when it empties. ReturnData puts
		/// proxy leftovers in front of it.
		/// </summary>
		protected byte[] FBuffer;
		protected int FBufStart;
		protected int FBufLen;
		/// <summary>
		/// Set by Close when there is no socket object yet but the state is SST_CONNECTING.
		/// </summary>
		protected bool CloseRequest;
		/// <summary>
		/// Proxy settings that are read only at connect time: SocksConnect reads the Socks fields
		/// and HTTPConnect reads the WebTunnel fields. Changing them after Connect does not affect
		/// the open connection.
		/// </summary>
		protected int FSocksAuthentication;
		protected string FSocksPassword;
		protected int FSocksPort;
		protected bool FSocksResolveAddress;
		protected string FSocksServer;
		protected string FSocksUserCode;
		protected int FSocksVersion;
		protected bool FUseSocks;
		protected bool FUseWebTunneling;
		protected string FWebTunnelAddress;
		protected int FWebTunnelAuthentication;
		protected string FWebTunnelPassword;
		protected int FWebTunnelPort;
		protected string FWebTunnelUserId;

		/// <summary>
		/// Marks the socket connected and copies the local endpoint the OS chose into the bound
		/// address and port, which ListenAddress and ListenPort also return.
		/// </summary>
		protected void FinishAsyncConnect()
		{
			FState = SST_CONNECTED;
			FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
			FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
		}

		/// <summary>
		/// Opens an HTTP CONNECT tunnel. It connects to the web tunnel proxy, asks it for the
		/// original Address:Port, and accepts only an HTTP/1.0 or 1.1 reply with status 200.
		/// Returns 0 on success and -1 otherwise; on failure the finally block closes the proxy
		/// connection.
		/// </summary>
		protected int HTTPConnect(int Timeout)
		{
			int result = 0;
			byte[] Buf = null;
			int BufSize = 0;
			string OldAddress = null;
			ushort OldPort = 0;
			string UserPass = null;
			byte[] EncodedUserPass = null;
			string Req = null;
			byte[] Request = null;
			int RequestLen = 0;
			int Start = 0;
			ASCIIEncoding Ascii = null;
			int WasSent = 0;
			int WasRead = 0;
			byte[] Response = null;
			int Major = 0;
			int Minor = 0;
			int StatusCode = 0;

			// One 1024-byte array serves as both the request buffer and the reply buffer, so the
			// reply overwrites the request.
			BufSize = 1024;
			SBUtils.__Global.SetLength(ref Buf, BufSize);
	
			// From here FRemoteAddress and FRemotePort hold the proxy's endpoint, which
			// AsyncConnect reads. The target endpoint survives only in OldAddress and OldPort, and
			// the fields are not restored afterwards.
			OldAddress = FRemoteAddress;
			OldPort = (ushort)FRemotePort;
			FRemoteAddress = FWebTunnelAddress;
			FRemotePort = FWebTunnelPort;
			
			AsyncConnect(Timeout);
			try
			{
				if (FState != SST_CONNECTED)
				{
					result = -1;
					
					return result;
				}
				Ascii = ((ASCIIEncoding)System.Text.Encoding.ASCII);  
			
				// Basic credentials are sent only when authentication is required and both the
				// user id and the password are non-empty. Otherwise the request carries no
				// Proxy-Authorization header.
				if ((__Global.wtaRequiresAuthentication == FWebTunnelAuthentication) && ((FWebTunnelUserId != null) && ((FWebTunnelUserId.Length > 0) && ((FWebTunnelPassword != null) && (FWebTunnelPassword.Length > 0)))))
				{
					UserPass = string.Format("{0}:{1}", FWebTunnelUserId, FWebTunnelPassword);
					BufSize = 0;
					// EncodedUserPass is passed by reference and then read back as the Base64 text
					// for the header.
					SBUtils.__Global.Base64Encode(Ascii.GetBytes(UserPass), ref EncodedUserPass, ref BufSize, false);
					Req = string.Format("CONNECT {0}:{1} HTTP/1.1\r\nUser-agent: ZalreNo\r\nProxy-Authorization: Basic {2}\r\n\r\n",OldAddress, OldPort.ToString(), Ascii.GetString(EncodedUserPass, 0, EncodedUserPass.Length));
				}
				else
				{
					Req = string.Format("CONNECT {0}:{1} HTTP/1.1\r\nUser-agent: ZalreNo\r\n\r\n",OldAddress, OldPort.ToString());
				}
			
				Request = Ascii.GetBytes(Req);
				 
				RequestLen = (Request != null ? Request.Length : 0);
				 
				// SocksSendReceive sends RequestLen bytes from this buffer and reads at most 1024
				// bytes back into the same array.
				SBUtils.__Global.Move(Request, 0, Buf, 0, RequestLen);
				
				WasSent = 0;
				WasRead = 0;
				if (!SocksSendReceive(Timeout, ref Buf, RequestLen, out WasSent, ref Buf, 1024, out WasRead))
				{
					result = -1;
				}
				
				if (WasSent < 12)
				{
					result = -1;
				}
				
				if ((result == -1))
				{
					return result;
				}
			
				Major = 0;
				Minor = 0;
				StatusCode = 0;
				// These fixed offsets assume a status line like "HTTP/1.1 200 ...": byte 5 is the
				// major version, byte 7 the minor version, and bytes 9 to 11 the status code. A
				// parse failure leaves the values at 0, and the check below then fails.
				try
				{
					Major = short.Parse(Ascii.GetString(Buf, 5, 1));
					Minor = short.Parse(Ascii.GetString(Buf, 7, 1));
					StatusCode = short.Parse(Ascii.GetString(Buf, 9, 3));
				}
				catch
				{
				}
				
				// Accepts version 1.0 or 1.1 with status 200. Minor 0 makes the conditional true,
				// Minor 1 passes the comparison, and any other minor version fails.
				if ((Major == 1) && ((Minor != 0)?(Minor == 1):true) && (StatusCode == 200))
				{
					result = 0;
				}
				else
				{
					result = -1;
				}
				
				if (result == 0)
				{
					SBUtils.__Global.SetLength(ref Response, WasRead);
					SBUtils.__Global.Move(Buf, 0, Response, 0, WasRead);
					
					// Finds the blank line that ends the headers; anything after it is tunnelled
					// data from the target. Example: WasRead 60 with the blank line at 50 gives
					// Start+4 = 54, so six bytes are pushed back for the next Receive. The check
					// limits this to cases where at least two bytes follow.
					Start = SBUtils.__Global.SBPos(SBUtils.__Global.CRLFCRLFByteArray, Response, 0);
					if ((Start >= 0) && (Start < (WasRead - 5)))
					{
						ReturnData(Buf, Start + 4, WasRead - (Start + 4));
					}
					
					result = 0;
				}
			}
			finally
			{
				// Closes the proxy connection only if it was established and the tunnel was
				// refused. A failed AsyncConnect leaves nothing to clean up here.
				if ((FState == SST_CONNECTED) && (result != 0))
				{
					Close(true);
				}
			}
			
			
			return result;
		}

		/// <summary>
		/// Inserts DataLen bytes from Data, starting at Start, in front of any unread buffered
		/// bytes, then sets FBufStart to 0 and FBufLen to the new array length. Example: with
		/// nothing unread and DataLen 6, FBuffer becomes a 6-byte array holding the data, with
		/// FBufStart 0 and FBufLen 6. Because the array takes exactly this size, a later Receive
		/// with a larger DataLen reads straight into the caller's array.
		/// </summary>
		protected void ReturnData(byte[] Data, int Start, int DataLen)
		{
			SBUtils.__Global.SetLength(ref FBuffer, DataLen + (FBufLen - FBufStart));
			SBUtils.__Global.Move(FBuffer, FBufStart, FBuffer, DataLen, (FBufLen - FBufStart));
			SBUtils.__Global.Move(Data, Start, FBuffer, 0, DataLen);
			FBufStart = 0;
			FBufLen = (FBuffer != null ? FBuffer.Length : 0);
			
		}

		/// <summary>
		/// The remote address can change only after Init and before connecting (SST_INITIALIZED or
		/// SST_BOUND). A fresh instance is in SST_NONE, so Init must run first.
		/// </summary>
		protected void SetAddress(string Value)
		{
			if (!((FState == SST_INITIALIZED) | (FState == SST_BOUND)))
			{
				throw new EElSocketError("Wrong socket state");
			}
			FRemoteAddress = Value;
		}

		/// <summary>
		/// Follows the same state rule as SetAddress.
		/// </summary>
		protected void SetPort(int Value)
		{
			if (!((FState == SST_INITIALIZED) | (FState == SST_BOUND)))
			{
				throw new EElSocketError("Wrong socket state");
			}
			FRemotePort = Value;
		}

		/// <summary>
		/// Performs a SOCKS 4 or 5 CONNECT through FSocksServer. It connects to the proxy with
		/// AsyncConnect, exchanges the handshake with SocksSendReceive, and on success pushes any
		/// bytes after the reply back with ReturnData. Returns 0 on success; otherwise it returns
		/// -1 or, for SOCKS 5, the proxy's non-zero reply code, and the finally block closes the
		/// proxy connection. A SocksVersion other than elSocks5 takes the SOCKS 4 path.
		/// </summary>
		protected int SocksConnect(int Timeout)
		{
			int result = -1;
			byte[] Buf = null;
			int BufSize = 0;
			int BufLen = 0;
			byte[] HostName = null;
			string OldAddress = null;
			ushort OldPort = 0;
			int F = 0;
			IPAddress Addr = null;
			ASCIIEncoding Ascii = null;
			int I = 0;
			int Start = 0;

			// The target host name is captured as ASCII before FRemoteAddress is replaced by the
			// proxy address, because the name is needed when the proxy resolves it.
			HostName = (new ASCIIEncoding()).GetBytes(FRemoteAddress);
			OldAddress = FRemoteAddress;
			OldPort = (ushort)FRemotePort;
			FRemoteAddress = FSocksServer;
			FRemotePort = FSocksPort;
			
			// If the connect to the proxy fails, FState is not SST_CONNECTED and the method
			// returns -1 without any handshake.
			AsyncConnect(Timeout);
			Addr = null;
			if (FState == SST_CONNECTED)
			{
				BufSize = 1024;
				SBUtils.__Global.SetLength(ref Buf, BufSize);
			
				Ascii = new ASCIIEncoding();
				
				try
				{
					if (FSocksVersion == __Global.elSocks5)
					{
						// Method-selection greeting: it is 4 bytes when username/password is
						// offered and 3 bytes when only no-authentication is offered.
						BufLen = 4;
						
						if (FSocksAuthentication == __Global.saUsercode)
						{
							SBUtils.__Global.PlaceIntToByteArray(ref Buf, 0, 33554949 /*  $02010105 */ );
						}
						else if (FSocksAuthentication == __Global.saNoAuthentication)
						{
							SBUtils.__Global.PlaceIntToByteArray(ref Buf, 0, 261 /*  $105 */ );
							BufLen = 3;
						}
						
						if (!SocksSendReceive(Timeout, ref Buf, BufLen, out F, ref Buf, 1024, out F))
						{
							return result;
						}
						
						// In SOCKS 5, method byte 255 means the proxy accepted none of the offered
						// methods. Method 2 selects username/password, which needs the
						// subnegotiation below.
						if ((Buf[0] == 5) && (Buf[1] == 255))
						{
							return result;
						}
						
						if ((Buf[0] == 5) && (Buf[1] == 2))
						{
							// Builds the username/password request: version 1, then the user id
							// length and bytes, then the password length and bytes. Example: user
							// "bob" and password "pw" give I = 3, the password length at offset 5,
							// its bytes at 6..7, and BufLen 2 + 3 + 3 = 8.
							I = (FSocksUserCode != null ? FSocksUserCode.Length : 0);
							Buf[0] = 1;
							Buf[1] = (byte) I;
							if (I > 0) {
								SBUtils.__Global.Move(Ascii.GetBytes(FSocksUserCode), 0, Buf, 2, I);
							}

							BufLen = (FSocksPassword != null ? FSocksPassword.Length : 0);
							 
							Buf[0 + I + 2] = (byte) BufLen;
							if (BufLen > 0) {
								 SBUtils.__Global.Move(Ascii.GetBytes(FSocksPassword), 0, Buf, (0 + I + 3), BufLen);
							}
							 
							BufLen = BufLen + I + 3;
							if (!SocksSendReceive(Timeout, ref Buf, BufLen, out F, ref Buf, 1024, out F))
							{
								return result;
							}
							
							// A non-zero status in the subnegotiation reply means the proxy
							// rejected the credentials.
							if (Buf[1] != 0)
							{
								return result;
							}
						}
						
						
						// CONNECT request layout: version 5, command 1, reserved 0, the address
						// type at offset 3, the address from offset 4, then the port in big-endian
						// order. For an IPv4 address, BufLen 8 puts the port at 8..9 and the
						// request is 10 bytes.
						BufLen = 8;
						
						Addr = null;
						try
						{
							Addr = IPAddress.Parse(OldAddress);

						}
						catch (System.FormatException e)
						{
						}
						
						// A name that does not parse as an IP address is handled in one of two
						// ways. Either it is sent as a domain (type 3) for the proxy to resolve,
						// or it is resolved locally to its first address and sent as IPv4 (type
						// 1). Example: an 11-byte name gives length byte 11 at offset 4, the name
						// at 5..15, the port at 16..17, and BufLen 18.
						if (null == Addr)
						{
							if (FSocksResolveAddress)
							{
								BufLen = (HostName != null ? HostName.Length : 0);
								SBUtils.__Global.Move(HostName, 0, Buf, 5, BufLen);
								Buf[4] = (byte) BufLen;
								Buf[2] = 0;
								Buf[3] = 3;
								BufLen = 5 + BufLen;
							}
							else
							{
								try
								{
									// A local lookup failure returns -1, and the finally block
									// closes the proxy connection.
									Addr = Dns.GetHostByName(OldAddress).AddressList[0];
									SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, (uint)Addr.Address);
								}
								catch(Exception ex)
								{
									return result;
								}
								Buf[2] = 0;
								Buf[3] = 1;
							}
						}
						else
						{
							SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, (uint)Addr.Address);
							Buf[2] = 0;
							Buf[3] = 1;
						}
						Buf[0] = 5;
						Buf[1] = 1;
						Buf[0 + BufLen] = (byte) ((OldPort >> 8) & 255);
						Buf[0 + BufLen + 1] = (byte) (OldPort & 255);
						BufLen = BufLen + 2;
						if (!SocksSendReceive(Timeout, ref Buf, BufLen, out F, ref Buf, 1024, out F))
						{
							return result;
						}
						
						// Byte 1 of the reply is the SOCKS 5 reply code and becomes the result. A
						// value of 0 means success; for any other code the finally block closes
						// the connection.
						result = Buf[1];
						// The reply length depends on its address type: 10 bytes for IPv4, 4 + 1 +
						// name length + 2 for a domain, and 22 for IPv6. Bytes received beyond
						// that belong to the tunnelled stream and go to ReturnData. An unknown
						// type returns the reply code unchanged.
						switch (Buf[3])
						{
							case (byte)1:
								Start = 10;
								break;
							case (byte)3:
								Start = 4 + (1 + Buf[4]) + 2;
								break;
							case (byte)4:
								Start = 22;
								break;
							default:
								Start = -1;
								break;
						}

						if (Start == -1)
						{
							return result;
						}
						if (Start < F)
						{
							ReturnData(Buf, Start, F - Start);
						}
					}
					else
					{
						// SOCKS 4 request: version 4, command 1, the port in big-endian order at
						// 2..3, the IPv4 address at 4..7, then the user id and a terminating zero.
						// Example: user id "bob" gives F = 3, bytes 8..10, the zero at 11, and
						// BufLen 12.
						Buf[0] = 4;
						Buf[1] = 1;
						Buf[2] = (byte) ((OldPort >> 8) & 255);
						Buf[3] = (byte) (OldPort & 255);
						
						F = (FSocksUserCode != null ? FSocksUserCode.Length : 0);
						if (F > 0)
						{
							SBUtils.__Global.Move(Ascii.GetBytes(FSocksUserCode), 0, Buf, 8, F);
						}
						
						
						BufLen = F + 8 + 1;
						
						Buf[0 + BufLen - 1] = 0;
						
						Addr = null;
						try
						{
							Addr = IPAddress.Parse(OldAddress);

						}
						catch (System.FormatException e)
						{
						}
						
						// When the proxy resolves the name, a fixed address word goes to offsets
						// 4..7. The host name is then appended after the user id with its own
						// terminating zero, so BufLen grows by the name's length plus 1.
						if (Addr == null)
						{
							if (FSocksResolveAddress)
							{
								F = (HostName != null ? HostName.Length : 0);
								SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, 4278190080 /*  $FF000000 */ );
								
								SBUtils.__Global.Move(HostName, 0, Buf, 0 + BufLen, F);
								BufLen = BufLen + F + 1;
								Buf[0 + BufLen - 1] = 0;
							}
							else
							{
								try
								{
									Addr = Dns.GetHostByName(OldAddress).AddressList[0];
									SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, (uint)Addr.Address);
								}
								catch(Exception ex)
								{
									return result;
								}
							}
						}
						else
						{
							SBUtils.__Global.PlaceIntToByteArray(ref Buf, 4, (uint)Addr.Address);
						}
						
						if (!SocksSendReceive(Timeout, ref Buf, BufLen, out F, ref Buf, 1024, out F))
						{
							return result;
						}
						
						// Reply byte 1 equal to 90 is the SOCKS 4 grant. The reply header is 8
						// bytes, and anything beyond it is pushed back as stream data.
						if (Buf[1] == 90)
						{
							result = 0;
						}
						else
						{
							return result;
						}
						if ((result == 0) && (F > 8))
						{
							ReturnData(Buf, 8, F - 8);
						}
					}
				}
				finally
				{
					// Runs on every return after the proxy connect, including the early ones that
					// leave result at -1, so a failed handshake never leaves a connected socket
					// behind.
					if ((result != 0) && (FState == SST_CONNECTED))
					{
						Close(false);
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Because this goes through the UseWebTunneling property, turning SOCKS on turns web
		/// tunnelling off. Connect checks SOCKS first.
		/// </summary>
		protected void SetUseSocks(bool Value)
		{
			FUseSocks = Value;
			if (Value)
			{
				UseWebTunneling = false;
			}
		}

		/// <summary>
		/// Mirrors SetUseSocks: enabling tunnelling clears UseSocks, so these setters keep at most
		/// one proxy mode on.
		/// </summary>
		protected void SetUseWebTunneling(bool Value)
		{
			FUseWebTunneling = Value;
			if (Value)
			{
				UseSocks = false;
			}
		}

		/// <summary>
		/// Performs one request/reply exchange. It waits until the socket is writable and sends
		/// once, then waits until it is readable and receives once into readBuf through Receive,
		/// which serves buffered bytes first. Both waits share one deadline measured from
		/// StartTick; Timeout is in milliseconds and 0 waits indefinitely. Returns false on
		/// timeout, on a poll error, or on a non-zero Send/Receive status; wasSent and wasRead
		/// carry the counts those calls report.
		/// </summary>
		protected bool SocksSendReceive(int Timeout, ref byte[] sendBuf, int sendBufSize, out int wasSent, ref byte[] readBuf, int readBufSize, out int wasRead)
		{
			bool result = false;
			int Elapsed = 0;
			int StartTick = 0;
			int WaitTime = 0;
			int OK = 0;

			wasSent = 0;
			wasRead = 0;
			
			StartTick = (int)SBUtils.__Global.GetTickCount();
			while (true)
			{
				Elapsed = (int)SBUtils.__Global.TickDiff(StartTick, SBUtils.__Global.GetTickCount());
				
				if ((Timeout > 0) && (Elapsed >= Timeout))
				{
					result = false;
					
					return result;
				}
				
				if (Timeout == 0)
				{
					WaitTime = -1;
				}
				else
				{
					// Poll takes microseconds, so the remaining milliseconds are scaled. Example:
					// Timeout 5000 with 1200 elapsed waits up to 3,800,000 µs. If Poll returns
					// false, the loop runs again and rechecks the deadline.
					WaitTime = (Timeout - Elapsed) * 1000;
				}
				
				OK = -1;
				try
				{
					if (FSocket.Poll(WaitTime, SelectMode.SelectWrite))
					{
						OK = 1;
					}
					else
					{
						OK = 0;
					}

				}
				catch (System.Net.Sockets.SocketException exc)
				{
					__Global.LastNetError = exc.ErrorCode;
					OK = -1;
				}
				catch(Exception e)
				{
					OK = -1;
				}
				
				if ((OK != 0) && (OK != -1))
				{
					if (Send(sendBuf, 0, sendBufSize, ref wasSent) != 0)
					{
						result = false;
						
						return result;
					}
					break;
				}
				if (OK == -1)
				{
					result = false;
					
					return result;
				}
			}

			while (true)
			{
				Elapsed = (int)(SBUtils.__Global.GetTickCount() - StartTick);
				
				if ((Timeout > 0) && (Elapsed >= Timeout))
				{
					result = false;
					
					return result;
				}
				
				if (Timeout == 0)
				{
					WaitTime = -1;
				}
				else
				{
					WaitTime = (Timeout - Elapsed) * 1000;
				}
				
				OK = -1;
				try
				{
					if (FSocket.Poll(WaitTime, SelectMode.SelectRead))
					{
						OK = 1;
					}
					else
					{
						OK = 0;
					}

				}
				catch (System.Net.Sockets.SocketException exc)
				{
					__Global.LastNetError = exc.ErrorCode;
					OK = -1;
				}
				
				if ((OK != 0) && (OK != -1))
				{
					// A single Receive call is taken as the whole reply, and readBufSize caps its
					// length.
					if (Receive(ref readBuf, readBufSize, ref wasRead) != 0)
					{
						result = false;
						
						return result;
					}
					
					result = true;
					
					return result;
				}
				if (OK == -1)
				{
					result = false;
					
					return result;
				}
			}
		}

		/// <summary>
		/// Starts a non-blocking connect to Address:Port and returns at once, normally with
		/// WSAEWOULDBLOCK and FState at SST_CONNECTING. OnSocketConnectCallback later sets
		/// SST_CONNECTED or SST_ERROR. A synchronous SocketException, such as a failed name lookup,
		/// returns its error code and sets SST_ERROR unless the code is one of the pending codes.
		/// AsyncConnectEx uses this method.
		/// </summary>
		protected int StartAsyncConnect()
		{
			int result = 0;
			IPAddress Address = null;
			
			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_INITIALIZED)
			{
				throw new EElSocketError("Wrong socket state");
			}
			
			try {
				FState = SST_CONNECTING;
				try {
					Address = IPAddress.Parse(FRemoteAddress);

				} catch {
					Address = null;
				}
				
				if (Address == null) Address = Dns.Resolve(FRemoteAddress).AddressList[0];
				
				IPEndPoint EndPoint = new IPEndPoint(Address, this.FRemotePort);
				FSocket.BeginConnect(EndPoint, new AsyncCallback(this.OnSocketConnectCallback), this);

				// BeginConnect does not report completion here, so the call is treated as a
				// non-blocking connect that would block. The result is -1 with WSAEWOULDBLOCK,
				// which the switch below maps to SST_CONNECTING and returns as the code.
				result = -1;
				__Global.LastNetError = WSAEWOULDBLOCK;
				
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = __Global.LastNetError; 
				
			} catch { 
				result = -1; 
			}
			if (result != 0)
			{
				switch (__Global.LastNetError)
				{
					case WSAEWOULDBLOCK:
					case WSAEINPROGRESS:
					case WSAEALREADY:

						FState = SST_CONNECTING;
						result = __Global.LastNetError;
						break;
					case WSAEISCONN:
						FState = SST_CONNECTED;
						break;
					default:
						FState = SST_ERROR;
						break;
				}
			}
			else
			{
				FState = SST_CONNECTED;
			}
			
			// On the normal path the state is SST_CONNECTING here, so the result becomes
			// LastNetError, which is WSAEWOULDBLOCK.
			if (FState == SST_CONNECTED)
			{
				FinishAsyncConnect();
			}
			else if (FState != SST_ERROR)
			{
				result = __Global.LastNetError;
			}
			
			return result;
			
		}


        /// <summary>
        /// Completion callback for StartAsyncConnect, which runs on another thread; AsyncState is
        /// this same instance. A SocketException records its code and sets SST_ERROR. Any other
        /// exception, for example after Close has cleared FSocket, is swallowed and leaves the
        /// state unchanged.
        /// </summary>
        protected void OnSocketConnectCallback(IAsyncResult ar)
        {
			try
			{
				TElSocket socket = (TElSocket)ar.AsyncState;
				socket.FSocket.EndConnect(ar);
				
				socket.FState = SST_CONNECTED;
			}
			catch (SocketException e)
			{
				__Global.LastNetError = e.ErrorCode;
				FState = SST_ERROR;
			}
			catch { }
        }

		/// <summary>
		/// New instances start in SST_NONE with no socket and a buffer of DEF_BUFFER_SIZE bytes.
		/// SOCKS 5 is the default proxy version.
		/// </summary>
		public TElSocket()
		{
			FSocket = null;
			FState = SST_NONE;
			SBUtils.__Global.SetLength(ref FBuffer, __Global.DEF_BUFFER_SIZE);
			FSocksVersion = __Global.elSocks5;
		}

		public virtual void Dispose()
		{
			if (this != null) Close(false);
		}
		
		/// <summary>
		/// Closes and drops the socket and returns to SST_NONE, so the instance can be initialized
		/// and connected again. If there is no socket but the state is SST_CONNECTING, it only sets
		/// CloseRequest.
		/// </summary>
		public void Close(bool Forced)
		{
			{
				if (FSocket != null) {
					FSocket.Close();
					FSocket = null;
					FState = SST_NONE;
				}
				else if (FState == SST_CONNECTING)
				{
					CloseRequest = true;
				}
			}
		}

		/// <summary>
		/// Blocking connect to the first address for Address, with a timeout in milliseconds (0
		/// waits indefinitely); it calls Init first if needed. Returns 0 with SST_CONNECTED and the
		/// local endpoint recorded, or -1 with the code in LastNetError. On timeout the socket is
		/// closed (state back to SST_NONE) and LastNetError becomes WSAETIMEDOUT. The proxy
		/// connects use this method to reach the proxy.
		/// </summary>
		public int AsyncConnect(int Timeout)
		{
			int result = 0;
			IPAddress Address = null;

			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_INITIALIZED)
			{
				throw new EElSocketError("Wrong socket state");
			}
			
			try {
				try {
					Address = IPAddress.Parse(FRemoteAddress);

				} catch {
					Address = null;
				}
				
				if (Address == null) Address = Dns.Resolve(FRemoteAddress).AddressList[0];
				
				IPEndPoint EndPoint = new IPEndPoint(Address, this.FRemotePort);
				IAsyncResult Connecting = FSocket.BeginConnect(EndPoint, null, null);
				if (!Connecting.AsyncWaitHandle.WaitOne((Timeout == 0) ? -1 : Timeout))
				{
					Close(true);
					throw new SocketException(__Global.WSAETIMEDOUT);
				}
				FSocket.EndConnect(Connecting);

				this.FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				this.FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				result = 0;
				
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = -1; 
				
			} catch { 
				result = -1; 
			}
			if (result == 0)
			{
				FState = SST_CONNECTED;
			}
			
			return result;
		}

		/// <summary>
		/// Has no body, so calling it has no effect.
		/// </summary>
		public static void FinalizeWinSock()
		{
			
		}

		/// <summary>
		/// Creates an IPv4 stream socket if there is none and moves to SST_INITIALIZED. Calling it
		/// again in SST_INITIALIZED just returns 0, and any other state throws. Returns 0 or the
		/// socket error code.
		/// </summary>
		public int Init(int SktType)
		{
			int result = 0;
			
			if ((FState != SST_NONE) && (FState != SST_INITIALIZED))
			{
				throw new EElSocketError("Wrong socket state");
			}
			
			if (FState == SST_NONE)
			{
				FState = SST_CONNECTING;
				if (FSocket == null) {
					try {
						FSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
						result = 0;
					} catch (SocketException e) { 
						__Global.LastNetError = e.ErrorCode;
						result = __Global.LastNetError; 
					} catch {
						result = -1; 
					}
				}
				else
				{
					result = 0;
				}
			}
			else
			{
				result = 0;
			}
			
			if (result == 0)
			{
				FState = SST_INITIALIZED;
			}	
			
			return result;
		}

		/// <summary>
		/// Has no body, so calling it has no effect.
		/// </summary>
		public static void InitializeWinSock()
		{
			
		}

		/// <summary>
		/// Reads up to DataLen bytes into Data and sets Received; returns 0 on success or the error
		/// code. Buffered bytes are served first without touching the socket. Otherwise, a request
		/// larger than FBuffer reads directly into Data, and a smaller one fills FBuffer from the
		/// socket and then serves from it through a recursive call. Received 0 with result 0 means
		/// the socket read returned 0 bytes, as when the peer has closed.
		/// </summary>
		public int Receive(ref byte[] Data, int DataLen, ref int Received)
		{
			int result = 0;
			
			if (FState != SST_CONNECTED)
			{
				throw new EElSocketError("Wrong socket state");
			}
			int MaxRead = 0;
			string S = null;
			if (FBufLen > FBufStart)
			{
				result = 0;
				// Example: 100 unread bytes and DataLen 40 give Received 40 and move FBufStart
				// forward by 40. A later call with DataLen 80 gets the remaining 60 and resets
				// both indices.
				if ((FBufLen - FBufStart) > DataLen)
				{
					Received = DataLen;
				}
				else
				{
					Received = (FBufLen - FBufStart);
				}
				SBUtils.__Global.Move(FBuffer, FBufStart, Data, 0, Received);
				if (Received < (FBufLen - FBufStart))
				{
					FBufStart = FBufStart + Received;
				}
				else
				{
					FBufStart = 0;
					FBufLen = 0;
				}
			}
			else
			{
				try {
					if (DataLen > (FBuffer != null ? FBuffer.Length : 0)) 
					{					
						MaxRead = DataLen;

						result = FSocket.Receive(Data, MaxRead, SocketFlags.None);
					}
					else
					{
						// FBufStart is 0 here because every path that empties the buffer resets
						// it, so FBufLen alone marks the new unread range.
						result = FSocket.Receive(FBuffer, (FBuffer != null ? FBuffer.Length : 0), SocketFlags.None);
						FBufLen = result;
						if (FBufLen > 0)
						{
							Receive(ref Data, DataLen, ref Received);
						}
						else
						{
							Received = 0;
						}
						result = 0;
						
						return result;
					}

				} catch (SocketException e) { 
					__Global.LastNetError = e.ErrorCode;
					result = -1; 
				} catch (Exception ex) {
					S = ex.Message;
					result = -1;
				}
				
				// Any caught exception leads to Received 0 and the current LastNetError; only a
				// SocketException updates that value.
				if (result == -1)
				{
					Received = 0;
					result = __Global.LastNetError;
				}
				else
				{
					Received = result;
					result = 0;
				}
			}
			
			return result;
		}

		
		/// <summary>
		/// Sends Len bytes from Data, starting at Start, with one socket call; Sent gets the count
		/// the socket accepted. Returns 0, or on failure sets Sent to 0 and returns LastNetError,
		/// which only a SocketException updates.
		/// </summary>
		public int Send(byte[] Data, int Start, int Len, ref int Sent)
		{
			int result = 0;
			
			if (FState != SST_CONNECTED)
			{
				throw new EElSocketError("Wrong socket state");
			}

			try {
				result = FSocket.Send(Data, Start, Len, SocketFlags.None);

			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = -1; 
				
			} catch {
				result = -1; 
			}
			
			if (result == -1)
			{
				Sent = 0;
				result = __Global.LastNetError;
			}
			else
			{
				Sent = result;
				result = 0;
			}
			
			return result;
		}

		/// <summary>
		/// Reports whether Receive would find data. It returns true at once when bytes are
		/// buffered. With WaitTime 0 it checks Available without waiting; otherwise it polls for up
		/// to WaitTime milliseconds, and -1 waits indefinitely. A SocketException also gives true,
		/// so the next Receive reports the error.
		/// </summary>
		public bool CanReceive([Optional, DefaultParameterValue(0)]int WaitTime)
		{
			bool result = false;

			if (FBufLen > FBufStart)
			{
				result = true;
				return result;
			}

			try {
				if (WaitTime == 0)
				{
					result = (FSocket.Available > 0);
				} 
				else if (FSocket.Available == 0) 
				{
					if (WaitTime != -1) WaitTime = WaitTime * 1000;
					result = FSocket.Poll(WaitTime, SelectMode.SelectRead);
				}
				else
				{
					result = true;
				}
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = true; 
			}
			
			return result;
		}

		/// <summary>
		/// Works like CanReceive but polls for writability. It also returns true without polling
		/// when received bytes are buffered or, for a non-zero WaitTime, when data is waiting to be
		/// read. Any exception gives true.
		/// </summary>
		public bool CanSend([Optional, DefaultParameterValue(0)]int WaitTime)
		{
			bool result = false;

			if (FBufLen > FBufStart)
			{
				result = true;
				return result;
			}

			try {
				if (WaitTime == 0)
				{
					result = FSocket.Poll(0, SelectMode.SelectWrite);
				} 
				else if (FSocket.Available == 0) 
				{
					if (WaitTime != -1) WaitTime = WaitTime * 1000;
					result = FSocket.Poll(WaitTime, SelectMode.SelectWrite);
				}
				else
				{
					result = true;
				}
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = true; 
			} catch {
				result = true; 
			}
			
			return result;
		}

		/// <summary>
		/// Chooses the route from the proxy flags: SOCKS first, then web tunnelling, and otherwise
		/// a direct AsyncConnect. On success each route leaves the socket in SST_CONNECTED and
		/// returns 0.
		/// </summary>
		public int Connect(int Timeout)
		{
			int result = 0;
			
			if (FUseSocks)
			{
				result = SocksConnect(Timeout);
			}
			else if (FUseWebTunneling)
			{
				result = HTTPConnect(Timeout);
			}
			else
			{
				result = AsyncConnect(Timeout);
			}
			
			return result;
		}
		
		/// <summary>
		/// Binds to ListenAddress (any local address when it is empty) and ListenPort, then reads
		/// the actual endpoint back. With port 0, BoundPort afterwards holds the port the OS
		/// picked. Requires SST_INITIALIZED and moves to SST_BOUND; an address that cannot be
		/// parsed returns -1.
		/// </summary>
		public int Bind()
		{
			int result = 0;
			IPAddress Address = null;
			
			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_INITIALIZED)
			{
				throw new EElSocketError("Wrong socket state");
			}
			
			try {
				if ((FBoundAddress == null) || (FBoundAddress.Length == 0))
				{
					Address = IPAddress.Any;
					
				} else {
					Address = IPAddress.Parse(FBoundAddress);				
				}
				
				IPEndPoint EndPoint = new IPEndPoint(Address, this.FBoundPort);
				FSocket.Bind(EndPoint);

				this.FBoundAddress = ((IPEndPoint)FSocket.LocalEndPoint).Address.ToString();
				this.FBoundPort = ((IPEndPoint)FSocket.LocalEndPoint).Port;
				result = 0;
				
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = -1; 
				
			} catch {
				result = -1; 
			}
			if (result == 0)
			{
				FState = SST_BOUND;
			}
			
			return result;
		}

		/// <summary>
		/// Requires SST_BOUND, so Bind must run first. The Init branch cannot reach that state, so
		/// a fresh instance throws.
		/// </summary>
		public int Listen()
		{
			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_BOUND)
			{
				throw new EElSocketError("Wrong socket state");
			}

			try {
				FSocket.Listen(1); // only 1 connection can be accepted
				FState = SST_LISTENING;
				return 0;
			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				return -1; 

			} catch { 
				return -1; 
			}
		}

		/// <summary>
		/// Blocks until a client connects, then closes the listening socket. This instance becomes
		/// the connected endpoint and records the peer's address and port. Returns 0, or -1 with
		/// LastNetError set by a SocketException.
		/// </summary>
		public int Accept(int Timeout)
		{
			int result = 0;
			
			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_LISTENING)
			{
				throw new EElSocketError("Wrong socket state");
			}
			
			Socket ASock = null;
			

			try { 
				ASock = FSocket.Accept();
				if (ASock == null) throw new System.Exception("");
				
				FSocket.Close();
				FSocket = ASock;
				FRemoteAddress = ((IPEndPoint)FSocket.RemoteEndPoint).Address.ToString();
				FRemotePort = ((IPEndPoint)FSocket.RemoteEndPoint).Port;
				result = 0;

			} catch (SocketException e) { 
				__Global.LastNetError = e.ErrorCode;
				result = -1; 
				
			} catch {
				result = -1; 
			}
			
			if (result == 0) 
				FState = SST_CONNECTED;
			
			return result;
		}

		
		/// <summary>
		/// Waits up to Timeout milliseconds for a pending connection. If one arrives, it is wrapped
		/// in a new TElSocket in SST_CONNECTED, and the listener stays open for further
		/// connections. Socket stays null when nothing arrives in time, and exceptions from Poll or
		/// Accept are not caught here.
		/// </summary>
		public void Accept(int Timeout, ref TElSocket Socket)
		{
			Socket = null;
			
			if (FSocket == null)
			{
				if (Init(0) != 0)
				{
					throw new EElSocketError("Not a socket");
				}
			}
			
			if (FState != SST_LISTENING)
			{
				throw new EElSocketError("Wrong socket state");
			}

			System.Net.Sockets.Socket ASock = null;
			
			if (FSocket.Poll(Timeout * 1000, SelectMode.SelectRead)) {
						ASock = FSocket.Accept();
						if (ASock == null) throw new System.Exception("");
						
						Socket = new TElSocket();
						Socket.FState = SST_CONNECTED;
										   
						Socket.FSocket = ASock;
						Socket.FRemoteAddress = ((IPEndPoint)ASock.RemoteEndPoint).Address.ToString();
						Socket.FRemotePort = ((IPEndPoint)ASock.RemoteEndPoint).Port;
			}
		} 

		/// <summary>
		/// Connects while letting the caller keep serving another socket. It starts the connect,
		/// then loops on Socket.Select over this socket (writable or error) and an optional
		/// secondary socket (readable if SecRecv, writable if SecSend). Each time the secondary
		/// socket is ready, SecEvent runs, and setting ShouldBreak aborts with -1. Returns 0 when
		/// connected, the socket error when the connect fails, or WSAETIMEDOUT after Timeout
		/// milliseconds (0 means no limit). A timeout or a select failure leaves the state at
		/// SST_BOUND.
		/// </summary>
		public int AsyncConnectEx(int Timeout, TElSocket SecondarySocket, bool SecSend, bool SecRecv, TElSocketSecondaryEvent SecEvent)
		{
			StartAsyncConnect();
			if (FState == SST_ERROR)
				return __Global.LastNetError;
			
			bool ShouldBreak = false;
			int Result = 0;
			int SecSection = 0;
		
			ArrayList rFD = new ArrayList();
			ArrayList wFD = new ArrayList();
			ArrayList eFD = new ArrayList();
			
			int TimedOut = 0;
			int ConnectResult = 0;
			int Started = Environment.TickCount;

			Result = 0;
			while (true)
			{
				// Leaves the loop once the socket is connected, which the callback may set between
				// iterations, or once the elapsed milliseconds reach a non-zero Timeout.
				if (!((FState != SST_CONNECTED) && ((TimedOut < Timeout) || (Timeout == 0)))) break;
				
				// prepare select
				rFD.Clear();
				wFD.Clear();
				eFD.Clear();
				
				wFD.Add(FSocket);
				eFD.Add(FSocket);
				
				if (SecSend)
					wFD.Add(SecondarySocket.FSocket);
				if (SecRecv)
					rFD.Add(SecondarySocket.FSocket);				

				try 
				{
					// Select removes sockets that are not ready from each list, so membership
					// afterwards means readiness. The wait is the remaining time in microseconds;
					// for example, Timeout 3000 with 1200 elapsed waits up to 1,800,000 µs.
					Socket.Select(rFD, wFD, eFD, (Timeout == 0) ? -1 : Math.Max(0, Timeout - TimedOut) * 1000);
					TimedOut = Environment.TickCount - Started;
					Result = rFD.Count + wFD.Count + eFD.Count;
				}
				catch (SocketException e) 
				{ 
					__Global.LastNetError = e.ErrorCode;
					Result = -1; 
				
				} catch {
					Result = -1; 
				}

				if (Result > 0)
				{
					// something's changed, now we find what is that
				
					// first we check for our socket status
					// if error - exit immediately
					if (IsInSet(FSocket, eFD)) 
					{
						// The pending socket error is read through SO_ERROR and returned after
						// closing, which also puts the state back to SST_NONE.
						__Global.LastNetError = (int)FSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
						Close(true);
						return __Global.LastNetError;
					}
					
					if ((SecondarySocket != null) && (IsInSet(SecondarySocket.FSocket, rFD) || IsInSet(SecondarySocket.FSocket, wFD)))
					{
						// The SecSection value passed to SecEvent is 2 when the secondary socket
						// is writable and 0 when it is only readable.
						SecSection = 0;
						if (IsInSet(SecondarySocket.FSocket, rFD))
							SecSection = 0;
						if (IsInSet(SecondarySocket.FSocket, wFD))
						{	
							if (SecSection == 0)
								SecSection = 2;
							else 
								SecSection = 1;
						}
							
						ConnectResult = 0;
						ShouldBreak = false;

						if (SecEvent != null) 
							SecEvent(this, SecondarySocket, SecSection, ref ShouldBreak);
						
						if (ShouldBreak)
						{
							Close(true);
							return -1;
						}
					}
					
					// okay, now lets check our connection status
					if (IsInSet(FSocket, wFD))
					{
						if (SpinWait.SpinUntil(() => FSocket.Connected, Math.Max(1000, Timeout - TimedOut))) // the socket itself: StartAsyncConnect may overwrite the state that OnSocketConnectCallback set
							FState = SST_CONNECTED;
						break;
					}
				}
				else if (Result == -1)
				{
					this.FState = SST_BOUND;
					return __Global.LastNetError;
				}
			}

			// Example: with Timeout 3000, a select that returns after 3001 ms without a connection
			// ends the loop and yields WSAETIMEDOUT with the state at SST_BOUND.
			if (FState != SST_CONNECTED)
			{
				FState = SST_BOUND;
				// such an error should fire if connect() call
				// timed out before we connected to remote side
				ConnectResult = __Global.WSAETIMEDOUT;
			}
			else
			{
				ConnectResult = 0;
			}
			return ConnectResult;
		}
		
		public int State {
			get { int result = FState; return result; }
		}
		
		/// <summary>
		/// The setter goes through SetAddress, so it throws outside SST_INITIALIZED and SST_BOUND.
		/// After a proxy connect, the getter returns the proxy's address.
		/// </summary>
		public string Address {
			get { string result = FRemoteAddress; return result; }
			set { SetAddress(value); }
		}

		public int Port {
			get { int result = FRemotePort; return result; }
			set { SetPort(value); }
		}

		/// <summary>
		/// ListenPort and BoundPort share FBoundPort, and ListenAddress and BoundAddress share
		/// FBoundAddress. Any connect or Bind overwrites them with the actual local endpoint.
		/// </summary>
		public int ListenPort {
			get { int result = FBoundPort; return result; }
			set { FBoundPort = value; }
		}

		public string ListenAddress {
			get { string result = FBoundAddress; return result; }
			set { FBoundAddress = value; }
		} 

		public int BoundPort {
			get { int result = FBoundPort; return result; }
		}

		public string BoundAddress {
			get { string result = FBoundAddress; return result; }
		}

		public int SocksAuthentication {
			get { int result = FSocksAuthentication; return result; }
			set { FSocksAuthentication = value; }
		}

		public string SocksPassword {
			get { string result = FSocksPassword; return result; }
			set { FSocksPassword = value; }
		}

		public int SocksPort {
			get { int result = FSocksPort; return result; }
			set { FSocksPort = value; }
		}

		public bool SocksResolveAddress {
			get { bool result = FSocksResolveAddress; return result; }
			set { FSocksResolveAddress = value; }
		}

		public string SocksServer {
			get { string result = FSocksServer; return result; }
			set { FSocksServer = value; }
		}

		public string SocksUserCode {
			get { string result = FSocksUserCode; return result; }
			set { FSocksUserCode = value; }
		}


		/// <summary>
		/// Only elSocks5 selects the SOCKS 5 handshake; SocksConnect treats any other value as
		/// SOCKS 4.
		/// </summary>
		public int SocksVersion {
			get { int result = FSocksVersion; return result; }
			set { FSocksVersion = value; }
		}

		public bool UseSocks {
			get { bool result = FUseSocks; return result; }
			set { SetUseSocks(value); }
		}

		public bool UseWebTunneling {
			get { bool result = FUseWebTunneling; return result; }
			set { SetUseWebTunneling(value); }
		}

		public string WebTunnelAddress {
			get { string result = FWebTunnelAddress; return result; }
			set { FWebTunnelAddress = value; }
		}

		public int WebTunnelAuthentication {
			get { int result = FWebTunnelAuthentication; return result; }
			set { FWebTunnelAuthentication = value; }
		}

		public string WebTunnelPassword {
			get { string result = FWebTunnelPassword; return result; }
			set { FWebTunnelPassword = value; }
		}

		public int WebTunnelPort {
			get { int result = FWebTunnelPort; return result; }
			set { FWebTunnelPort = value; }
		}

		public string WebTunnelUserId {
			get { string result = FWebTunnelUserId; return result; }
			set { FWebTunnelUserId = value; }
		}
		//
		// socket private functions
		//
		private bool IsInSet(Socket ASocket, ArrayList ASet)
		{
			// ArrayList.Contains compares with Equals, which for Socket means reference identity.
			bool result = ASet.Contains(ASocket);
			return result;
		}
	}

}
