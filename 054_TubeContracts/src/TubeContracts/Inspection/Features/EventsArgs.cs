/*
 * Provides empty implementations of the measurement, OCR, barcode and DeltaE result interfaces,
 * plus an aggregate that returns them. Every getter reports an empty result: an empty array, zero
 * active zones and an empty defect mask, or NoDefect for the aggregate. Every setter, and
 * SetZoneResults, throws NotImplementedException, so callers can read these objects but never
 * write to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Infrastructure.Observables;

namespace TubeContracts.Inspection.Features
{
    public class NullMeasurmentResults : IMeasurementResults
    {
        public IMeasurementResult[] Results
        {
            // Array.Empty returns a shared zero-length array, so repeated reads allocate nothing.
            get => Array.Empty<IMeasurementResult>();
            set => throw new NotImplementedException();
        }

        public int ActiveZones
        {
            get => 0;
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// The empty mask pairs with zero active zones, meaning no zone reports a failure.
        /// </summary>
        public FlagedMasks<MeasurementFailure> DefectMask { get => FlagedMasks<MeasurementFailure>.Empty; set => throw new NotImplementedException(); }
    }

    public class NullOCRInspectionResults : IOCRInspectionResults
    {
        public INumberRecognitionResult[] Results
        {
            get => Array.Empty<INumberRecognitionResult>();
            set => throw new NotImplementedException();
        }

        public int ActiveZones
        {
            get => 0;
            set => throw new NotImplementedException();
        }

        public FlagedMasks<NumberRecognitionErrorId> DefectMask { get => FlagedMasks<NumberRecognitionErrorId>.Empty; set => throw new NotImplementedException(); }
    }

    public class NullBarcodeInspectionResults : IBarcodeInspectionResults
    {
        public IBarcodeInspectionResult[] Results 
        { 
            get => Array.Empty<IBarcodeInspectionResult>();
            set => throw new NotImplementedException();
        }

        public int ActiveZones
        {
            get => 0;
            set => throw new NotImplementedException();
        }

        public FlagedMasks<BarcodeDetectionErrorId> DefectMask { get => FlagedMasks<BarcodeDetectionErrorId>.Empty; set => throw new NotImplementedException(); }
    }

    public class NullDeltaEInspectionResults : IDeltaEInspectionResults
    {
        public IDeltaEInspectionResult[] Results 
        {
            get => Array.Empty<IDeltaEInspectionResult>();
            set => throw new NotImplementedException();
        }

        public int ActiveZones
        {
            get => 0;
            set => throw new NotImplementedException();
        }

        public FlagedMasks<DeltaEDefectType> DefectMask { get => FlagedMasks<DeltaEDefectType>.Empty; set => throw new NotImplementedException(); }
    }

    public class NullFeatureInspectionResults : IFeatureInspectionResults
    {
        /// <summary>
        /// Shared single instances. None holds state, so every aggregate hands out these same four
        /// objects.
        /// </summary>
        private static NullMeasurmentResults s_NullMeasurement = new NullMeasurmentResults();
        private static NullOCRInspectionResults s_NullOCR = new NullOCRInspectionResults();
        private static NullBarcodeInspectionResults s_NullBarcode = new NullBarcodeInspectionResults();
        private static NullDeltaEInspectionResults s_NullDeltaE = new NullDeltaEInspectionResults();

        /// <summary>
        /// NoDefect keeps the aggregate consistent with its empty per-feature results.
        /// </summary>
        public InspectionDefectType DefectTypes { get => InspectionDefectType.NoDefect; set => throw new NotImplementedException(); }
        public IMeasurementResults Measurement => s_NullMeasurement;
        public IBarcodeInspectionResults Barcode => s_NullBarcode;
        public IDeltaEInspectionResults DeltaE => s_NullDeltaE;
        public IOCRInspectionResults OCR => s_NullOCR;
        /// <summary>
        /// An empty object array serves as the empty defect-area sequence.
        /// </summary>
        public IEnumerable DefectAreas => Array.Empty<object>();

        /// <summary>
        /// Clearing an already empty result does nothing, unlike the setters, which throw.
        /// </summary>
        public void ClearDefectAreas()
        {
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through the IFeatureInspectionResults
        /// interface.
        /// </summary>
        void IFeatureInspectionResults.SetZoneResults<T>(object result, int zoneCount, FlagedMasks<T> defectMask)
        {
            throw new NotImplementedException();
        }
    }
}
