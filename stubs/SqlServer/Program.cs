// Stand-in for Microsoft SQL Server: listens on 127.0.0.1 and serves each TDS client on its own thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            var server = new Server();
            int port = 1433;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--sa-password" && i + 1 < args.Length)
                {
                    server.SaPassword = args[++i];
                }
                else if (args[i] == "--trace")
                {
                    server.Trace = true;
                }
                else
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port N] --sa-password P [--trace]");
                    return 2;
                }
            }
            if (server.SaPassword == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port N] --sa-password P [--trace]");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in ready on 127.0.0.1,{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSession(server, client).Run) { IsBackground = true }.Start();
            }
        }
    }
}
