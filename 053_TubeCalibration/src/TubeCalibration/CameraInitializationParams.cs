namespace TubeCalibration
{
    using System;

    /// <summary>
    /// Equals compares every field including the per-camera offsets, but GetHashCode uses only
    /// three of them. Equal objects still get equal hashes.
    /// </summary>
    internal class CameraInitializationParams : IEquatable<CameraInitializationParams>
    {
        #region members
        private readonly int[] m_stripeOffsets;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInitializationParams"/> class.
        /// </summary>
        /// <param name="stripeModeEnabled">if set to <c>true</c> [stripe mode enabled].</param>
        /// <param name="stripeHeight">Height of the stripe.</param>
        /// <param name="globalStripeOffset">The global stripe offset.</param>
        /// <param name="stripeOffsets">The stripe offsets.</param>
        /// <param name="isSimuCam">if set to <c>true</c> [is sim cam].</param>
        public CameraInitializationParams(bool stripeModeEnabled, int stripeHeight, int globalStripeOffset, int[] stripeOffsets, bool isSimuCam)
        {
            StripeModeEnabled = stripeModeEnabled;
            StripeHeight = stripeHeight;
            GlobalStripeOffset = globalStripeOffset;
            IsSimuCam = isSimuCam;
            // The array is stored without copying, so the caller and this object share it; Clone
            // makes an independent copy.
            m_stripeOffsets = stripeOffsets;
        }
        #endregion

        #region properties

        /// <summary>
        /// The exact stripe height given at camera initialization.
        /// </summary>
        /// <value>
        /// The height of the stripe.
        /// </value>
        public int StripeHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// The starting offsetY of the buffer over the whole area.
        /// </summary>
        public int GlobalStripeOffset
        {
            get;
            // Publicly settable, unlike the other properties, so it can change after the object
            // has been compared or hashed.
            set;
        }
        /// <summary>
        /// Gets a value indicating whether [stripe mode enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [stripe mode enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool StripeModeEnabled
        {
            get;
            private set;
        }

        public bool IsSimuCam { get; private set; }
        #endregion

        #region stripeOffset gets/sets

        public int GetStripeOffset(int camID)
        {
            return m_stripeOffsets[camID];
        }

        public int[] GetStripeOffsets()
        {
            var returnValue = new int[m_stripeOffsets.Length];
            Array.Copy(m_stripeOffsets, returnValue, m_stripeOffsets.Length);
            return returnValue;
        }

        public int SetStripeOffset(int camID, int offset)
        {
            return m_stripeOffsets[camID] = offset;
        }

        public void SetStripeOffsets(int[] stripeOffsets)
        {
            // Copies into the existing array; an input longer than the stored array throws
            // IndexOutOfRangeException, and a shorter one leaves the remaining entries unchanged.
            for (int i = 0; i < stripeOffsets.Length; i++)
            {
                m_stripeOffsets[i] = stripeOffsets[i];
            }
        }
        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            // Objects of other types convert to null, so Equals returns false for them.
            return Equals(obj as CameraInitializationParams);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(StripeHeight, GlobalStripeOffset, StripeModeEnabled);
        }

        public static bool operator ==(CameraInitializationParams left, CameraInitializationParams right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(CameraInitializationParams left, CameraInitializationParams right)
        {
            return !(left == right);
        }

        public bool Equals(CameraInitializationParams other)
        {
            if (ReferenceEquals(other, null) || other.m_stripeOffsets.Length != m_stripeOffsets.Length)
                return false;
            for (int i = 0; i < m_stripeOffsets.Length; i++)
            {
                if (m_stripeOffsets[i] != other.m_stripeOffsets[i])
                {
                    return false;
                }
            }

            return StripeHeight == other.StripeHeight && GlobalStripeOffset == other.GlobalStripeOffset && StripeModeEnabled == other.StripeModeEnabled && IsSimuCam == other.IsSimuCam;
        }
        #endregion

        #region Helper methods

        public CameraInitializationParams Clone()
        {
            var stripeOffset = new int[m_stripeOffsets.Length];
            Array.Copy(m_stripeOffsets, stripeOffset, m_stripeOffsets.Length);
            return new CameraInitializationParams(StripeModeEnabled, StripeHeight, GlobalStripeOffset, stripeOffset, IsSimuCam);
        }
        #endregion
    }
}
