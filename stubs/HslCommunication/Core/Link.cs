// Stand-in for the HslCommunication package (see stubs/HslCommunication): the TCP link to a stand-in PLC.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HslCommunication.Core
{
    /// <summary>
    /// One TCP connection to a stand-in PLC (stubs/PlcDevice). Each request is one text line and
    /// gets one reply line: "OK", "OK hex" or "ERR reason".
    /// </summary>
    internal sealed class Link
    {
        private readonly object gate = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public OperateResult Open(string host, int port, int timeout)
        {
            lock (gate)
            {
                Close();
                Socket socket;
                try
                {
                    socket = Connect(host, port, timeout);
                }
                catch (Exception ex)
                {
                    return new OperateResult("Connect to " + host + ":" + port + " failed: " + ex.Message);
                }
                client = new TcpClient { Client = socket, ReceiveTimeout = timeout, SendTimeout = timeout };
                NetworkStream stream = client.GetStream();
                reader = new StreamReader(stream, Encoding.ASCII);
                writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n" };
                return OperateResult.Success();
            }
        }

        /// <summary>True when host:port accepts a TCP connection within timeout ms.</summary>
        public static bool CanConnect(string host, int port, int timeout)
        {
            try
            {
                Connect(host, port, timeout).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Connects within timeout ms without the thread pool, so that callers may block pool threads.</summary>
        private static Socket Connect(string host, int port, int timeout)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                throw new ArgumentException("IpAddress is not set");
            }
            IPAddress ip = IPAddress.TryParse(host, out IPAddress parsed) ? parsed : Dns.GetHostAddresses(host)[0];
            Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { Blocking = false };
            try
            {
                try
                {
                    socket.Connect(ip, port);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.WouldBlock || ex.SocketErrorCode == SocketError.InProgress)
                {
                    if (!socket.Poll(timeout > 0 ? timeout * 1000 : -1, SelectMode.SelectWrite) && !socket.Poll(0, SelectMode.SelectError))
                    {
                        throw new TimeoutException("no answer within " + timeout + " ms");
                    }
                    int error = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
                    if (error != 0)
                    {
                        throw new SocketException(error);
                    }
                }
                socket.Blocking = true;
                return socket;
            }
            catch (Exception)
            {
                socket.Dispose();
                throw;
            }
        }

        public void Close()
        {
            lock (gate)
            {
                client?.Dispose();
                client = null;
                reader = null;
                writer = null;
            }
        }

        /// <summary>Sends one request; returns the text after "OK", or throws with the reason.</summary>
        public string Send(string request)
        {
            lock (gate)
            {
                if (client == null)
                {
                    throw new InvalidOperationException("Not connected to the PLC");
                }
                string reply;
                try
                {
                    writer.WriteLine(request);
                    writer.Flush();
                    reply = reader.ReadLine();
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
                if (reply == null)
                {
                    Close();
                    throw new IOException("The PLC closed the connection");
                }
                if (reply == "OK" || reply.StartsWith("OK ", StringComparison.Ordinal))
                {
                    return reply.Substring(2).Trim();
                }
                throw new InvalidOperationException("The PLC refused \"" + request + "\": " + reply);
            }
        }
    }
}
