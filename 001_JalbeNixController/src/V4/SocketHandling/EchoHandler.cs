/*
 * Opens a socket to address 1 with an automatically chosen source and sends strings over it as
 * UTF-8. If the socket has closed, it is reopened first. Received data is ignored.
 */
using System.Text;

namespace JalbeNix.Controller.V4.SocketHandling
{
    public class EchoHandler : ISocketHandler
    {
        public LinkLayerSocket Socket { get; private set; }

        public EchoHandler(LinkLayerSocketManager manager)
        {
            this.Socket = manager.Open(1, 0);
        }

        public void Send(string data)
        {
            if (this.Socket.State == SocketState.CLOSED)
            {
                this.Socket.Open();
            }
            // Until the handshake reaches ESTABLISHED, Send returns false and the text is not
            // sent; the result is not checked here.
            this.Socket.Send(Encoding.UTF8.GetBytes(data));
        }

        public void Received(byte[] data)
        {
        }
    }
}
