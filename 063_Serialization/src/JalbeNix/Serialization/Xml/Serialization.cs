/*
 * Provides the version record, exception types, file-creation helpers and a member attribute used
 * by the XML serialization layer. Each CustomXmlFile creator opens the path write-only with no
 * sharing, truncating any existing content. If the path then exists, it closes the stream, copies
 * the file's last-access time into its creation time and reopens the same path for writing. The
 * caller receives and owns the reopened stream. nqUpdateModeAttribute records on fields,
 * parameters, properties and return values how a value is to be updated, optionally naming a
 * source file.
 */
namespace JalbeNix.Serialization.Xml {
    using System;
    using System.IO;
    using JalbeNix.Serialization.IO;

    /// <summary>
    /// Pairs an integer document version with the assembly version of a type; both fields are
    /// public and writable after construction.
    /// </summary>
    public class ObjectVersion {

        public int           DocumentVersion;
        public Version       TypeAssemblyVersion;

        public ObjectVersion(int aDocumentVersion, Version aTypeAssemblyVersion) {
            DocumentVersion = aDocumentVersion;
            TypeAssemblyVersion = aTypeAssemblyVersion;
        }

        /// <summary>
        /// Zero is one shared instance with writable fields, so changing its fields changes them
        /// for every reader of Zero.
        /// </summary>
        public static ObjectVersion Zero = new ObjectVersion(0, new Version(0,0,0,0));

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }

    public class CustomXmlException : Exception {
        public CustomXmlException(string message) : base(message) {}
        public CustomXmlException(string message,  Exception inner) : base(message, inner) {}
    }

    /// <summary>
    /// Offers only a message constructor, so no inner exception can be attached through it.
    /// </summary>
    public class CustomTypeConversionException : CustomXmlException {

        public CustomTypeConversionException(string message) : base(message) {}
    }

    public static class CustomXmlFile {
        /// <summary>
        /// Buffer size handed to every FileStream built by _CreateFile and _OpenFile.
        /// </summary>
        const int HardwareBufferSize = 4096;

        /// <summary>
        /// File.CreateText empties or creates the file; AppendText then reopens it at its end,
        /// which is offset zero because the file was just emptied.
        /// </summary>
        public static StreamWriter CreateUtf8TextFile(string path) {
            StreamWriter sw = File.CreateText(path);
            if (File.Exists(path)) {
                sw.Close();
                DateTime lastAccessed = File.GetLastAccessTimeUtc(path);
                File.SetCreationTimeUtc(path, lastAccessed);
                sw = File.AppendText(path);
            }
            return sw;
        }

        /// <summary>
        /// The same options are passed to both opens, and the FileMode.Open reopen starts at
        /// position zero of the emptied file.
        /// </summary>
        public static FileStream CreatePlainFile(string path, FileOptions options = FileOptions.None) {
            FileStream fs = _CreateFile(path, options);
            if (File.Exists(path)) {
                fs.Close();
                DateTime lastAccessed = File.GetLastAccessTimeUtc(path);
                File.SetCreationTimeUtc(path, lastAccessed);
                fs = _OpenFile(path, options);
            }
            return fs;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None keeps other openers out
        /// until the stream is closed.
        /// </summary>
        static FileStream _CreateFile(
                string path,
                FileOptions options
                )
        {
            return new FileStream(
                            path,
                            FileMode.Create,
                            FileAccess.Write,
                            FileShare.None,
                            HardwareBufferSize,
                            options
                );
        }

        /// <summary>
        /// FileMode.Open throws if the file no longer exists when the reopen happens.
        /// </summary>
        static FileStream _OpenFile(
                string path,
                FileOptions options
                )
        {
            return new FileStream(
                            path,
                            FileMode.Open,
                            FileAccess.Write,
                            FileShare.None,
                            HardwareBufferSize,
                            options
                );
        }

        /// <summary>
        /// Follows the same create, retime, reopen sequence through UnbufferedFileWriteStream,
        /// forwarding numberOfHardwareBuffers and options unchanged to both opens.
        /// </summary>
        public static Stream CreatePlainUnbufferedFile(
            string path,
            int numberOfHardwareBuffers,
            FileOptions options = FileOptions.None) {

            Stream s = _CreateUnbufferedFile(path, numberOfHardwareBuffers, options);
            if (File.Exists(path)) {
                s.Close();
                DateTime lastAccessed = File.GetLastAccessTimeUtc(path);
                File.SetCreationTimeUtc(path, lastAccessed);
                s = _OpenUnbufferedFile(path, numberOfHardwareBuffers, options);
            }
            return s;
        }
        
        static Stream _CreateUnbufferedFile(
                string path,
                int numberOfHardwareBuffers,
                FileOptions options
            )
        {
            return UnbufferedFileWriteStream.OpenSequentialStream(
                                path,
                                numberOfHardwareBuffers,
                                FileMode.Create,
                                FileAccess.Write,
                                FileShare.None,
                                options
                    );
        }

        static Stream _OpenUnbufferedFile(
                    string path,
                    int numberOfHardwareBuffers,
                    FileOptions options
                )
        {
            return UnbufferedFileWriteStream.OpenSequentialStream(
                                path,
                                numberOfHardwareBuffers,
                                FileMode.Open,
                                FileAccess.Write,
                                FileShare.None,
                                options
                );
        }


    }

    [AttributeUsage(AttributeTargets.Field
                    | AttributeTargets.Parameter | AttributeTargets.Property
                    | AttributeTargets.ReturnValue)]
    public class nqUpdateModeAttribute : Attribute {
        public readonly nqUpdateMethod UpdateMethod;
        public readonly string FromFile;

        /// <summary>
        /// FromFile stays null when the attribute is built with this constructor.
        /// </summary>
        public nqUpdateModeAttribute(nqUpdateMethod aUpdateMethod) {
            UpdateMethod = aUpdateMethod;
        }

        /// <summary>
        /// Sets UpdateMethod to nqUpdateMethod.FromFile in every case, so the named file always
        /// comes with that mode.
        /// </summary>
        public nqUpdateModeAttribute(
                string aFromFile
                ) {
            UpdateMethod = nqUpdateMethod.FromFile;
            FromFile = aFromFile;
        }
    }
}
