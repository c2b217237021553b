/*
 * State of one repeat after registration: signal, start, top, last and flash-off lines; X, Y and
 * fine registration flags with precision; current and previous registration; snapshot, reference
 * and feature images; stripe data and settings.
 */
using System;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Structs;

namespace TubeContracts.Inspection
{
    public interface IRegisteredRepeat
    {
        /// <summary>
        /// Line values are Int64, while Length and RepeatIndex are int.
        /// </summary>
        Int64 CameraSignalLineBeforeInspection { get; set; }
        IExclusiveNativeBuffer FeatureMap { get; set; }
        bool FineRegistered { get; set; }
        bool FineRegistrationBad { get; set; }
        bool FlashOff { get; }
        Int64 FlashOffLine { get; set; }
        bool GoodRegistration { get; }
        bool IsProcessible { get; set; }
        bool IsViewable { get; set; }
        Int64 LastLine { get; }
        int Length { get; }
        Int64 Line { get; set; }
        double Precision { get; set; }
        sRegistration PreviousRegistration { get; set; }
        Int64 PreviousTopLine { get; set; }
        IExclusiveNativeBuffer ReferenceImage { get; set; }
        sRegistration RegistrationInfo { get; set; }
        int RepeatIndex { get; set; }
        IRepeatSettings RepeatSettings { get; set; }
        Int64 SignalLine { get; set; }
        IExclusiveNativeSnapshotBuffer Snapshot { get; set; }
        StripeInfo[] StripeInfos { get; set; }
        /// <summary>
        /// TopLine and LastLine have no setter, unlike Line, so they are not assigned directly.
        /// </summary>
        Int64 TopLine { get; }
        bool XRegistered { get; set; }
        bool YRegistered { get; set; }
    }
}
