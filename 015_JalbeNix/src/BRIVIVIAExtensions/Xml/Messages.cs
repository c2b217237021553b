using System;
using System.Xml.Serialization;

namespace JalbeNix.BRIVIVIAExtensions.Xml
{
    /// <summary>
    /// SetJob message (MIS/1.xml): the job is the attributes of its Job element.
    /// </summary>
    [Serializable()]
    public class SetJob
    {
        public SetJobJob Job { get; set; }
    }

    /// <summary>
    /// Inspection start message sent to the MIS (MIS/2.xml).
    /// </summary>
    [Serializable()]
    public class InspectionStart
    {
        public InspectionStart()
        {
        }

        public InspectionStart(string jobName, string orderName, string rollID, string length)
        {
            JobName = jobName;
            OrderName = orderName;
            RollID = rollID;
            Length = length;
        }

        [XmlAttribute]
        public string JobName { get; set; }

        [XmlAttribute]
        public string OrderName { get; set; }

        [XmlAttribute]
        public string RollID { get; set; }

        [XmlAttribute]
        public string Length { get; set; }
    }

    /// <summary>
    /// Inspection stop message sent to the MIS (MIS/4.xml).
    /// </summary>
    [Serializable()]
    public class InspectionStop
    {
        public InspectionStop()
        {
        }

        public InspectionStop(string jobName, string orderName, string rollID, string length)
        {
            JobName = jobName;
            OrderName = orderName;
            RollID = rollID;
            Length = length;
        }

        [XmlAttribute]
        public string JobName { get; set; }

        [XmlAttribute]
        public string OrderName { get; set; }

        [XmlAttribute]
        public string RollID { get; set; }

        [XmlAttribute]
        public string Length { get; set; }
    }
}
