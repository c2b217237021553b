/*
 * Bit flags for zoom strategies that combine by OR, for example SmallDefects | InspectedArea = 5,
 * while None (0) selects nothing.
 */
using System;

namespace TubeContracts.Infrastructure
{
    [Flags]
    public enum ZoomMode
    {
        None = 0,
        SmallDefects = 1,
        EnabledLanesArea = 2,
        InspectedArea = 4,
        ManualZoom = 8,
        AllDefects = 16,
        Simple = 32,
        RoiWidth = 64,
        OptimalWorldRatioOnly = 128,
        KeepRelativeAspectToWidth = 256,
    }
}
