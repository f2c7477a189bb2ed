/*
 * Tests TElSocket connect, listen, accept, send and receive against a loopback echo server,
 * through external proxy processes, and against hand-made sockets that misbehave. The constructor
 * starts the echo listener on a port the OS chooses and serves each accepted client on its own
 * background thread. StartProxy writes a proxy configuration into a fresh temporary directory and
 * polls until the process accepts connections. Dispose stops the listener, kills the proxy if one
 * is running and deletes its directory. xUnit creates a new instance for each test, so each test
 * gets its own echo server and at most one proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SBSocket;
using Xunit;

namespace ZalreNo.Tests
{
	// TElSocket over 127.0.0.1: directly, and through Debian's proxies (dante-server for SOCKS4/5,
	// microsocks for SOCKS5 with user and password, tinyproxy for HTTP CONNECT), each started here on a free port
	public class SocketTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the OS pick a free port; EchoPort reads it back after Start.
		/// </summary>
		readonly TcpListener Echo = new TcpListener(IPAddress.Loopback, 0);
		Process Proxy;
		string ProxyDir;

		public SocketTests()
		{
			Echo.Start();
			new Thread(() =>
			{
				// Echo.Stop in Dispose makes AcceptTcpClient throw, and the empty catch turns that
				// into the end of the accept thread.
				try
				{
					while (true)
					{
						TcpClient C = Echo.AcceptTcpClient();
						new Thread(() =>
						{
							using (C)
							{
								byte[] B = new byte[4096];
								int N;
								NetworkStream S = C.GetStream();
								// Echoes each chunk back until the peer closes and Read returns 0.
								while ((N = S.Read(B, 0, B.Length)) > 0)
									S.Write(B, 0, N);
							}
						}) { IsBackground = true }.Start();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		int EchoPort => ((IPEndPoint)Echo.LocalEndpoint).Port;

		public void Dispose()
		{
			Echo.Stop();
			if (Proxy != null && !Proxy.HasExited)
				Proxy.Kill();
			if (ProxyDir != null)
				Directory.Delete(ProxyDir, true);
		}

		/// <summary>
		/// Binds to port 0, reads the port, then stops the listener so a caller can bind it. With
		/// nothing started on it, a connect there is refused.
		/// </summary>
		static int FreePort()
		{
			var L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int Port = ((IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			return Port;
		}

		// starts the proxy with its configuration (PORT replaced) and waits until it listens
		int StartProxy(string File, string Args, string Config)
		{
			int Port = FreePort();
			// One directory per fixture instance; ProxyDir is what Dispose deletes.
			ProxyDir = Path.Combine(Path.GetTempPath(), "zalreno-proxy-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(ProxyDir);
			string Conf = Path.Combine(ProxyDir, "proxy.conf");
			// A null Config writes an empty file, for proxies configured only by arguments.
			System.IO.File.WriteAllText(Conf, (Config ?? "").Replace("PORT", Port.ToString()));
			Proxy = Process.Start(new ProcessStartInfo(File, Args.Replace("PORT", Port.ToString()).Replace("CONF", Conf))
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			});
			// Polls up to 100 times with 100 ms pauses, about ten seconds, before giving up.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (var C = new TcpClient())
					{
						C.Connect(IPAddress.Loopback, Port);
						return Port;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new Exception(File + " did not start");
		}

		/// <summary>
		/// Lets loopback clients reach any address with no authentication, for both SOCKS4 and
		/// SOCKS5 requests.
		/// </summary>
		const string Dante = "logoutput: stderr\ninternal: 127.0.0.1 port = PORT\nexternal: 127.0.0.1\nclientmethod: none\nsocksmethod: none\n" +
			"user.unprivileged: nobody\nclient pass {\n from: 127.0.0.0/8 to: 0.0.0.0/0\n}\nsocks pass {\n from: 127.0.0.0/8 to: 0.0.0.0/0\n}\n";
		/// <summary>
		/// The BasicAuth user and password are the ones ConnectsThroughHttpConnectTunnel expects to
		/// succeed with.
		/// </summary>
		const string Tiny = "User nobody\nGroup nogroup\nPort PORT\nListen 127.0.0.1\nTimeout 60\nMaxClients 10\nAllow 127.0.0.1\nBasicAuth alice secret\n";

		static TElSocket Client(string Address, int Port)
		{
			var S = new TElSocket();
			// Init must return 0 before Address and Port are set.
			Assert.Equal(0, S.Init(0));
			S.Address = Address;
			S.Port = Port;
			return S;
		}

		static string RoundTrip(TElSocket S, string Text)
		{
			int Sent = 0, Received = 0;
			byte[] Data = Encoding.ASCII.GetBytes(Text), Buf = new byte[1024];
			Assert.Equal(0, S.Send(Data, 0, Data.Length, ref Sent));
			Assert.Equal(Data.Length, Sent);
			var Result = new StringBuilder();
			// Receive may return fewer bytes than were sent, so it is called until the whole text
			// has arrived.
			while (Result.Length < Text.Length)
			{
				Assert.Equal(0, S.Receive(ref Buf, Buf.Length, ref Received));
				Assert.True(Received > 0);
				Result.Append(Encoding.ASCII.GetString(Buf, 0, Received));
			}
			return Result.ToString();
		}

		[Fact]
		public void ConnectsListensAcceptsSendsAndReceives()
		{
			var Server = new TElSocket();
			Server.ListenAddress = "127.0.0.1";
			Assert.Equal(0, Server.Bind());
			Assert.Equal(0, Server.Listen());

			var C = Client("127.0.0.1", Server.BoundPort);
			Assert.Equal(0, C.Connect(5000));
			TElSocket Peer = null;
			// Accept with a ref Peer yields a new connected socket, while Server keeps listening.
			Server.Accept(5000, ref Peer);
			Assert.NotNull(Peer);
			Assert.Equal("127.0.0.1", Peer.Address);
			Assert.Equal(C.BoundPort, Peer.Port);

			Assert.True(C.CanSend(0));
			// Nothing has been sent to Peer yet, so a zero timeout must report no data.
			Assert.False(Peer.CanReceive(0));
			int Sent = 0, Received = 0;
			byte[] Buf = new byte[64];
			C.Send(Encoding.ASCII.GetBytes("hello"), 0, 5, ref Sent);
			Assert.True(Peer.CanReceive(2000));
			// Reading only 3 of the 5 bytes leaves "lo" pending, which the next CanReceive(0) must
			// see.
			Assert.Equal(0, Peer.Receive(ref Buf, 3, ref Received));
			Assert.Equal("hel", Encoding.ASCII.GetString(Buf, 0, Received));
			Assert.True(Peer.CanReceive(0));
			Assert.Equal(0, Peer.Receive(ref Buf, 64, ref Received));
			Assert.Equal("lo", Encoding.ASCII.GetString(Buf, 0, Received));

			// a read larger than the internal buffer waits for data like any other
			Task.Delay(200).ContinueWith(T => Peer.Send(Encoding.ASCII.GetBytes("late"), 0, 4, ref Sent));
			Buf = new byte[32768];
			Assert.Equal(0, C.Receive(ref Buf, Buf.Length, ref Received));
			Assert.Equal("late", Encoding.ASCII.GetString(Buf, 0, Received));
			Peer.Close(false);
			C.Close(false);
			Server.Close(false);
		}

		// Accept(Timeout) turns the listening socket itself into the connection
		[Fact]
		public void AcceptOnTheListenerKnowsItsPeer()
		{
			var Server = new TElSocket();
			Server.ListenAddress = "127.0.0.1";
			Server.Bind();
			Server.Listen();
			var C = Client("127.0.0.1", Server.BoundPort);
			Assert.Equal(0, C.Connect(5000));
			Assert.Equal(0, Server.Accept(5000));
			// After Accept(Timeout), Server's Port is the client's local port.
			Assert.Equal(C.BoundPort, Server.Port);
			int Sent = 0, Received = 0;
			byte[] Buf = new byte[16];
			Server.Send(Encoding.ASCII.GetBytes("pong"), 0, 4, ref Sent);
			Assert.Equal(0, C.Receive(ref Buf, 16, ref Received));
			Assert.Equal("pong", Encoding.ASCII.GetString(Buf, 0, Received));
		}

		[Fact]
		public void RefusedConnectionAndWrongState()
		{
			var C = Client("127.0.0.1", FreePort());
			// Connecting to the port FreePort just released must fail with a nonzero result.
			Assert.NotEqual(0, C.Connect(2000));
			Assert.NotEqual(__Global.issConnected, C.State);
			// AsyncConnectEx reports the real error, also without a time limit
			Assert.Equal(10061, Client("127.0.0.1", FreePort()).AsyncConnectEx(0, null, false, false, null));
			Assert.Equal(11001, Client("no-such-host.invalid", EchoPort).AsyncConnectEx(1000, null, false, false, null));

			var D = Client("127.0.0.1", EchoPort);
			Assert.Equal(0, D.Connect(2000));
			// Changing Address on a connected socket throws, and the connection still works
			// afterwards.
			Assert.Throws<EElSocketError>(() => D.Address = "127.0.0.2");
			Assert.Equal("echo", RoundTrip(D, "echo"));
		}

		[Theory]
		[InlineData("socks4", __Global.elSocks4, null, null)]
		[InlineData("socks5", __Global.elSocks5, null, null)]
		[InlineData("microsocks", __Global.elSocks5, "bob", "pw")]
		public void ConnectsThroughSocks(string Kind, int Version, string User, string Password)
		{
			int Port = Kind == "microsocks"
				? StartProxy("/usr/bin/microsocks", "-i 127.0.0.1 -p PORT -u bob -P pw", null)
				: StartProxy("/usr/sbin/danted", "-f CONF", Dante);
			var C = Client("127.0.0.1", EchoPort);
			C.UseSocks = true;
			C.SocksServer = "127.0.0.1";
			C.SocksPort = Port;
			C.SocksVersion = Version;
			// saUsercode is chosen only when a user is given, which happens just for the
			// microsocks case.
			C.SocksAuthentication = User == null ? __Global.saNoAuthentication : __Global.saUsercode;
			C.SocksUserCode = User;
			C.SocksPassword = Password;
			Assert.Equal(0, C.Connect(5000));
			Assert.Equal("through " + Kind, RoundTrip(C, "through " + Kind));

			if (User != null)
			{
				var Wrong = Client("127.0.0.1", EchoPort);
				Wrong.UseSocks = true;
				Wrong.SocksServer = "127.0.0.1";
				Wrong.SocksPort = Port;
				Wrong.SocksAuthentication = __Global.saUsercode;
				Wrong.SocksUserCode = User;
				Wrong.SocksPassword = "wrong";
				// Same proxy and user with a wrong password: the SOCKS5 login must be refused.
				Assert.NotEqual(0, Wrong.Connect(5000));
			}
		}

		// a SOCKS5 proxy that takes the request and resets the connection: its reply cannot be read, and Connect fails
		[Fact]
		public void SocksConnectFailsWhenTheReplyCannotBeRead()
		{
			var Fake = new TcpListener(IPAddress.Loopback, 0);
			Fake.Start();
			Task.Run(() =>
			{
				// Reads the greeting, answers version 5 with method 0 (no authentication), and
				// reads the connect request. It then closes with zero linger, which resets the
				// connection instead of replying.
				Socket P = Fake.AcceptSocket();
				byte[] B = new byte[64];
				P.Receive(B);
				P.Send(new byte[] { 5, 0 });
				P.Receive(B);
				P.LingerState = new LingerOption(true, 0);
				P.Close();
			});
			var C = Client("127.0.0.1", EchoPort);
			C.UseSocks = true;
			C.SocksServer = "127.0.0.1";
			C.SocksPort = ((IPEndPoint)Fake.LocalEndpoint).Port;
			C.SocksVersion = __Global.elSocks5;
			// A failed reply read makes Connect return -1.
			Assert.Equal(-1, C.Connect(2000));
			Fake.Stop();
		}

		[Theory]
		[InlineData("secret", 0)]
		[InlineData("wrong", -1)]
		public void ConnectsThroughHttpConnectTunnel(string Password, int Expected)
		{
			int Port = StartProxy("/usr/bin/tinyproxy", "-d -c CONF", Tiny);
			var C = Client("127.0.0.1", EchoPort);
			C.UseWebTunneling = true;
			C.WebTunnelAddress = "127.0.0.1";
			C.WebTunnelPort = Port;
			C.WebTunnelAuthentication = __Global.wtaRequiresAuthentication;
			C.WebTunnelUserId = "alice";
			C.WebTunnelPassword = Password;
			// tinyproxy checks the BasicAuth credentials, so the right password gives 0 and a
			// wrong one gives -1.
			Assert.Equal(Expected, C.Connect(5000));
			if (Expected == 0)
				Assert.Equal("tunnelled", RoundTrip(C, "tunnelled"));
		}

		// AsyncConnectEx connects while watching a secondary socket (or none), and gives up after its timeout; so does Connect
		[Fact]
		public void AsyncConnectExConnectsAndTimesOut()
		{
			var C = Client("127.0.0.1", EchoPort);
			// An unconnected TElSocket as the secondary socket must not prevent the connection
			// from completing.
			Assert.Equal(0, C.AsyncConnectEx(5000, new TElSocket(), false, false, null));
			Assert.Equal("async", RoundTrip(C, "async"));
			Assert.Equal(0, Client("127.0.0.1", EchoPort).AsyncConnectEx(1000, null, false, false, null));

			// a listener whose backlog is full does not answer
			var Full = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Full.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			// A backlog of 0 plus the four pending connects below fills the queue, so later
			// connection attempts get no answer.
			Full.Listen(0);
			int Port = ((IPEndPoint)Full.LocalEndPoint).Port;
			var Waiting = new System.Collections.Generic.List<Socket>();
			for (int i = 0; i < 4; i++)
			{
				var W = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				W.BeginConnect(new IPEndPoint(IPAddress.Loopback, Port), null, null);
				Waiting.Add(W);
			}
			// Gives the four pending connects time to occupy the backlog before the timed attempt.
			Thread.Sleep(300);
			var T = Client("127.0.0.1", Port);
			var Clock = Stopwatch.StartNew();
			// 10060 is the Winsock timeout code. The elapsed time must reach at least about the
			// 1000 ms limit, with 10 seconds allowed as the upper bound.
			Assert.Equal(10060, T.AsyncConnectEx(1000, new TElSocket(), false, false, null));
			Assert.InRange(Clock.ElapsedMilliseconds, 900, 10000);
			Clock.Restart();
			// Plain Connect against the same full listener must also wait out its timeout and
			// return -1.
			Assert.Equal(-1, Client("127.0.0.1", Port).Connect(1000));
			Assert.InRange(Clock.ElapsedMilliseconds, 900, 10000);
			Full.Close();
		}

		// a secondary socket with data to read raises the event before the connection is looked at; the handler can stop it
		[Fact]
		public void AsyncConnectExRaisesTheSecondaryEvent()
		{
			var Secondary = Client("127.0.0.1", EchoPort);
			Assert.Equal(0, Secondary.Connect(2000));
			int Sent = 0, Calls = 0, Section = -1;
			// One byte sent to the echo server makes the secondary socket readable before
			// AsyncConnectEx starts.
			Secondary.Send(new byte[] { 1 }, 0, 1, ref Sent);
			Assert.True(Secondary.CanReceive(2000));
			var C = Client("127.0.0.1", EchoPort);
			int Result = C.AsyncConnectEx(2000, Secondary, false, true, (object Sender, TElSocket S, int SecSection, ref bool ShouldBreak) =>
			{
				Calls++;
				Section = SecSection;
				ShouldBreak = true;
			});
			// Setting ShouldBreak in the handler stops the connect, giving -1 after exactly one
			// call that reports section 0.
			Assert.Equal(-1, Result);
			Assert.Equal(1, Calls);
			Assert.Equal(0, Section);
		}
	}
}
