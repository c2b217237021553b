/*
 * Grades A to F and then NONE take the implicit values 0 to 5 in declaration order.
 */
namespace TubeContracts.Enums
{
    using System;

    [Flags]
    public enum BarcodeGradingAcceptanceLevel
    {
        A, B, C, D, F, NONE
    }
}
