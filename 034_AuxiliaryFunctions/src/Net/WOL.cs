/*
 * Sends a Wake-on-LAN magic packet. The MAC text becomes 102 bytes, six 0xFF bytes followed by
 * sixteen copies of the six MAC bytes, sent by UDP to a broadcast address.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;

namespace AuxiliaryFunctions.Net
{
    public static class WOL
    {
        public static void WakeUp(string macAddress, string address)
        {
            byte[] packet = GetWakeUpPackage(macAddress);

            // The last dot-separated number becomes 255, turning a host address into the broadcast
            // address of its /24 network. The socket needs the broadcast option for this send.
            address = Regex.Replace(address, @"\.\d+$", ".255");

            using (UdpClient client = new UdpClient())
            {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                client.Connect(IPAddress.Parse(address), 12287);
                client.Send(packet, packet.Length);
            }
        }

        private static byte[] GetWakeUpPackage(string macAddress)
        {
            // After ':' and '-' are removed exactly 12 hex digits must remain. A non-hex pair
            // later throws FormatException from byte.Parse.
            macAddress = macAddress.Replace(":", "").Replace("-", "").Trim();
            if (macAddress.Length != 12)
                throw new ArgumentException("MAC address needs to be 12 bytes long. Bytes may be separated by ':'");

            //Build Magic packet
            // 6 * '255' followed by 16 x MAC address
            byte[] packet = new byte[17 * 6];
            int offset = 0;

            //Fill first 6 bytes with 255
            for (int i = 0; i < 6; i++)
                packet[offset++] = 255;

            //Fill remainder with mac address
            for (int i = 0; i < 16; i++)
            {
                // Index restarts at zero so each copy begins with the first MAC byte.
                int index = 0;
                for (int j = 0; j < 6; j++)
                {
                    packet[offset++] = byte.Parse(macAddress.Substring(index, 2), NumberStyles.HexNumber);
                    index += 2;
                }
            }

            return packet;
        }
    }
}
