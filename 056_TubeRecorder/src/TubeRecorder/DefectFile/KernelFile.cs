/*
 * Wraps one open file with read, write, seek, truncate and flush calls that report success as a
 * bool, as the kernel32 functions do. On Windows NT the calls go through Kernel32 with a
 * SafeFileHandle. On other platforms a FileStream is opened instead, and each operation runs
 * through StreamCall, which turns an IOException into a logged false. m_filePos follows the file
 * pointer after every successful operation, so when a kernel32 call fails with
 * ERROR_UNEXP_NET_ERR, the file is reopened with the saved arguments at that position and the call
 * is retried once. CreateFile must be called first; Dispose releases whichever handle is open.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using NLog;
using TubeInterop;

namespace TubeRecorder.DefectFile
{    
    /// <summary>
    /// Provides methods for accessing files using windows LowLevel API.
    /// Use .Net 3.0/3.5 unimplemented FileOptions.WriteThrough flag
    /// from FILE_FLAG_WRITE_THROUGH definition.
    /// </summary>
#pragma warning disable 1591
    public class KernelFile : IDisposable
    {
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The CreateFile arguments are kept so that Recreate can reopen the same file.
        /// </summary>
        private string m_fileName;
        private Kernel32.EFileAccess m_desiredAccess;
        private Kernel32.EFileShare m_shareMode;
        private Kernel32.ECreationDisposition m_creationDisposition;
        private Kernel32.EFileAttributes m_fagsAndAttributes;

        private SafeFileHandle m_safeHandle;

        /// <summary>
        /// Used instead of the kernel32 handle when not on Windows.
        /// </summary>
        private FileStream m_stream;

        /// <summary>
        /// Cached absolute position, updated after each successful read, write or seek; a reopened
        /// file is moved back to it.
        /// </summary>
        private Int64 m_filePos;

        /// <summary>
        /// Set while a retry runs, so a second network error inside it is logged and returned
        /// instead of causing another reopen.
        /// </summary>
        private bool m_retrying;

        public bool CreateFile(String lpFileName,
            Kernel32.EFileAccess dwDesiredAccess,
            Kernel32.EFileShare dwShareMode,
            Kernel32.ECreationDisposition dwCreationDisposition,
            Kernel32.EFileAttributes dwFlagsAndAttributes)
        {
            // Only one open is allowed per instance; Recreate clears both fields before it calls
            // back into this method.
            if (m_safeHandle != null || m_stream != null)
                throw new InvalidOperationException("File was already created.");

            m_fileName = lpFileName;
            m_desiredAccess = dwDesiredAccess;
            m_shareMode = dwShareMode;
            m_creationDisposition = dwCreationDisposition;
            m_fagsAndAttributes = dwFlagsAndAttributes;

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // CreationDisposition and share values equal FileMode and FileShare.
                var access = ((dwDesiredAccess & Kernel32.EFileAccess.GenericRead) != 0 ? FileAccess.Read : 0)
                    | ((dwDesiredAccess & Kernel32.EFileAccess.GenericWrite) != 0 ? FileAccess.Write : 0);
                try
                {
                    m_stream = new FileStream(lpFileName, (FileMode)dwCreationDisposition, access, (FileShare)dwShareMode);
                    // Restores the cached position so that a reopened stream continues where the
                    // previous one stopped; on a new instance the position is 0.
                    m_stream.Position = m_filePos;
                    return true;
                }
                catch (Exception e)
                {
                    log.Warn("Error '{0}' creating file {1}", e.Message, lpFileName);
                    CleanUp();
                    return false;
                }
            }

            m_safeHandle = Kernel32.CreateFile(lpFileName,
                dwDesiredAccess,
                dwShareMode,
                IntPtr.Zero,
                dwCreationDisposition,
                dwFlagsAndAttributes,
                IntPtr.Zero);

            if (m_safeHandle.IsInvalid)
            {
                String strErr;
                GetLastError(out strErr);
                log.Warn("Error '{0}' creating file {1}", strErr, lpFileName);
                // The field is cleared so that the null checks in the other methods treat the file
                // as not open, rather than using an invalid handle.
                m_safeHandle = null;
                return false;
            }

            //move file pointer to the same position as cached
            Int64 tmp;
            // Places the kernel32 handle at the cached position, as the stream branch does.
            if (!Kernel32.SetFilePointerEx(m_safeHandle, m_filePos, out tmp, Kernel32.MoveMethod.Begin))
            {
                CleanUp();

                String strErr;
                GetLastError(out strErr);
                log.Warn("Error '{0}' setting position {1} for file {2}", strErr, m_filePos, lpFileName);

                return false;
            }

            return true;
        }

        public bool SetFilePointerEx(Int64 liDistanceToMove, out Int64 lpNewFilePointer, Kernel32.MoveMethod dwMoveMethod)
        {
            // With no open handle, a reopen with the saved arguments is tried first; before the
            // first CreateFile m_fileName is null, so the call throws.
            if (m_safeHandle == null && m_stream == null)
                if (!Recreate())
                    throw new InvalidOperationException("File not yet created.");

            if (m_stream != null)
                return StreamCall(() => m_filePos = m_stream.Seek(liDistanceToMove, (SeekOrigin)dwMoveMethod), out lpNewFilePointer);

            Int64 newFilePointer;
            if (Kernel32.SetFilePointerEx(m_safeHandle, liDistanceToMove, out newFilePointer, dwMoveMethod))
            {
                m_filePos = newFilePointer;

                lpNewFilePointer = newFilePointer;
                return true;
            }

            String strErr;
            FileErrors err = GetLastError(out strErr);
            // Only ERROR_UNEXP_NET_ERR causes a reopen and a retry. The retry is made once.
            if (err == FileErrors.ERROR_UNEXP_NET_ERR)
            {
                // The reopen seeks to m_filePos, so the move is applied again from the last good
                // position. For example, with m_filePos at 100 and a failed Current move of 20,
                // the retry reopens at 100 and moves to 120.
                if (!m_retrying && Recreate())
                {
                    m_retrying = true;
                    try { return SetFilePointerEx(liDistanceToMove, out lpNewFilePointer, dwMoveMethod); }
                    finally { m_retrying = false; }
                }
            }

            log.Warn("Error '{0}' setting file position for {1}", strErr, m_fileName);

            // On failure the caller receives the last known position rather than an undefined
            // value.
            lpNewFilePointer = m_filePos;
            return false;
        }


        public bool SetEndOfFile()
        {
            if (m_safeHandle == null && m_stream == null)
                if (!Recreate())
                    throw new InvalidOperationException("File not yet created.");

            if (m_stream != null)
                return StreamCall(() => { m_stream.SetLength(m_stream.Position); return 0; }, out _);

            if (Kernel32.SetEndOfFile(m_safeHandle))
                return true;

            String strErr;
            FileErrors err = GetLastError(out strErr);
            if (err == FileErrors.ERROR_UNEXP_NET_ERR)
            {
                if (!m_retrying && Recreate())
                {
                    m_retrying = true;
                    try { return SetEndOfFile(); }
                    finally { m_retrying = false; }
                }
            }

            log.Warn("Error '{0}' setting file size for {1}", strErr, m_fileName);

            return false;
        }

        public bool FlushFileBuffers()
        {
            if (m_safeHandle == null && m_stream == null)
                if (!Recreate())
                    throw new InvalidOperationException("File not yet created.");

            if (m_stream != null)
                return StreamCall(() => { m_stream.Flush(true); return 0; }, out _);

            // This path has no reopen and retry; a failed flush only returns false.
            return Kernel32.FlushFileBuffers(m_safeHandle);
        }

        public bool ReadFile(IntPtr pBuffer, Int64 numberOfBytesToRead, out Int64 pNumberOfBytesRead)
        {
            if (m_safeHandle == null && m_stream == null)
                if (!Recreate())
                    throw new InvalidOperationException("File not yet created.");

            if (m_stream != null)
                return StreamCall(() => StreamRead(pBuffer, numberOfBytesToRead), out pNumberOfBytesRead);

            UInt32 numberOfBytesRead;
            if (Kernel32.ReadFile(m_safeHandle, pBuffer, (UInt32)numberOfBytesToRead, out numberOfBytesRead, IntPtr.Zero))
            {
                pNumberOfBytesRead = numberOfBytesRead;
                // The cache advances by the bytes actually read, which can be fewer than requested
                // at the end of the file.
                m_filePos += numberOfBytesRead;
                return true;
            }

            String strErr;
            FileErrors err = GetLastError(out strErr);
            if (err == FileErrors.ERROR_UNEXP_NET_ERR)
            {
                if (!m_retrying && Recreate())
                {
                    m_retrying = true;
                    // A failed read did not advance m_filePos, so the retry starts again from the
                    // same position.
                    try { return ReadFile(pBuffer, numberOfBytesToRead, out pNumberOfBytesRead); }
                    finally { m_retrying = false; }
                }
            }

            log.Warn("Error '{0}' reading file {1}", strErr, m_fileName);

            pNumberOfBytesRead = 0;
            return false;
        }

        public bool WriteFile(IntPtr pBuffer, Int64 numberOfBytesToWrite, out Int64 pNumberOfBytesWritten)
        {
            if (m_safeHandle == null && m_stream == null)
                if (!Recreate())
                    throw new InvalidOperationException("File not yet created.");

            if (m_stream != null)
                return StreamCall(() => StreamWrite(pBuffer, numberOfBytesToWrite), out pNumberOfBytesWritten);

            UInt32 numberOfBytesWritten;
            if (Kernel32.WriteFile(m_safeHandle, pBuffer, (UInt32)numberOfBytesToWrite, out numberOfBytesWritten, IntPtr.Zero))
            {
                pNumberOfBytesWritten = numberOfBytesWritten;
                m_filePos += numberOfBytesWritten;
                return true;
            }

            String strErr;
            FileErrors err = GetLastError(out strErr);
            if (err == FileErrors.ERROR_UNEXP_NET_ERR)
            {
                if (!m_retrying && Recreate())
                {
                    m_retrying = true;
                    // As with reads, the retried write starts from the cached position, where the
                    // failed attempt began.
                    try { return WriteFile(pBuffer, numberOfBytesToWrite, out pNumberOfBytesWritten); }
                    finally { m_retrying = false; }
                }
            }

            log.Warn("Error '{0}' reading file {1}", strErr, m_fileName);

            pNumberOfBytesWritten = 0;
            return false;
        }


        /// <summary>
        /// Runs a FileStream operation; an I/O error is logged and gives false, like the kernel32
        /// calls.
        /// </summary>
        private bool StreamCall(Func<Int64> operation, out Int64 result)
        {
            try
            {
                // Only IOException is caught; other exceptions, such as ObjectDisposedException,
                // reach the caller.
                result = operation();
                return true;
            }
            catch (IOException e)
            {
                log.Warn("Error '{0}' accessing file {1}", e.Message, m_fileName);
                result = 0;
                return false;
            }
        }

        private Int64 StreamRead(IntPtr pBuffer, Int64 count)
        {
            // Data is copied through a managed buffer of at most 64 KiB. A 200,000-byte read takes
            // passes of 65,536, 65,536, 65,536 and 3,392 bytes.
            var chunk = new byte[Math.Min(count, 1 << 16)];
            Int64 total = 0;
            int read;
            // The loop stops early when Read returns 0 at the end of the stream, so the total can
            // be less than count.
            while (total < count && (read = m_stream.Read(chunk, 0, (int)Math.Min(chunk.Length, count - total))) > 0)
            {
                Marshal.Copy(chunk, 0, new IntPtr(pBuffer.ToInt64() + total), read);
                total += read;
            }
            m_filePos += total;
            return total;
        }

        private unsafe Int64 StreamWrite(IntPtr pBuffer, Int64 count)
        {
            // Flushed at once, so readers of the file see the data as with WriteFile.
            using (var source = new UnmanagedMemoryStream((byte*)pBuffer, count))
                source.CopyTo(m_stream);
            m_stream.Flush();
            // count is returned unchanged because CopyTo either writes every byte or throws.
            m_filePos += count;
            return count;
        }

        static FileErrors GetLastError([Optional, Out] out String text)
        {
            int intLastErr = Marshal.GetLastWin32Error();
            // The text joins the system message with the code in hex, for example the message for
            // code 5 followed by (0x5).
            text = string.Format("{0} (0x{1:x})", new Win32Exception(intLastErr).Message, intLastErr);
            // The raw Win32 code is cast to FileErrors so that callers can compare it with
            // ERROR_UNEXP_NET_ERR.
            return (FileErrors)intLastErr;
        }

        private bool Recreate()
        {
            // Before the first CreateFile there is no name to reopen.
            if (m_fileName == null)
                return false;

            // Both handles are released first, because CreateFile throws while either one is set;
            // OpenExisting replaces the original disposition.
            CleanUp();
            // The file already exists at this point, so it is reopened with OpenExisting to keep
            // the data already written.
            return CreateFile(m_fileName, m_desiredAccess, m_shareMode, Kernel32.ECreationDisposition.OpenExisting, m_fagsAndAttributes);
        }

        #region IDisposable Members

        public void Dispose()
        {
            CleanUp();
        }

        /// <summary>
        /// Disposes and nulls whichever of the stream or handle is set. m_fileName stays, so a
        /// later call on this instance tries Recreate.
        /// </summary>
        void CleanUp()
        {
            m_stream?.Dispose();
            m_stream = null;

            if (m_safeHandle != null)
                m_safeHandle.Dispose();

            m_safeHandle = null;
        }

        #endregion
    }
#pragma warning restore 1591
}
