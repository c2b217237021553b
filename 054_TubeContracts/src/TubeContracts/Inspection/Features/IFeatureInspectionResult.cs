/*
 * Shared feature result: processing time, inspected rectangles, and a CSV line for a zone ID.
 */
using System.Collections.Generic;
using System.Drawing;

namespace TubeContracts.Inspection.Features
{
    public interface IFeatureInspectionResult
    {
        double ProcessingTime_ms { get; set; }
        string CreateCsvString(int zoneId);
        IEnumerable<Rectangle> InspectedRects { get;  }
    }
}
