using System;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Raw image buffer. The buffer stays locked until Unlock is called.
    /// </summary>
    public interface ISimpleCameraStripe
    {
        /// <summary>
        /// Gets the Image Address of BufferID
        /// </summary>
        /// <value>The data.</value>
        IntPtr Data { get;}

        /// <summary>
        /// Unlock the BufferID
        /// </summary>
        void Unlock(string reason);
    }
}
