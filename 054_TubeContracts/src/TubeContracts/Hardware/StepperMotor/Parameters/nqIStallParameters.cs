/*
 * Per-direction integer settings: AbsThr, DelThr and FS2StallEN each have a forward and a reverse
 * value, followed by the same twelve properties nqIMotorParameters declares; the interfaces share
 * no base type, so a property added to one does not appear in the other.
 */
namespace TubeContracts.Hardware.StepperMotor.Parameters
{
    public interface nqIStallParameters
    {
        int AbsThr_Forward { get; set; }
        int AbsThr_Reverse { get; set; }
        int DelThr_Forward { get; set; }
        int DelThr_Reverse { get; set; }
        int FS2StallEN_Forward { get; set; }
        int FS2StallEN_Reverse { get; set; }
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
