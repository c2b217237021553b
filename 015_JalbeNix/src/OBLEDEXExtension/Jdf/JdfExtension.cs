using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using JalbeNix.BRIVIVIAExtensions.Jdf.Serialization;
using Newtonsoft.Json;
using NLog;

namespace JalbeNix.ObledexExtension.Jdf
{
    /// <summary>
    /// Reads the job data of a JDF document: its first element named Extension, in whatever
    /// namespace the document uses.
    /// </summary>
    public static class JdfExtension
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null when the document has no readable Extension; jsonData then stays null,
        /// otherwise it holds the job data as JSON.
        /// </summary>
        public static ObledexJobData DeserializeFromStream(Stream stream, out string jsonData)
        {
            jsonData = null;
            try
            {
                XElement element = XDocument.Load(stream).Descendants().First(e => e.Name.LocalName == nameof(Extension));
                string ns = element.Name.NamespaceName;
                var serializer = new XmlSerializer(typeof(Extension), null, null, new XmlRootAttribute(nameof(Extension)) { Namespace = ns }, ns);
                using (var reader = element.CreateReader())
                {
                    ObledexJobData jobData = ((Extension)serializer.Deserialize(reader)).ToJobData();
                    jsonData = JsonConvert.SerializeObject(jobData);
                    return jobData;
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Couldn't read the JDF extension");
                return null;
            }
        }
    }
}
