using System.Collections.Generic;
using JalbeNix.Controller.Contracts;

namespace JalbeNix.Controller.Tests
{
    /// <summary>
    /// Stands in for the camera bus: records every frame written and every read request, and
    /// answers reads from a script (no scripted reply = failed bus read).
    /// </summary>
    class RecordingWriter : II2CWriter
    {
        public readonly List<byte[]> Written = new List<byte[]>();
        public readonly List<byte[]> ReadRequests = new List<byte[]>();
        public readonly Queue<byte[]> Replies = new Queue<byte[]>();

        public void Write(byte[] data)
        {
            Written.Add((byte[])data.Clone());
        }

        public bool Read(byte[] request, out byte[] response)
        {
            ReadRequests.Add((byte[])request.Clone());
            return Read(out response);
        }

        public bool Read(out byte[] response, int len = 2)
        {
            response = Replies.Count > 0 ? Replies.Dequeue() : null;
            return response != null;
        }

        public void Reset()
        {
        }

        public object SyncObject { get; } = new object();

        public int MaxPackageLen => 32;

        /// <summary>V3 words as sent: low byte first.</summary>
        public List<int> Words()
        {
            return Written.ConvertAll(b => b[0] | (b[1] << 8));
        }
    }
}
