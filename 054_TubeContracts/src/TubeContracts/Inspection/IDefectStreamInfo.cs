/*
 * Defect blob data held in a byte ring buffer: start and size, written and ignored blob counts,
 * defect areas, the per-image defect mask and pixel counts, and defective pixels with their flags.
 */
using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Inspection.Buffers;

namespace TubeContracts.Inspection
{
    public interface IDefectStreamInfo 
    {
        IEnumerable<(Point imagePoint, nqDefectBlobFlags defectFlags)> GetDefectivePixels();

        DefectMask DefectiveImages { get; }
        DefectPixelCounts DefectivePixelsPerImage { get; }
        List<DefectArea> DefectAreas { get;  }
        int WrittenBlobs { get;  }
        int IgnoredBlobs { get;  }
        long Size { get;  }
        long StartPos { get;  }
        IByteRingBuffer DataBuffer { get; }
    }
}
