/*
 * Defines the link-layer packet header and its byte encoding. Seven fields are written as seven
 * bytes: the checksum first, then source, destination, sequence, acknowledgement, type and payload
 * length. FromArray checks a received frame's length and CRC-8 before splitting off the payload.
 */
using System;
using System.Runtime.InteropServices;
using JalbeNix.Controller.V3;

namespace JalbeNix.Controller.V4
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LinkLayerHeader
    {
        public static readonly byte SIZE = (byte)Marshal.SizeOf<LinkLayerHeader>();

        public byte CheckSum;
        public byte Src;
        public byte Dst;
        public byte Seq;
        public byte Ack;
        public PackageType Type;
        public byte Length;

        /// <summary>
        /// Sequence space this packet consumes: the payload length, plus one if SYN, FIN or DATA is
        /// set. A DATA packet with 5 bytes advances by 6; a bare ACK advances by 0.
        /// </summary>
        public byte SequenceIncrease => (byte)(this.Length + ((this.Type & (PackageType.SYN | PackageType.FIN | PackageType.DATA)) == PackageType.NONE ? 0 : 1));


        public byte[] AsArray()
        {
            var buffer = new byte[Marshal.SizeOf<LinkLayerHeader>()];

            this.ToArray(buffer);
            return buffer;
        }

        public void ToArray(byte[] dest)
        {
            dest[0] = this.CheckSum;
            dest[1] = this.Src;
            dest[2] = this.Dst;
            dest[3] = this.Seq;
            dest[4] = this.Ack;
            dest[5] = (byte)this.Type;
            dest[6] = this.Length;
        }

        /// <summary>
        /// Returns null when the frame is shorter than a header, its length byte disagrees with the
        /// frame size, or the CRC doesn't match. The CRC is computed over every byte after the
        /// checksum byte.
        /// </summary>
        public static LinkLayerHeader? FromArray(byte[] package, out byte[] data)
        {
            data = null;
            if (package == null || package.Length < SIZE)
            {
                return null;
            }
            LinkLayerHeader header = LinkLayerHeader.FromArray(package);
            // The length byte must account exactly for the bytes after the header, so any extra or
            // missing bytes reject the frame.
            if (header.Length + SIZE != package.Length)
            {
                return null;
            }
            if (header.CheckSum != Crc8.crc_8(package, 1, package.Length - 1, 0))
            {
                return null;
            }
            // A zero-length DATA packet yields an empty array, while other empty packets yield
            // null data. This lets callers tell an empty payload from no payload.
            if (header.Length == 0)
            {
                data = header.Type.HasFlag(PackageType.DATA) ? Array.Empty<byte>() : null;
            }
            else
            {
                data = new byte[header.Length];
                Array.Copy(package, SIZE, data, 0, data.Length);
            }
            return header;
        }

        private static LinkLayerHeader FromArray(byte[] header)
        {
            return new LinkLayerHeader
            {
                CheckSum = header[0],
                Src = header[1],
                Dst = header[2],
                Seq = header[3],
                Ack = header[4],
                Type = (PackageType)header[5],
                Length = header[6]
            };
        }
    }
}
