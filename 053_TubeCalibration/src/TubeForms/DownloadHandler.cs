/*
 * Receives an image over a link-layer socket by handshake: StartDownload resets state and sends
 * 0x00, the first four-byte packet gives the size, each later packet is appended and acknowledged
 * with 0x01, and an empty packet ends the transfer by filling Data and closing the socket.
 */
using System.IO;
using JalbeNix.Controller.V4;
using JalbeNix.Controller.V4.SocketHandling;

namespace TubeForms
{
    public class DownloadHandler : ISocketHandler
    {
        public DownloadHandler(LinkLayerSocketManager manager, byte socket)
        {
            Socket = manager.Open(socket, 0);
        }

        public LinkLayerSocket Socket { get; private set; }

        public int ImageSize { get; private set; }
        public int Transferred { get; private set; }
        public byte[] Data { get; private set; }
        private MemoryStream m_Data;

        public void StartDownload()
        {
            if (this.Socket.State == SocketState.CLOSED)
                this.Socket.Open();
            Data = null;
            Transferred = 0;
            ImageSize = 0;
            Socket.Send(new byte[] { 0x00 });
        }

        public void Received(byte[] data)
        {
            if (data != null)
            {
                // The ImageSize check means a four-byte packet arriving after the size is known is
                // stored as image data.
                if ((data.Length == 4) && (ImageSize == 0))
                {
                    // Little-endian: bytes 00 10 00 00 give 0x1000, which is 4096.
                    ImageSize = (int)data[0] + (((int)data[1]) << 8) + (((int)data[2]) << 16) + (((int)data[3]) << 24);
                    Transferred = 0;
                    m_Data = new MemoryStream();
                    Socket.Send(new byte[] { 0x01 });
                }
                else if (data.Length > 0)
                {
                    m_Data.Write(data, 0, data.Length);
                    Socket.Send(new byte[] { 0x01 });
                    Transferred += data.Length;
                }
                else
                {
                    // Data stays null until this empty packet arrives.
                    Data = m_Data.ToArray();
                    Socket.Close();
                }
            }
        }
    }
}
