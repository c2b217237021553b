using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Signals
{
    /// <summary>
    /// Represents a signal that triggers an action on a specific repeat.
    /// </summary>
    public class InspectionSignal : JalbeNix.Signaling.Interface.ISignal
    {
        /// <summary>
        /// Shared by all signals and advanced only through Interlocked.Increment, so IDs stay
        /// unique across threads; the first ID handed out is 1.
        /// </summary>
        private static int s_SignalIDCounter = default;

        /// <summary>
        /// The settings are unfortunately needed quite often...static gets resolved only once
        /// </summary>
        internal static ISignalQueueSettings s_Settings = ServiceExtensions.Settings[SettingsType.SignalQueue] as ISignalQueueSettings;

        /// <summary>
        /// The logger.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created lazily in SetState, so signals whose consumers keep no state carry no
        /// dictionary.
        /// </summary>
        private Dictionary<uint, object> m_ConsumerState;
        /// <summary>
        /// Each consumer owns one bit; a signal counts as consumed for a mask only when every bit
        /// of that mask is set.
        /// </summary>
        private uint m_handledConsumers;
        private uint m_startedConsumers;

        public SignalTypes Types { get; set; }

        /// <summary>
        /// The fractional part is dropped when deriving the repeat, then both positions are
        /// overwritten with the exact value, so e.g. 12.75 keeps Repeat 13 from GetRepeat only
        /// briefly before ending at 12.75.
        /// </summary>
        public InspectionSignal(double signalPosition) : this((int) signalPosition, Settings.ImagesPerLane)
        {
            StopPosition = SignalPosition = signalPosition;
        }

        /// <summary>
        /// Only this constructor assigns an ID; signals built from a position or a signal line keep
        /// ID 0.
        /// </summary>
        public InspectionSignal(int repeat, int image)
        {
            Repeat = repeat;
            StopPosition = SignalPosition = GetRepeat(repeat, image);
            ID = NextSignalID;
        }

        public InspectionSignal(long signalLine)
        {
            // Repeat is the truncated stop position, e.g. 7.6 gives Repeat 7.
            StopPosition = SignalPosition = Settings.SignalLineToRepeat(signalLine);
            Repeat = (int) StopPosition;
        }

        public LaneType LaneMask { get; set; }

        public uint EventMask { get; set; }

        public bool Skipped { get; set; }

        public virtual bool Disabled => false;

        public double SignalPosition { get; private set; }

        public int Repeat { get; private set; }

        public int ID { get; private set; }

        /// <summary>
        /// The repeat position the machine should be moved (continues inspection) or stopped (while processing)
        /// For QLink signals this can differ from the SignalPosition as the signal can arrive on the camera strip
        /// before the slecetd lane is seen by the defect cameras, i.e. is ready for processing.
        /// </summary>
        public double StopPosition { get; protected internal set; }

        /// <summary>
        /// Nexts the identifier.
        /// </summary>
        private static int NextSignalID => Interlocked.Increment(ref s_SignalIDCounter);

        /// <summary>
        /// Retries the lookup while the cached value is null, so a signal created before the
        /// settings are registered can still pick them up later.
        /// </summary>
        protected static ISignalQueueSettings Settings =>
            s_Settings ?? (s_Settings = ServiceExtensions.Settings[SettingsType.SignalQueue] as ISignalQueueSettings);

        public bool HasStarted(uint mask)
        {
            // True if any bit of the mask has started, unlike WasConsumed, which needs all bits.
            return (m_startedConsumers & mask) > 0;
        }

        public virtual void SetStarted(uint mask)
        {
            m_startedConsumers |= mask;
        }

        public void SetConsumed(uint mask)
        {
            m_handledConsumers |= mask;
        }

        internal void ResetConsumed(uint mask)
        {
            m_handledConsumers &= ~mask;
        }

        public bool WasConsumed(uint mask)
        {
            // An empty mask always counts as consumed, because 0 & x == 0.
            return (m_handledConsumers & mask) == mask;
        }

        public void SetState(uint consumer, object state)
        {
            if (m_ConsumerState == null)
            {
                m_ConsumerState = new Dictionary<uint, object>();
            }

            m_ConsumerState[consumer] = state;
        }

        public object GetState(uint consumer)
        {
            if (m_ConsumerState == null)
            {
                return null;
            }

            if (m_ConsumerState.TryGetValue(consumer, out var o))
            {
                return o;
            }

            return null;
        }

        internal InspectionSignal Clone()
        {
            // Shallow copy: the clone shares the consumer state dictionary with the original, but
            // the consumer bit fields are copied.
            return (InspectionSignal) MemberwiseClone();
        }


        /// <summary>
        /// Gets the repeat depending on the image of the lane
        /// </summary>
        /// <param name="repeat">The repeat in which the lane was seen.</param>
        /// <param name="image">The image on which the lane was seen (between 1 and Settings.ImagesPerLane)</param>
        private static double GetRepeat(int repeat, int image)
        {
            // Without settings, or with zero images per lane, the position falls at the end of the
            // repeat (repeat + 1), which matches the last image of that repeat.
            if (Settings == null || Settings.ImagesPerLane == 0)
            {
                return repeat + 1;
            }

            // Out-of-range images are clamped to the last image, not rejected, so the signal lands
            // at the end of its repeat.
            if (image < 1)
            {
                log.Warn("Image shall be greater than zero. Taking {0}.", Settings.ImagesPerLane);
                image = Settings.ImagesPerLane;
            }

            if (image > Settings.ImagesPerLane)
            {
                log.Warn("Image={0} shall be less or equal ImagesPerLane={1}. Taking {1}.", image, Settings.ImagesPerLane);
                image = Settings.ImagesPerLane;
            }

            // The image gives the fraction within the repeat, e.g. repeat 5, image 2 of 4 gives
            // 5.5; image == ImagesPerLane gives 6.0.
            return repeat + (double) image / Settings.ImagesPerLane;
        }

        public override string ToString()
        {
            return $"Repeat: {Repeat}, StopPosition: {StopPosition}, SignalPosition: {SignalPosition}, Types: {Types}";
        }
    }
}
