/*
 * Opens a PDF as a read stream and owns what it opened; the source can be a caller's stream, a
 * local path or a remote URI. Remote files are first downloaded to a temporary file, which Dispose
 * deletes after closing the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace JalbeNix.PdfValidation.PdfHandling
{
    internal class PDFStreamManager : IDisposable
    {
        string m_fileName, m_tempFile;
        Stream m_stream;
        public Stream Stream { get => m_stream; }

        /// <summary>
        /// The given stream is taken over, and Dispose closes it.
        /// </summary>
        public PDFStreamManager(Stream stream, string fileName)
        {
            m_stream = stream;
            m_fileName = fileName;

        }

        public PDFStreamManager(string fileName)
        {

            var urlPrefix = "file://";
            if (fileName.ToLower().StartsWith(urlPrefix))
            {
                fileName = fileName.Substring(urlPrefix.Length);
            }
            m_fileName = fileName;
            // Only absolute URIs with a non-file scheme are downloaded; relative paths and file
            // URIs are opened directly.
            if (Uri.TryCreate(fileName, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                m_tempFile = Path.GetTempFileName();
                using (var fileStream = File.OpenWrite(m_tempFile))
                {
                    new WebClient().OpenRead(uri).CopyTo(fileStream);
                }
                m_stream = new FileStream(m_tempFile, FileMode.Open, FileAccess.Read);

                return;
            }
            m_stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            m_tempFile = null;

        }

        public void Dispose()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
            }
            if (m_tempFile != null)
            {
                File.Delete(m_tempFile);
            }
        }
    }
}
