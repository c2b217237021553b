namespace TubeContracts.Configuration.EagleView
{
    public interface IUserInterface
    {
        bool CylinderLengthInputUnitIsTeeth { get; set; }

        int ProcessingAreaTransparencyPercentage { get; set; }

        /// <summary>
        /// Controls the update period of the reference image sequence
        /// </summary>
        int ReferenceSequenceUpdateTimerIntervalInSeconds { get; set; }

        int RotationToggleIndex { get; set; }
        double StepperMotorCorrectionFactor { get; set; }

        bool KeepDetailImageCentered { get; set; }
    }
}
