/*
 * Holds the attributes of one job for XML serialization. Every value is kept as an unparsed
 * string, so widths, counts, ranges and file names are neither checked nor converted here.
 */
using System;
using System.Xml.Serialization;
using AuxiliaryFunctions;

namespace JalbeNix.BRIVIVIAExtensions.Xml
{
    /// <summary>
    /// not used at the moment
    /// </summary>
     
    [Serializable()]
    public class SetJobJob
    {
        private string m_JobName;
        /// <summary>
        /// Each property is marked XmlAttribute, so XmlSerializer writes it as an attribute of the
        /// element rather than as a child element, and leaves a null value out of the output.
        /// </summary>
        [XmlAttribute]
        public string JobName
        {
            get { return m_JobName; }
            set { m_JobName = value; }
        }
        private string m_OrderName;

        [XmlAttribute]
        public string OrderName
        {
            get { return m_OrderName; }
            set { m_OrderName = value; }
        }
        private string m_LabelWidth;

        [XmlAttribute]
        public string LabelWidth
        {
            get { return m_LabelWidth; }
            set { m_LabelWidth = value; }
        }
        private string m_LabelHeight;

        [XmlAttribute]
        public string LabelHeight
        {
            get { return m_LabelHeight; }
            set { m_LabelHeight = value; }
        }
        /// <summary>
        /// Both distance values are stored exactly as given, with no unit or number format imposed.
        /// </summary>
        private string m_DistanceBetweenLabelsInX;

        [XmlAttribute]
        public string DistanceBetweenLabelsInX
        {
            get { return m_DistanceBetweenLabelsInX; }
            set { m_DistanceBetweenLabelsInX = value; }
        }
        private string m_DistanceBetweenLabelsInY;

        [XmlAttribute]
        public string DistanceBetweenLabelsInY
        {
            get { return m_DistanceBetweenLabelsInY; }
            set { m_DistanceBetweenLabelsInY = value; }
        }
        /// <summary>
        /// The counts stay strings, so a caller that needs numbers must parse them; text that is
        /// not a number is accepted here without error.
        /// </summary>
        private string m_LabelsCountInX;

        [XmlAttribute]
        public string LabelsCountInX
        {
            get { return m_LabelsCountInX; }
            set { m_LabelsCountInX = value; }
        }
        private string m_LabelsCountInY;

        [XmlAttribute]
        public string LabelsCountInY
        {
            get { return m_LabelsCountInY; }
            set { m_LabelsCountInY = value; }
        }
        private string m_ReferenceImage;

        [XmlAttribute]
        public string ReferenceImage
        {
            get { return m_ReferenceImage; }
            set { m_ReferenceImage = value; }
        }
        /// <summary>
        /// The file name is stored verbatim, with no path or existence check.
        /// </summary>
        private string m_DigiMaskPDF_FileName;

        [XmlAttribute]
        public string DigiMaskPDF_FileName
        {
            get { return m_DigiMaskPDF_FileName; }
            set { m_DigiMaskPDF_FileName = value; }
        }
        private string m_VariableDataOn;

        [XmlAttribute]
        public string VariableDataOn
        {
            get { return m_VariableDataOn; }
            set { m_VariableDataOn = value; }
        }
        /// <summary>
        /// FromRange and ToRange are independent strings; nothing here requires both to be set or
        /// requires FromRange to come before ToRange.
        /// </summary>
        private string m_FromRange;

        [XmlAttribute]
        public string FromRange
        {
            get { return m_FromRange; }
            set { m_FromRange = value; }
        }
        private string m_ToRange;

        [XmlAttribute]
        public string ToRange
        {
            get { return m_ToRange; }
            set { m_ToRange = value; }
        }
        private string m_RangeFilename;

        [XmlAttribute]
        public string RangeFilename
        {
            get { return m_RangeFilename; }
            set { m_RangeFilename = value; }
        }
        /// <summary>
        /// Like the other members, this is a plain backing field behind a pass-through property,
        /// and setting it has no side effect.
        /// </summary>
        private string m_NumberOfGoodLabelsToPrint;

        [XmlAttribute]
        public string NumberOfGoodLabelsToPrint
        {
            get { return m_NumberOfGoodLabelsToPrint; }
            set { m_NumberOfGoodLabelsToPrint = value; }
        }
    }
}
