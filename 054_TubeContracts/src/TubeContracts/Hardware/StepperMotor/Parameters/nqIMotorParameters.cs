/*
 * Integer settings in forward and reverse pairs; nqIStallParameters declares these same twelve
 * properties again after its own, with no shared base interface between the two.
 */
namespace TubeContracts.Hardware.StepperMotor.Parameters
{
    public interface nqIMotorParameters
    {
        int Ihold_Forward { get; set; }
        int Ihold_Reverse { get; set; }
        int Irun_Forward { get; set; }
        int Irun_Reverse { get; set; }
        int Vmax_Forward { get; set; }
        int Vmax_Reverse { get; set; }
        int Vmin_Forward { get; set; }
        int Vmin_Reverse { get; set; }
        int Acc_Forward { get; set; }
        int Acc_Reverse { get; set; }
        int AccShape_Forward { get; set; }
        int AccShape_Reverse { get; set; }
    }
}
