/*
 * Detection logic failures as flags in the second byte; they match NumberRecognitionErrorId's
 * NumberConversionFailed and EvaluationFailed values.
 */
namespace TubeContracts.Enums
{
    [System.Flags]
    public enum DetectionLogicError
    {
        Success = 0,
        NumberConversionFailed = 0b00000001_00000000,               // 256
        EvaluationFailed = 0b00000010_00000000,                     // 512

        // mask for all defects
        Mask = 0b00000011_00000000, // 768
    }

}
