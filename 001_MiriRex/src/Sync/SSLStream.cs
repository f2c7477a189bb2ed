using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// TLS connection to a server: a stream over a TcpClient and SslStream.
	/// The constructor connects and throws when it can't.
	/// </summary>
	public class SSLStream : Stream
	{
		private TcpClient client;
		private SslStream stream;

		public SSLStream(string host, int port)
		{
			client = new TcpClient();
			client.Connect(host, port);
			stream = new SslStream(client.GetStream(), false, ValidateCertificate);
			// The host name passed here is the name the server certificate is checked against.
			stream.AuthenticateAsClient(host);
		}

		/// <summary>
		/// A valid certificate is taken; so is any certificate of a server on this machine.
		/// </summary>
		private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			// Certificate errors are ignored only when the connected peer's address is loopback.
			// RemoteEndPoint is an IPEndPoint because the socket is TCP.
			return errors == SslPolicyErrors.None || IPAddress.IsLoopback(((IPEndPoint)client.Client.RemoteEndPoint).Address);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Close()
		{
			// The SslStream is closed before the TcpClient under it.
			stream.Close();
			client.Close();
			base.Close();
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		/// <summary>
		/// A network connection has no length and no position.
		/// </summary>
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
