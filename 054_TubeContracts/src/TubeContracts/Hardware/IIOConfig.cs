using JalbeNix.Controller.Contracts;
using System;

namespace TubeContracts.Hardware
{
    /// <summary>
    /// Output pins are handled as IOPins bit masks.
    /// </summary>
    public interface IIOConfig
    {
        /// <summary>
        /// Raised with the new pin state when the IO changes.
        /// </summary>
        event Action<IOPins> IOChanged;
        event Action<bool> TriggerDisabledChanged;

        /// <summary>
        /// The output state as last recorded by this instance.
        /// </summary>
        IOPins CurrentOutputs { get; }

        /// <summary>
        /// force asks for a refresh even when nothing seems to have changed.
        /// </summary>
        void Refresh(bool force = false);

        /// <summary>
        /// Sets the io.
        /// </summary>
        /// <param name="mask"> The mask for which values to modify.</param>
        /// <param name="sendIfChanged">
        /// Flag indicating whether testamateController should be called at the end in case
        /// an output bit was changed.
        /// </param>
        void SetIO(IOPins mask, bool sendIfChanged = false);

        /// <summary>
        /// Sets the io.
        /// </summary>
        /// <param name="mask"> The pins to be modified</param>
        /// <param name="high"> within the pins to be modified, which bits should be set high</param>
        /// <param name="sendIfChanged">
        /// Flag indicating whether testamateController should be called at the end in case
        /// an output bit was changed.
        /// </param>
        void SetIO(IOPins mask, bool high, bool sendIfChanged);

        /// <summary>
        /// Resets the i og.
        /// </summary>
        /// <param name="mask"> The mask for which values to modify.</param>
        /// <param name="sendIfChanged">
        /// Flag indicating whether testamateController should be called at the end in case
        /// an output bit was changed.
        /// </param>
        void ResetIO(IOPins mask, bool sendIfChanged = false);

        /// <summary>
        /// Clears the io.
        /// </summary>
        void ClearIO(bool refresh = true);

        /// <summary>
        /// The mask determines which IO are
        /// excluded
        /// from being cleared via
        /// ClearIO.
        /// </summary>
        void SetClearIOIgnoreMask(IOPins pins);
    }
}
