// Stand-in for a Neverwinter Nights game server. It only answers the status query that the
// launcher's ServerStatus sends over UDP; the fields come from server.ini beside it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace NwnServer
{
    public class StatusServer : IDisposable
    {
        private UdpClient _udp;
        private byte[] _record;

        public StatusServer(String settingsPath, int port)
        {
            var fields = File.ReadAllLines(settingsPath)
                .Where(line => line.Contains('=') && !line.StartsWith("#"))
                .Select(line => line.Split(new char[] { '=' }, 2)[1].Replace("\\n", "\n"));
            _record = Encoding.Default.GetBytes(String.Join("\0", fields));
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        public int Port { get { return ((IPEndPoint)_udp.Client.LocalEndPoint).Port; } }

        /// <summary>
        /// Answers every datagram with the status record until the server is disposed
        /// </summary>
        public void Run()
        {
            try
            {
                while (true)
                {
                    var client = new IPEndPoint(IPAddress.Any, 0);
                    _udp.Receive(ref client);
                    _udp.Send(_record, _record.Length, client);
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public void Dispose() { _udp.Close(); }

        static void Main(String[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5121;
            var server = new StatusServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.ini"), port);
            Console.WriteLine("Stand-in NWN server answering on 127.0.0.1:" + server.Port);
            server.Run();
        }
    }
}
