/*
 * Serializes one message type to and from XML strings with a serializer shared per type.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace JalbeNix.BRIVIVIAExtensions.Xml
{
    /// <summary>
    /// Converts MIS XML messages from and to their classes (UTF-8 text).
    /// </summary>
    public static class MessageConverter<T>
    {
        /// <summary>
        /// A static field in a generic class is separate for each T, so each message type builds
        /// its serializer once.
        /// </summary>
        private static readonly XmlSerializer s_Serializer = new XmlSerializer(typeof(T));

        public static T FromString(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)s_Serializer.Deserialize(reader);
            }
        }

        public static string ToString(T message)
        {
            using (var stream = new MemoryStream())
            {
                // UTF-8 without a byte-order mark keeps a stray BOM character out of the returned
                // string.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    s_Serializer.Serialize(writer, message);
                }
                // The writer is disposed first, which flushes all bytes into the stream before
                // they are read.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
