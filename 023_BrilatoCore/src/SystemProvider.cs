using System;
using System.Drawing;
using Native;
using TubeHardware;

namespace Brilato.Core
{
    /// <summary>
    /// Program-wide requests between windows and the main program that do not reference each
    /// other; the main program subscribes, the windows raise.
    /// </summary>
    public class SystemProvider
    {
        public static SystemProvider Instance { get; } = new SystemProvider();

        /// <summary>
        /// Asks the main program to toggle production. The flag is true when the operator asked
        /// for it on a screen (the roll map's production button), false for a remote request.
        /// </summary>
        public event Action<bool> RequestProductionStateChangeEvent = delegate { };

        public void RaiseRequestProductionStateChangeEvent(bool userInitiated)
        {
            RequestProductionStateChangeEvent(userInitiated);
        }

        /// <summary>
        /// The traversing camera's requests and notifications.
        /// </summary>
        public TraversingCameraProvider TraversingCamera { get; } = new TraversingCameraProvider();

        /// <summary>
        /// A modal dialog opens (raised before it is shown) and closes (with its name).
        /// </summary>
        public event Action DialogShownEvent = delegate { };

        public event Action<string> DialogClosedEvent = delegate { };

        public void RaiseBeforeDialogShownEvent()
        {
            DialogShownEvent();
        }

        public void RaiseAfterDialogClosedEventEvent(string name)
        {
            DialogClosedEvent(name);
        }

        /// <summary>
        /// Requests to take a new reference image, to take a new reference image sequence of the
        /// traversing camera, or to drop the sequence taken.
        /// </summary>
        public event Action GrabNewReferenceImageEvent = delegate { };

        public event Action GrabNewReferenceImageSequenceEvent = delegate { };

        public event Action DiscardReferenceImageSequenceEvent = delegate { };

        public void RaiseGrabNewReferenceImageEvent()
        {
            GrabNewReferenceImageEvent();
        }

        public void RaiseGrabNewReferenceImageSequenceEvent()
        {
            GrabNewReferenceImageSequenceEvent();
        }

        public void RaiseDiscardReferenceImageSequenceEvent()
        {
            DiscardReferenceImageSequenceEvent();
        }

        /// <summary>
        /// The information shown about the cameras and the repeat changed.
        /// </summary>
        public event Action UpdateInfosEvent = delegate { };

        public void RaiseUpdateInfosEvent()
        {
            UpdateInfosEvent();
        }

        /// <summary>
        /// The live window of the traversing camera was moved.
        /// </summary>
        public event Action TCLiveWindowPositionChangedEvent = delegate { };

        public void RaiseTCLiveWindowPositionChangedEvent()
        {
            TCLiveWindowPositionChangedEvent();
        }

        public event Action MeasurementZoneSettingsChangedEvent = delegate { };

        /// <summary>
        /// Debug controls are shown (true) or hidden.
        /// </summary>
        public event Action<bool> ToggleDebugButtons = delegate { };
    }

    /// <summary>
    /// Requests and notifications around the traversing camera between its control window, the
    /// main program and the camera thread.
    /// </summary>
    public class TraversingCameraProvider
    {
        public delegate void ImageSequenceReadyHandler(ExclusiveNativeBuffer referenceImageSequence, int currentImage, int totalImages, bool complete,
            ExclusiveNativeBuffer ringBuffer, int repeatTopLine, int ledCodeTopLine, int usedRows, int usedColumns);

        public event ImageSequenceReadyHandler ImageSequenceReady = delegate { };

        public void RaiseImageSequenceReadyEvent(ExclusiveNativeBuffer referenceImageSequence, int currentImage, int totalImages, bool complete,
            ExclusiveNativeBuffer ringBuffer, int repeatTopLine, int ledCodeTopLine, int usedRows, int usedColumns)
        {
            ImageSequenceReady(referenceImageSequence, currentImage, totalImages, complete, ringBuffer, repeatTopLine, ledCodeTopLine, usedRows, usedColumns);
        }

        public event Action<Rectangle> RegistrationAreaChanged = delegate { };

        public void RaiseRegistrationAreaChangedEvent(Rectangle registrationArea)
        {
            RegistrationAreaChanged(registrationArea);
        }

        public event Action ForceTakeNewReferenceImage = delegate { };

        public void RaiseForceTakeNewreRerenceImageEvent()
        {
            ForceTakeNewReferenceImage();
        }

        /// <summary>
        /// The stepper motor starts towards, or stopped at, a position in millimetres.
        /// </summary>
        public event Action<double> StepperMotorStarted = delegate { };

        public event Action<double> StepperMotorStopped = delegate { };

        public void RaiseStepperMotorStartedEvent(double targetPositionInMm)
        {
            StepperMotorStarted(targetPositionInMm);
        }

        public void RaiseStepperMotorStoppedEvent(double currentPositionInMm)
        {
            StepperMotorStopped(currentPositionInMm);
        }

        /// <summary>
        /// The trigger offset is moved by a delta, or set, in millimetres (with the distance
        /// between images, the encoder resolution and, when set, the correction factor).
        /// </summary>
        public event Action<double, double, double> ChangeTriggerOffsetInMm = delegate { };

        public event Action<double, double, double, double> SetTriggerOffsetInMm = delegate { };

        public void RaiseChangeTriggerOffsetInMmEvent(double delta_mm, double distanceBetweenImages_mm, double encoderResolution_mm)
        {
            ChangeTriggerOffsetInMm(delta_mm, distanceBetweenImages_mm, encoderResolution_mm);
        }

        /// <summary>
        /// The distance between the images is to be sent to the controller again.
        /// </summary>
        public event Action<ResetTriggerOffsetControl> SendDistanceBetweenImages = delegate { };

        public event Action<int, ResetTriggerOffsetControl> DebugSendDistanceBetweenImages = delegate { };

        public void RaiseSendDistanceBetweenImagesEvent(ResetTriggerOffsetControl resetTriggerOffsetControl)
        {
            SendDistanceBetweenImages(resetTriggerOffsetControl);
        }

        /// <summary>
        /// What the controller reports back about trigger offset, distance between images and
        /// special modes.
        /// </summary>
        public event NotifyUpdateTriggerOffsetHandler NotifyUpdateTriggerOffset = delegate { };

        public event NotifyUpdateDistanceBetweenImagesHandler NotifyUpdateDistanceBetweenImages = delegate { };

        public event NotifyUpdateSpecialModesHandler NotifyUpdateSpecialModes = delegate { };

        public void RaiseNotifyUpdateTriggerOffsetEvent(bool fullResolution, int encoderPulses)
        {
            NotifyUpdateTriggerOffset(fullResolution, encoderPulses);
        }

        public void RaiseNotifyUpdateDistanceBetweenImagesEvent(bool fullResolution, int encoderPulses, ResetTriggerOffsetControl resetTriggerOffsetControl)
        {
            NotifyUpdateDistanceBetweenImages(fullResolution, encoderPulses, resetTriggerOffsetControl);
        }

        public void RaiseNotifyUpdateSpecialModesEvent(bool fullResolution, ushort currentDistanceBetweenImages_EncoderPulses)
        {
            NotifyUpdateSpecialModes(fullResolution, currentDistanceBetweenImages_EncoderPulses);
        }

        public event Action CylinderSettingsChangedEvent = delegate { };

        public event Action CameraPositionCalibrationActivated = delegate { };

        public event Action<double> CalibrationReady = delegate { };

        public event Action NumberOfReferenceImagesTakenSinceLastProgramResetChanged = delegate { };
    }
}
