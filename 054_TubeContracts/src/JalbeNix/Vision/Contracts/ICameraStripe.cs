using System;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// A stripe with acquisition metadata added to the raw buffer.
    /// </summary>
    public interface ICameraStripe : ISimpleCameraStripe
    {
        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        TimeSpan TimeStamp { get; }

        /// <summary>
        /// Gets the frame ID.
        /// </summary>
        /// <value>The frame ID.</value>
        Int64 FrameID { get; }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        int ID { get; }

        /// <summary>
        /// Gets the missed frames.
        /// </summary>
        /// <value>The missed frames.</value>
        int MissedFrames { get; }


        /// <summary>
        /// Write the Content of the Image to the given file.
        /// If file not exists the file will be created
        /// </summary>
        /// <param name="fileName">The name of the File</param>
        void ToBitmap(string fileName);
    }
}
