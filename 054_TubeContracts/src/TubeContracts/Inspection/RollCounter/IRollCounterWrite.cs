/*
 * Forms the write side of the roll counter on top of the read queries. Each Add method takes one
 * feature's result array with a repeat id and returns an IRepeat.
 */
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;

namespace TubeContracts.Inspection.RollCounter
{
    public interface IRollCounterWrite : IRollCounterRead
    {
        IRepeat AddMeasurementResults(IMeasurementResult[] results, int repeatID);

        IRepeat AddDeltaEResults(IDeltaEInspectionResult[] results, int repeatID);

        IRepeat AddBarcodeResults(IBarcodeInspectionResult[] results, int repeatID);

        IRepeat AddNumberRecognitionResults(INumberRecognitionResult[] results, int repeatID);
    }
}
