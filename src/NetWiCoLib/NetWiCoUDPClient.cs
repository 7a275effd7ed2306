/*
 * Queries a NetWiCo server over UDP with short ASCII requests, opening a new socket for each
 * request. "W" followed by a net ID is answered with "value;flag", where flag "1" means the scale
 * stands still, and "E" is an echo. SecondsBeforeExpiration is both the receive timeout of each
 * request and the total wait for a still reading.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetWiCoLib
{
    /// <summary>Klient serveru NetWiCo: čte hodnoty vah přes UDP.</summary>
    public class NetWiCoUDPClient
    {
        /// <summary>Jedna odpověď váhy.</summary>
        public class WeightData
        {
            public int DisplayValue { get; set; }
            public Boolean StandStill { get; set; }
        }

        public int SecondsBeforeExpiration { get; set; }
        public String ServerIpAddressString { get; set; }
        public int ServerUdpPort { get; set; }

        public Boolean TryGetValue(int netId, out WeightData data)
        {
            data = new WeightData();
            try
            {
                // A timeout, a socket error or a malformed reply (no ';' or a non-numeric value)
                // all return false, with data left at its defaults.
                String[] reply = Request("W" + netId).Split(';');
                data.DisplayValue = int.Parse(reply[0]);
                data.StandStill = reply[1] == "1";
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Boolean TryGetStandStillValue(int netId, out int value)
        {
            DateTime expiration = DateTime.UtcNow.AddSeconds(SecondsBeforeExpiration);
            WeightData data;
            // Polls every 200 ms and stops when the scale is still, a request fails or the
            // deadline passes; a request started just before the deadline can add up to one more
            // timeout.
            while (TryGetValue(netId, out data) && !data.StandStill && DateTime.UtcNow < expiration)
                Thread.Sleep(200);
            // After a failed request data holds its defaults, so value is 0; after the deadline it
            // holds the last unsettled reading.
            value = data.DisplayValue;
            return data.StandStill;
        }

        public String SendEcho()
        {
            String server = $"Server {ServerIpAddressString}:{ServerUdpPort}";
            try
            {
                Request("E");
                return server + " odpověděl na echo.";
            }
            catch
            {
                return server + " neodpověděl na echo.";
            }
        }

        private String Request(String message)
        {
            using UdpClient client = new UdpClient(ServerIpAddressString, ServerUdpPort);
            // A value of 0 seconds gives 0 ms, which Socket treats as waiting forever.
            client.Client.ReceiveTimeout = SecondsBeforeExpiration * 1000;
            client.Send(Encoding.ASCII.GetBytes(message));
            IPEndPoint remote = null;
            return Encoding.ASCII.GetString(client.Receive(ref remote));
        }
    }
}
