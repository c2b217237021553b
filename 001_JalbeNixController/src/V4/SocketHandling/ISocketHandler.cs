/*
 * Exposes a LinkLayerSocket and accepts received byte arrays.
 */
using System;

namespace JalbeNix.Controller.V4.SocketHandling
{
    public interface ISocketHandler
    {
        LinkLayerSocket Socket { get; }

        void Received(Byte[] data);
    }

}
