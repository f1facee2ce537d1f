// Stand-in for SQL Server: a TDS server on 127.0.0.1 that keeps each database as a SQLite file in a data folder.
// Start: mono SqlServer.exe <port> <data folder> [<login> <password>] (given a login, it refuses every other one)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("Usage: mono SqlServer.exe <port> <data folder> [<login> <password>]");
                Environment.Exit(2);
            }
            Directory.CreateDirectory(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0] + ", data in " + args[1]);
            while (true)
            {
                var session = new Session(listener.AcceptTcpClient(), args[1], args.Skip(2).ToArray());
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
