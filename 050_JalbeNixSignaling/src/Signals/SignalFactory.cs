using System.Runtime.CompilerServices;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Signals
{
    internal static class SignalFactory
    {
        /// <summary>
        /// Creates the inspection signal.
        /// </summary>
        /// <param name="repeat">The repeat of the signal position</param>
        /// <param name="image">The image of the signal position</param>
        /// <param name="types">The signal type</param>
        /// <returns>Created ISignal type depending on the signal type.</returns>
        public static JalbeNix.Signaling.Interface.ISignal CreateSignal(int repeat, int image, SignalTypes types)
        {
            // Any type without the QLink bit becomes a plain signal placed at the image position,
            // with no extra offsets.
            if (!types.HasFlag(SignalTypes.QLink))
            {
                return new InspectionSignal(repeat, image) {Types = types};
            }

            // Every QLink waste value keeps the QLink bit, so all of them reach this branch.
            if (types.HasFlag(SignalTypes.QLinkWaste | SignalTypes.QLink))
            {
                return new QLinkWasteSignal(repeat, image) {Types = types};
            }

            return new QLinkDefectSignal(repeat, image) {Types = types};
        }

        /// <summary>
        /// Creates the immediate signal at the last camera stripe.
        /// </summary>
        /// <param name="types">The signal type.</param>
        public static JalbeNix.Signaling.Interface.ISignal CreateImmediateSignal(SignalTypes types)
        {
            // Immediate signals are placed at the last camera stripe's signal line, not at a
            // repeat/image position.
            ICameraInfoService cameraService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
            // Exact equality: Calibration combined with any other flag yields a plain
            // InspectionSignal, and the brake is not started.
            if (types == SignalTypes.Calibration)
            {
                return new CalibrationSignal(cameraService.LastCameraStripe.SignalLine) {Types = types};
            }

            return new InspectionSignal(cameraService.LastCameraStripe.SignalLine) {Types = types};
        }
    }
}
