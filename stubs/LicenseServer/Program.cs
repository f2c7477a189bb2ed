// Licence server stand-in: replaces the licence server that MiriRex's Core.License.Activation talks to
// (001_MiriRex/src/Core/License/Activation.cs). It listens in TLS on
// 127.0.0.1 only, with a self-signed certificate it makes at start, reads the "ACT" header and the client's
// certificate, answers the start, and then REFUSES every activation, validation or upgrade request with an
// error (never code 769, which would make the client retry); it answers the finish. It never grants or
// validates a licence.
//
// Start: mono LicenseServer.exe <port>   (port 0 takes a free port; it prints "listening tls 127.0.0.1:<port>")
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using LorleRen.MiriRex.Sync;
using LicenseString = LorleRen.MiriRex.Core.License.Types.String;
using LorleRen.MiriRex.Core.License.Types;

namespace LicenseServer
{
    class Program
    {
        const byte Finish = 2, Activation = 3, Validation = 4, UpgradeLicense = 5, UpgradeParameters = 6;
        /// <summary>The error code of every refusal: anything but 769 (duplicate activation).</summary>
        const int Refused = 770;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: LicenseServer.exe <port>");
                return 2;
            }
            X509Certificate2 certificate = SyncServer.Certificate.MakeSelfSigned("127.0.0.1");
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening tls 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(delegate () { Serve(client, certificate); }) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                SslStream ssl = new SslStream(client.GetStream(), false);
                ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                LoggedStream stream = new LoggedStream(ssl, null);
                byte[] header = new byte[6];
                stream.Read(header, 0, 6);
                if (header[0] != 0x41 || header[1] != 0x43 || header[2] != 0x54)
                    throw new ProtocolException("Not an activation header");
                byte start = stream.ReadOneByte();
                string clientCertificate = NullTerminatedString.DeSerialize(stream);
                Console.WriteLine("start {0}, certificate '{1}'", start, clientCertificate);
                ssl.WriteByte(start);
                while (true)
                {
                    byte request = stream.ReadOneByte();
                    if (request == Finish)
                    {
                        ssl.WriteByte(Finish);
                        Console.WriteLine("finish");
                        break;
                    }
                    if (request == Activation || request == Validation || request == UpgradeLicense)
                        Console.WriteLine("request {0}, licence version '{1}'", request, LicenseString.DeSerialize(stream));
                    if (request == Activation || request == Validation || request == UpgradeParameters)
                        stream.Read(new byte[4], 0, 4);
                    if (request == Validation)
                        LicenseString.DeSerialize(stream);
                    if (request < Activation || request > UpgradeParameters)
                        throw new ProtocolException("Unknown request " + request);
                    MemoryStream error = new MemoryStream();
                    error.WriteByte(0xFF);
                    LorleRen.MiriRex.Sync.Types.Integer.Serialize(error, Refused);
                    new LorleRen.MiriRex.Sync.Types.Date { AsDateTime = DateTime.Now }.Serialize(error);
                    LicenseString.Serialize(error, "The licence server stand-in refuses every request.");
                    error.WriteTo(ssl);
                    Console.WriteLine("refused {0}", request);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection ended: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }
    }
}
