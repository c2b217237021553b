/*
 * Stands for one native image buffer in the capture sequence. It keeps the memory id and the
 * sequence. The camera fills Data and TimeStamp after each image, and Unlock hands the buffer back
 * to the sequence for reuse.
 */
using System;
using JalbeNix.Vision.Contracts;
using uEye;

namespace JalbeNix.IDS.Ueye
{
    public class CameraStripe : ICameraStripe, ISimpleCameraStripe
    {
        private int memoryID;
        private MemorySequence sequence;

        public CameraStripe(MemorySequence ueyeSequence, int ueyeMemoryID)
        {
            memoryID = ueyeMemoryID;
            sequence = ueyeSequence;
        }

        public IntPtr Data { get; set; }
        public TimeSpan TimeStamp { get; set; }

        public int ID
        {
            get { return memoryID; }
        }

        public long FrameID { get; set; }
        public int MissedFrames
        {
            get { return 0; }
        }

        /// <summary>
        /// Not supported: the stripe holds only a memory id, not the image format.
        /// </summary>
        public void ToBitmap(string fileName)
        {
            throw new NotImplementedException();
        }

        public void Unlock(string reason)
        {
            // Unlocks by this stripe's memory id.
            sequence.Unlock(memoryID);
        }
    }
}
