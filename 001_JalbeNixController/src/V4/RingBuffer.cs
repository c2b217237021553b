/*
 * Fixed-size byte queue: AppendByte writes at one index and HasByte reads at another. Both wrap at
 * the array end and both lock on the data array.
 */
namespace JalbeNix.Controller.V4
{
    public class RingBuffer
    {
        private int m_WriteIndex = 0;
        private int m_ReadIndex = 0;
        private byte[] m_Data;

        public RingBuffer(byte size)
        {
            this.m_Data = new byte[size];
        }
        public void AppendByte(byte val)
        {
            lock (this.m_Data)
            {
                this.m_Data[this.m_WriteIndex++] = val;
                if (this.m_WriteIndex >= this.m_Data.Length)
                {
                    // The write index wraps to 0 at the array end, reusing the buffer from the
                    // start.
                    this.m_WriteIndex = 0;
                }
            }
        }

        public bool HasByte(out byte val)
        {
            lock (this.m_Data)
            {
                if (this.Available < 1)
                {
                    val = default(byte);
                    return false;
                }

                val = this.m_Data[this.m_ReadIndex++];
                if (this.m_ReadIndex >= this.m_Data.Length)
                {
                    this.m_ReadIndex = 0;
                }
                return true;
            }
        }

        /// <summary>
        /// Counts the bytes between the read and write indices. For example, size 8 with read 6 and
        /// write 2 gives 8-6+2=4. Equal indices mean the buffer is empty.
        /// </summary>
        private int Available { get { return this.m_ReadIndex > this.m_WriteIndex ? this.m_Data.Length - this.m_ReadIndex + this.m_WriteIndex : this.m_WriteIndex - this.m_ReadIndex;  } }
    }
}
