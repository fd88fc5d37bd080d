// Stand-in PLC (see README.md): serves one device's memory over TCP with a text line protocol.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PlcDevice
{
    /// <summary>
    /// One stand-in PLC: a memory served on one endpoint. One request per line, one reply line:
    /// "R area offset count" -> "OK hex"; "W area offset hex" -> "OK";
    /// "B area offset bit 0|1" -> "OK"; anything wrong -> "ERR reason".
    /// Offsets and counts are decimal bytes; hex is two digits per byte.
    /// </summary>
    public sealed class PlcServer : IDisposable
    {
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public PlcMemory Memory { get; } = new PlcMemory();

        /// <summary>The endpoint listened on (with the real port when started on port 0).</summary>
        public IPEndPoint EndPoint { get; private set; }

        public void Start(IPEndPoint endPoint)
        {
            if (listener != null)
            {
                throw new InvalidOperationException("Already started on " + EndPoint);
            }
            listener = new TcpListener(endPoint);
            listener.Start();
            EndPoint = (IPEndPoint)listener.LocalEndpoint;
            TcpListener server = listener;
            new Thread(() => Accept(server)) { IsBackground = true, Name = "PLC " + EndPoint }.Start();
        }

        /// <summary>Stops listening and closes every connection. The memory is kept.</summary>
        public void Stop()
        {
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                clients.ForEach(c => c.Dispose());
                clients.Clear();
            }
        }

        public void Dispose() => Stop();

        /// <summary>Answers one request line, as a connection would.</summary>
        public string Handle(string request)
        {
            string[] parts = (request ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts.Length > 0 ? parts[0].ToUpperInvariant() : "")
                {
                    case "R" when parts.Length == 4:
                        return ("OK " + Convert.ToHexString(Memory.Read(parts[1], Number(parts[2]), Number(parts[3])))).TrimEnd();
                    case "W" when parts.Length >= 4:
                        Memory.Write(parts[1], Number(parts[2]), Convert.FromHexString(string.Concat(parts[3..])));
                        return "OK";
                    case "B" when parts.Length == 5 && (parts[4] == "0" || parts[4] == "1"):
                        Memory.WriteBit(parts[1], Number(parts[2]), Number(parts[3]), parts[4] == "1");
                        return "OK";
                    default:
                        return "ERR expected R area offset count | W area offset hex | B area offset bit 0|1";
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                return "ERR " + ex.Message.Replace('\r', ' ').Replace('\n', ' ');
            }
        }

        private static int Number(string text) => int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        // Plain threads rather than the thread pool, so that in-process callers that block pool
        // threads cannot stall the stand-in.
        private void Accept(TcpListener server)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = server.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "PLC " + EndPoint + " connection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                using StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    writer.WriteLine(Handle(line));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
                // The peer or Stop closed the connection.
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Dispose();
            }
        }
    }
}
