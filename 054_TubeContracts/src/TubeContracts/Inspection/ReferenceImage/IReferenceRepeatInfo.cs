/*
 * Describes the reference image data for one repeat: its line position, the repeat number, the
 * master and current-selection native buffers, the columns and rows in use, detection flags,
 * registration and fine registration precision, and the creation time. Save writes this data to
 * the given file name.
 */
using System;
using System.Drawing;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Structs;

namespace TubeContracts.Inspection.ReferenceImage
{
    public interface IReferenceRepeatInfo
    {


        long LineNumberOfReferenceImage { get; }
        int RepeatNumber { get; }
        int CameraRepeatY { get; set; }

        IExclusiveNativeBuffer CurrentSelection { get; }

        IExclusiveNativeBuffer Master { get; }

        int ColumnsInUse { get; }

        int RowsInUse { get; }

        int VisibleExtraLines { get; }

        bool HasAutoMatrix { get; set; }
        bool LabelTopDetected { get; set; }
        bool LanesDetected { get; set; }
        bool WebDetected { get; set; }


        DateTime Created { get; }

        sRegistration Registration { get; }

        double FineRegistrationPrecision { get; }

        bool IsEmpty { get; }

        Rectangle AutoMatrixRoi { get; set; }

        void Save(string fileName);
    }
}
