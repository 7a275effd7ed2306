// Stand-in for the NetWiCo server and its scales (a device, not rebuilt): PORT NETID=WEIGHT[~] ...
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    /// <summary>Náhrada serveru NetWiCo s váhami.</summary>
    public class ScaleServer
    {
        static void Main(string[] args)
        {
            Serve(int.Parse(args[0]), args[1..]);
        }

        public static void Serve(int port, String[] scales)
        {
            Dictionary<String, String> replies = new() { { "E", "E" } };
            foreach (String scale in scales)
            {
                String[] parts = scale.Split('=');
                replies["W" + parts[0]] = parts[1].EndsWith("~") ? parts[1].TrimEnd('~') + ";0" : parts[1] + ";1";
            }
            using UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            while (true)
            {
                IPEndPoint client = null;
                String request = Encoding.ASCII.GetString(server.Receive(ref client));
                if (replies.TryGetValue(request, out String reply))
                    server.Send(Encoding.ASCII.GetBytes(reply), reply.Length, client);
            }
        }
    }
}
