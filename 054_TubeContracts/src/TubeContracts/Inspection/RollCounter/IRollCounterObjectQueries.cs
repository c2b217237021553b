/*
 * Provides lookups over a roll counter: not-inspected intervals overall or for one lane,
 * size-filtered defect tuples, and per-feature defect details. The detail methods take a single
 * repeat while the others take a repeatCount, and the size filter is nullable.
 */
using System;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.RollCounter
{
    public interface IRollCounterObjectQueries
    {
        IInterval[] GetNotInspectedIntervals(int repeatCount);

        IInterval[] GetNotInspectedLaneIntervals(int lane, int repeatCount);

        (int, int, LaneDefectSize)[] GetDefects(Nullable<LaneDefectSize> sizeFilter, int repeatCount);

        (double, int)[] GetMeasurementDefects(int repeat);

        (double, int)[] GetDeltaEDefects(int repeat);

        (string, string, int)[] GetBarcodeDefects(int repeat);

        (string, int)[] GetNumberRecognitionDefects(int repeat);
    }
}
