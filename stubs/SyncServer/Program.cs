// Sync server stand-in: replaces the sync server that MiriRex's SyncClient and RemoteCallClass talk to
// (001_MiriRex/src/Sync/SyncClient.cs, SyncConfig/Functions/RemoteCallClass.cs). It listens on
// 127.0.0.1 only, in plain TCP and, when asked, in TLS with a self-signed certificate it makes at start, speaks
// the client's protocol and keeps its data in its own SQLite file: SyncTables/SyncFields describe the synced
// tables, SyncClients holds the logins, ServerLog records every change so that each client gets the ones it has
// not seen, SyncRemoteCalls holds the SQL a remote call runs. The wire encodings are the client's own
// Sync.Types, compiled in.
//
// Start: mono SyncServer.exe <database.sqlite> <port> [--tls <port>] [script.sql ...]
// The scripts run once, when the database file is new (the client's Sync\CreateSyncTables.sql and
// FillNewDatabase.sql, then the server's own data). Port 0 takes a free port; each listening port is printed
// as "listening <plain|tls> 127.0.0.1:<port>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SyncServer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SyncServer.exe <database.sqlite> <port> [--tls <port>] [script.sql ...]");
                return 2;
            }
            List<string> scripts = new List<string>();
            int tlsPort = -1;
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--tls")
                    tlsPort = int.Parse(args[++i]);
                else
                    scripts.Add(args[i]);
            }
            Store store = new Store(args[0], scripts);
            Listen(store, int.Parse(args[1]), null);
            if (tlsPort >= 0)
                Listen(store, tlsPort, Certificate.MakeSelfSigned("127.0.0.1"));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void Listen(Store store, int port, X509Certificate2 certificate)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening {0} 127.0.0.1:{1}", certificate == null ? "plain" : "tls", ((IPEndPoint)listener.LocalEndpoint).Port);
            Thread thread = new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(delegate () { Serve(store, client, certificate); }) { IsBackground = true }.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        static void Serve(Store store, TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                Stream stream = client.GetStream();
                if (certificate != null)
                {
                    SslStream ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    stream = ssl;
                }
                new Session(store, stream).Run();
            }
            catch (Exception ex)
            {
                Console.WriteLine("session ended: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }
    }
}
