namespace TubeForms
{
    using System;
    using System.Linq;
    using System.Threading;

    using JalbeNix.Controller.V4;
    using JalbeNix.Controller.V4.SocketHandling;

    /// <summary>
    /// Helper class for data transfer to controller
    /// </summary>
    public class UploadHandler : ISocketHandler
    {
        /// <summary>
        /// Reference to image data that is sent to the controller
        /// </summary>
        private byte[] m_Image;

        /// <summary>
        /// Gets or sets the Link Layer Socket that is used for communication with the controller
        /// </summary>
        public LinkLayerSocket Socket { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadHandler"/> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="socket">The socket.</param>
        public UploadHandler(LinkLayerSocketManager manager, byte socket)
        {
            Socket = manager.Open(socket, 0);
        }

        /// <summary>
        /// Set to Uploading by StartUpload and moved to Error or Success only by Received; Stop
        /// never changes it.
        /// </summary>
        public UploadResult State { get; private set; }

        /// <summary>
        /// Byte offset reported by the controller in its last 4-byte reply, used as the start of
        /// the next block to send.
        /// </summary>
        public uint Transferred { get; private set; }

        /// <summary>
        /// Starts the upload of a binary.
        /// </summary>
        /// <param name="image">The image.</param>
        public void StartUpload(byte[] image)
        {
            // The socket is reopened here so an upload can be started again after Received closed
            // it on a 0x02 reply.
            if (this.Socket.State == SocketState.CLOSED)
            {
                this.Socket.Open();
            }

            this.m_Image = image;
            // Opcode 0x00 asks the controller for its current offset; the blocks are only sent in
            // reply to that, from Received.
            this.Socket.Send(new byte[] { 0x00 });
            this.Transferred = 0;
            this.State = UploadResult.Uploading;
        }

        /// <summary>
        /// Reopens the socket if needed, waits up to about 1.1 s (11 polls of 100 ms) for it to be
        /// established, then sends opcode 0x02. Returns false on timeout.
        /// </summary>
        public bool Stop()
        {
            // A socket in any state other than Established or Closed is closed first, so the Open
            // below starts from a known state.
            if (Socket.State != SocketState.ESTABLISHED && Socket.State != SocketState.CLOSED)
            {
                Socket.Close();
            }

            if (Socket.State != SocketState.ESTABLISHED)
            {
                Socket.Open();
            }

            int counter = 0;

            while (Socket.State != SocketState.ESTABLISHED)
            {
                System.Threading.Thread.Sleep(100);
                counter++;
                if (counter > 10)
                {
                    return false; // timeout
                }
            }

            return Socket.Send(new byte[] { 0x02 });
        }

        public void Received(byte[] data)
        {
            if (data != null)
            {
                if (data.Length == 4)
                {
                    // Little-endian decode: the bytes 0x10 0x01 0x00 0x00 give 272.
                    Transferred = (uint)((data[0]) | (data[1] << 8) | (data[2] << 16) | (data[3] << 24));
                    // An all-ones offset (0xFFFFFFFF) is the controller's error signal. It is
                    // tested before the length check, because otherwise it would count as past the
                    // end and report Success.
                    if (Transferred == uint.MaxValue) State = UploadResult.Error;
                    else if (Transferred < m_Image.Length)
                    {
                        // A block is one opcode byte plus at most 240 data bytes; with 1000 bytes
                        // and an offset of 960, the block is 1 + 40 bytes.
                        byte[] block = new byte[1 + Math.Min(240, m_Image.Length - Transferred)];
                        block[0] = 0x01;
                        Array.Copy(m_Image, Transferred, block, 1, block.Length - 1);
                        this.Socket.Send(block);
                    }
                    else State = UploadResult.Success;
                }
                else if ((data.Length == 1) && (data[0] == 0x02))
                {
                    // A single 0x02 byte is the controller's reply to Stop.
                    this.Socket.Close();
                }
            }
        }
    }
}
