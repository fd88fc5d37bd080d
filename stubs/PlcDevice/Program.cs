// Stand-in PLCs (see README.md): one PlcServer per endpoint given on the command line.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PlcDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PlcDevice 127.0.0.2:102 127.0.0.3:9600 ...");
                return 2;
            }
            List<PlcServer> servers = new List<PlcServer>();
            foreach (string arg in args)
            {
                if (!IPEndPoint.TryParse(arg, out IPEndPoint endPoint) || endPoint.Port == 0)
                {
                    Console.Error.WriteLine("not an endpoint (address:port): " + arg);
                    return 2;
                }
                PlcServer server = new PlcServer();
                try
                {
                    server.Start(endPoint);
                }
                catch (SocketException ex)
                {
                    Console.Error.WriteLine("cannot listen on " + arg + ": " + ex.Message);
                    servers.ForEach(s => s.Stop());
                    return 1;
                }
                servers.Add(server);
                Console.WriteLine("PLC listening on " + server.EndPoint);
            }
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            servers.ForEach(s => s.Stop());
            return 0;
        }
    }
}
