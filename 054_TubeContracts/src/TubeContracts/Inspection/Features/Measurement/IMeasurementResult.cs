/*
 * Carries the outcome of one distance measurement: the measured distance, a millimetre difference,
 * the failure kind, the icon-based results of the zone and of its partner, and the rectangles and
 * lane mask that were inspected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Enums;
using TubeContracts.IO;


namespace TubeContracts.Inspection.Features.Measurement
{
    public interface IMeasurementResult
    {
        /// <summary>
        /// This has only a getter here; its text is produced by CreateCsvString for a given zone
        /// id.
        /// </summary>
        string CsvString { get; }
        int ID { get; set; }
        double DifferenceInMillimeter { get; }
        Boolean Failed { get; }
        IIconBasedMeasurementResult IconBasedMeasurementResult { get; set; }
        IIconBasedMeasurementResult IconBasedMeasurementResultOfPartner { get; set; }
        double MeasuredDistance { get; set; }
        MeasurementFailure MeasurementError { get; set; }
        Boolean Succeeded { get; }
        IEnumerable<Rectangle> InspectedRects { get; }
        LaneImageMask LaneMask { get; set; }
        void CreateCsvString(int zoneId, bool isAbsolute = false);
        void SetDifferenceInMillimeter(double differenceInMillimeter, double evaluationDelta = 0);
        string ToDisplayString(bool isAbsolute = false);
    }
}
