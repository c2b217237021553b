/*
 * Fetches controller version fields over a link-layer socket as a chain of requests.
 * RequestControllerVersions sends request byte 0. Each reply stores its field and asks for the
 * next one, until the communication version byte ends the chain. Replies carry the field, a length
 * byte and that many bytes, and the results build up in ControllerInfos.
 */
using System.Text;
using JalbeNix.Controller.Contracts;

namespace JalbeNix.Controller.V4.SocketHandling
{
    public class VersionHandler : ISocketHandler
    {
        /// <summary>
        /// Byte values sent as requests and echoed as the first reply byte; their order from 0
        /// upward defines the chain.
        /// </summary>
        private enum RequestedVersion : byte
        {
            GIT_REVISION,
            GIT_DATE,
            GIT_BRANCH,
            GIT_TAG,
            COMMS_VERSION
        }

        public LinkLayerSocket Socket { get; private set; }
        public ControllerInfos ControllerInfos { get; set; } = new ControllerInfos();

        public VersionHandler(LinkLayerSocketManager manager, byte socket)
        {
            this.Socket = manager.Open(socket, 0);
        }

        public bool RequestControllerVersions()
        {
            if (this.Socket.State == SocketState.CLOSED)
            {
                this.Socket.Open();
            }
            // A single zero byte requests GIT_REVISION and starts the chain.
            return this.Socket.Send(new byte[1]);
        }

        public void Received(byte[] data)
        {
            // Replies shorter than two bytes, or whose length byte doesn't match the remaining
            // bytes, are ignored. For example, [3, 2, 'v', '1'] is a valid GIT_TAG reply holding
            // "v1".
            if (data != null && data.Length > 1)
            {
                var requestedVersion = (RequestedVersion)data[0];
                var length = data[1];

                if (data.Length - 2 == length)
                {
                    string version = null;
                    // COMMS_VERSION carries a raw number in data[2], so it is not decoded as ASCII
                    // text.
                    if (requestedVersion != RequestedVersion.COMMS_VERSION)
                    {
                        version = Encoding.ASCII.GetString(data, 2, length);
                    }

                    // A field value outside the enum matches no case and nothing is stored.
                    switch (requestedVersion)
                    {
                        case RequestedVersion.GIT_REVISION:
                            this.ControllerInfos.Revision = version;
                            // The next request is sent from inside Received. If Send returns
                            // false, the chain stops there, because nothing retries it.
                            this.Socket.Send(new byte[] { (byte)RequestedVersion.GIT_DATE });
                            break;
                        case RequestedVersion.GIT_DATE:
                            this.ControllerInfos.Date = version;
                            this.Socket.Send(new byte[] { (byte)RequestedVersion.GIT_BRANCH });
                            break;
                        case RequestedVersion.GIT_BRANCH:
                            this.ControllerInfos.Branch = version;
                            this.Socket.Send(new byte[] { (byte)RequestedVersion.GIT_TAG });
                            break;
                        case RequestedVersion.GIT_TAG:
                            this.ControllerInfos.Tag = version;
                            this.Socket.Send(new byte[] { (byte)RequestedVersion.COMMS_VERSION });
                            break;
                        case RequestedVersion.COMMS_VERSION:
                            this.ControllerInfos.CommunicationVersion = data[2];
                            break;
                    }
                }
            }
        }
    }
}
