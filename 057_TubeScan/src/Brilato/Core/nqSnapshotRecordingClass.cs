using System;
using System.IO;
using System.Threading;
using AuxiliaryFunctions.IO;
using Native;
using TubeSystem;

namespace Brilato.Core
{
    /// <summary>
    /// Records repeat snapshots while snapshot recording is on: each accepted repeat is copied
    /// into the snapshot buffer and a thread of its own saves it as a bitmap to the snapshot
    /// folder of the job. A repeat that arrives while the last one is still being saved is
    /// skipped. ThreadStop is raised when the thread ends on its own (saving failed).
    /// </summary>
    public class nqSnapshotRecordingClass : IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly ExclusiveNativeBuffer m_Snapshot;
        private readonly string m_Directory;
        private readonly Thread m_Thread;
        private readonly AutoResetEvent m_SnapshotAccepted = new AutoResetEvent(false);
        private volatile bool m_Stop;
        private volatile bool m_Busy;
        private long m_ProcessedLines;
        private int m_RepeatNumber;

        public nqSnapshotRecordingClass(ExclusiveNativeBuffer snapshot, string jobName)
        {
            m_Snapshot = snapshot;
            m_Directory = Path.Combine(Directories.PathSnapshot, jobName ?? string.Empty);
            m_Thread = new Thread(Record) { Name = "SnapshotRecording", IsBackground = true };
            m_Thread.Start();
        }

        public event nqThreadStop ThreadStop;

        /// <summary>
        /// Takes a copy of the repeat unless the previous one is still being saved.
        /// </summary>
        public void AcceptSnapshot(long processedLines, ExclusiveNativeSnapshotBuffer repeat, int repeatNumber)
        {
            if (m_Busy || m_Stop)
            {
                return;
            }

            int rows = Math.Min(repeat.RowsInUse, m_Snapshot.Height);
            int width = Math.Min(repeat.Width, m_Snapshot.Width);
            for (int y = 0; y < rows; y++)
            {
                repeat.GetRectangle(new System.Drawing.Rectangle(0, y, width, 1), m_Snapshot.GetRowPtr(y));
            }
            m_Snapshot.ColumnsInUse = Math.Min(repeat.ColumnsInUse, width);
            m_Snapshot.RowsInUse = rows;
            m_ProcessedLines = processedLines;
            m_RepeatNumber = repeatNumber;
            m_Busy = true;
            m_SnapshotAccepted.Set();
        }

        private void Record()
        {
            try
            {
                Directory.CreateDirectory(m_Directory);
                while (!m_Stop)
                {
                    if (!m_SnapshotAccepted.WaitOne(250) || m_Stop)
                    {
                        continue;
                    }

                    var fileName = Path.Combine(m_Directory, string.Format("Repeat {0} Line {1}.bmp", m_RepeatNumber, m_ProcessedLines));
                    using (var bitmap = m_Snapshot.ToBitmap(m_Snapshot.ColumnsInUse, m_Snapshot.RowsInUse))
                    {
                        bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    }
                    m_Busy = false;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Snapshot recording stopped.");
            }
            finally
            {
                // Only a thread that ends on its own tells; Dispose is the owner's own stop.
                if (!m_Stop)
                {
                    ThreadStop?.Invoke(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        public void Dispose()
        {
            m_Stop = true;
            m_Thread.Join(5000);
            m_SnapshotAccepted.Dispose();
        }
    }
}
