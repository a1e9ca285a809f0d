/*
 * Finds a server on the local network with one UDP broadcast and one reply. The ping carries a
 * four-byte header and the ASCII server name. The first reply within five seconds is read as text
 * split on '|'. An "ACK" reply gives the sender's address, the port from the second field and an
 * optional web port from the third. Any send or receive failure, timeout, parse error or other
 * reply gives null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ARDI
{
    public class AutoDiscoveryClient
    {
        public class ServerDetails
        {
            public string Name;
            public IPEndPoint Endpoint;
            public int WebServerPort;
        }

        public int PortNumber = 19250;
        public string ServerName = "ARDI";
        public string BroadcastAddress = "255.255.255.255";

        public ServerDetails GetRunningServer()
        {
            UdpClient udpClient = new UdpClient();
            udpClient.EnableBroadcast = true;
            udpClient.Client.ReceiveTimeout = 5000;                         // We should get a response within 5 seconds
            IPEndPoint broadcast = new IPEndPoint(IPAddress.Parse(BroadcastAddress), PortNumber);

            try
            {
                // Build Ping Request Message
                byte[] messageBytes = new byte[4 + ServerName.Length];
                // The name starts after the four header bytes.
                Encoding.ASCII.GetBytes(ServerName, 0, ServerName.Length, messageBytes, 4);

                // The first three bytes are fixed, and the fourth carries the name length.
                messageBytes[0] = 0x05;
                messageBytes[1] = 0xc8;
                messageBytes[2] = 0x64;
                messageBytes[3] = (byte)ServerName.Length;

                // Send ping broadcast
                udpClient.Send(messageBytes, messageBytes.Length, broadcast);

                // Wait for response
                messageBytes = udpClient.Receive(ref broadcast);

                // Parse response
                string response = Encoding.ASCII.GetString(messageBytes);
                // Receive has replaced broadcast with the sender's endpoint, which is why its
                // address is used as the server address. Example: "ACK|9000|8080" gives port 9000
                // and web port 8080.
                string[] components = response.Split('|');


                try
                {
                    if ( components[0] == "ACK" )
                    {
                        int portNumber = int.Parse(components[1]);
                        int webServerPort = 0;

                        // Without a third field the web port stays 0, which ClientThread treats as
                        // no server found.
                        if ( components.Length > 2 )
                        {
                            webServerPort = int.Parse(components[2]);
                        }

                        // Name holds the whole reply text, not only a server name.
                        return new ServerDetails
                        {
                            Name = response,
                            Endpoint = new IPEndPoint(broadcast.Address, portNumber),
                            WebServerPort = webServerPort,
                        };
                    }
                }
                catch
                {

                }
            }
            catch
            {
            
            }
            finally
            {
                udpClient.Close();
            }

            // Reached on a timeout, an error or a non-ACK reply; the socket is already closed by
            // the finally block.
            return null;
        }
    }
}
