/*
 * Flag results of a data write, where 0 means success. WriteFailureMask 0x7F includes all seven
 * bits, ReadyForTransfer among them.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    public enum WriteFailures
    {
        SuccessfullyWritten = 0,
        CRCFailure = 1,
        EraseFailure = 2,
        WriteFailure = 4,
        VerifyReadFailure = 8,
        VerifyCompareFailure = 16,
        ReadyForTransfer = 32,
        CommunicationError = 64,

        WriteFailureMask = CRCFailure | EraseFailure | WriteFailure | VerifyReadFailure | VerifyCompareFailure | ReadyForTransfer | CommunicationError
    }
}
