using System;
using System.IO;
using AuxiliaryFunctions.IO;
using Native;
using NLog;

namespace TubeScan
{
    /// <summary>
    /// Records the web as a film: the camera lines of each processed repeat, one after the other
    /// without gaps or overlaps, appended as raw BGRA lines (the columns in use) to a file in the
    /// recordings folder. The film ends when recording is switched off or writing fails.
    /// </summary>
    public class FilmMaker
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static FilmMaker Instance { get; } = new FilmMaker();

        private FileStream m_File;
        private long m_NextLine;

        private FilmMaker()
        {
        }

        /// <summary>
        /// Appends the ring buffer lines from where the last call stopped up to the end of the
        /// snapshot. If more lines have passed than the ring holds, the film goes on from the
        /// snapshot's top. Returns false when the film can't be written (recording ends).
        /// </summary>
        public unsafe bool Record(ExclusiveNativeBuffer ringBuffer, ExclusiveNativeSnapshotBuffer snapshot)
        {
            try
            {
                if (m_File == null)
                {
                    Directory.CreateDirectory(Directories.PathRecordings);
                    var fileName = Path.Combine(Directories.PathRecordings, string.Format("Film {0:yyyyMMdd_HHmmss} {1}x.raw", DateTime.Now, snapshot.ColumnsInUse));
                    m_File = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    m_NextLine = snapshot.TopLine;
                    log.Info("Film recording started: {0}", fileName);
                }

                long lines = ringBuffer.GetCircularLinesDiff(snapshot.NextLine, m_NextLine);
                if (lines > ringBuffer.Height - snapshot.Height)
                {
                    m_NextLine = snapshot.TopLine;
                    lines = snapshot.Height;
                }

                int lineLength = snapshot.ColumnsInUse * ringBuffer.BytesPerPixel;
                var line = new byte[lineLength];
                for (long i = 0; i < lines; i++)
                {
                    var row = (byte*)ringBuffer.GetRowPtr((int)((m_NextLine + i - ringBuffer.TopLine) & ringBuffer.CircularRowsMask));
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)row, line, 0, lineLength);
                    m_File.Write(line, 0, lineLength);
                }
                m_NextLine = snapshot.NextLine;
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Film recording failed.");
                Stop();
                return false;
            }
        }

        /// <summary>
        /// Closes the film, if one is being recorded.
        /// </summary>
        public void Stop()
        {
            if (m_File != null)
            {
                log.Info("Film recording stopped: {0}", m_File.Name);
                m_File.Dispose();
                m_File = null;
            }
        }
    }
}
