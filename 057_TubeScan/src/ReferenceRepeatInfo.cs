using System;
using System.Drawing;
using System.IO;
using Native;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.Structs;

namespace TubeScan
{
    /// <summary>
    /// The reference image taken from one repeat: a copy of the repeat snapshot (Master) and of
    /// the repeat with its extra visible lines (CurrentSelection), with the registration it was
    /// taken at and what the layout detection found in it. Saved with a job as a bitmap of the
    /// current selection.
    /// </summary>
    public class ReferenceRepeatInfo : IReferenceRepeatInfo
    {
        public static readonly ReferenceRepeatInfo Empty = new ReferenceRepeatInfo();

        private ReferenceRepeatInfo()
        {
        }

        public ReferenceRepeatInfo(int repeatNumber, sRegistration registration, double precision, long lineNumberOfReferenceImage, int repeatsInReference,
            ExclusiveNativeSnapshotBuffer snapshot, int columnsInUse, int visibleExtraLines)
        {
            RepeatNumber = repeatNumber;
            Registration = registration;
            FineRegistrationPrecision = precision;
            LineNumberOfReferenceImage = lineNumberOfReferenceImage;
            VisibleExtraLines = visibleExtraLines;
            ColumnsInUse = columnsInUse;
            RowsInUse = snapshot.RowsInUse;
            Created = DateTime.Now;

            // The snapshot lives in the ring buffer that the camera keeps overwriting: the master
            // is a copy of the repeatsInReference repeats from the snapshot's top on (the ring
            // holds them once the repeat is processed), the selection the repeat from
            // CameraRepeatY on.
            int masterRows = RowsInUse * Math.Max(1, repeatsInReference);
            var master = new ExclusiveNativeBuffer("ReferenceMaster", snapshot.Width, masterRows);
            for (int y = 0; y < masterRows; y++)
            {
                snapshot.GetRectangle(new Rectangle(0, y, snapshot.Width, 1), master.GetRowPtr(y));
            }
            master.ColumnsInUse = columnsInUse;
            master.RowsInUse = masterRows;
            Master = master;
            CurrentSelection = Select(master, 0, RowsInUse, columnsInUse);
        }

        /// <summary>
        /// The same reference with the repeat taken cameraRepeatY lines further down the master.
        /// </summary>
        public ReferenceRepeatInfo CreateForYOffset(int cameraRepeatY)
        {
            var info = (ReferenceRepeatInfo)MemberwiseClone();
            info.CameraRepeatY = cameraRepeatY;
            info.CurrentSelection = Select(Master, cameraRepeatY, RowsInUse, ColumnsInUse);
            return info;
        }

        private static ExclusiveNativeBuffer Select(IExclusiveNativeBuffer master, int top, int rows, int columnsInUse)
        {
            top = Math.Max(0, Math.Min(top, master.Height - rows));
            var selection = new ExclusiveNativeBuffer("ReferenceSelection", master.Width, rows);
            master.GetRectangle(new Rectangle(0, top, master.Width, Math.Min(rows, master.Height)), selection.MemoryPtr);
            selection.ColumnsInUse = columnsInUse;
            selection.RowsInUse = rows;
            return selection;
        }

        public long LineNumberOfReferenceImage { get; }

        public int RepeatNumber { get; }

        public int CameraRepeatY { get; set; }

        public IExclusiveNativeBuffer CurrentSelection { get; private set; }

        public IExclusiveNativeBuffer Master { get; private set; }

        public int ColumnsInUse { get; private set; }

        public int RowsInUse { get; private set; }

        public int VisibleExtraLines { get; }

        public bool HasAutoMatrix { get; set; }

        public bool LabelTopDetected { get; set; }

        public bool LanesDetected { get; set; }

        public bool WebDetected { get; set; }

        public DateTime Created { get; private set; }

        public sRegistration Registration { get; }

        public double FineRegistrationPrecision { get; }

        public bool IsEmpty => CurrentSelection == null;

        public Rectangle AutoMatrixRoi { get; set; }

        public void Save(string fileName)
        {
            using (var bitmap = CurrentSelection.ToBitmap(ColumnsInUse, RowsInUse))
            {
                bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// The reference saved with a job; Empty when the job has none.
        /// </summary>
        public static ReferenceRepeatInfo Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return Empty;
            }

            using (var bitmap = new Bitmap(fileName))
            {
                var image = ExclusiveNativeBuffer.CreateFromBitmap(bitmap);
                image.ColumnsInUse = bitmap.Width;
                image.RowsInUse = bitmap.Height;
                return new ReferenceRepeatInfo
                {
                    CurrentSelection = image,
                    Master = image,
                    ColumnsInUse = bitmap.Width,
                    RowsInUse = bitmap.Height,
                    Created = File.GetLastWriteTime(fileName),
                };
            }
        }
    }
}
