/*
 * Maps a job extension element for XmlSerializer. Every value is kept as text, and no number
 * parsing happens here.
 */
using System.Xml.Serialization;

namespace JalbeNix.BRIVIVIAExtensions.Jdf.Serialization
{
    /// <summary>
    /// The job extension of an OBLEDEX JDF. Each value is an element carrying an attribute of the
    /// same name, for example &lt;WebWidth WebWidth="330.0"/&gt;; the lanes are listed as
    /// &lt;Lanes&gt;&lt;Lane Width="50.0"/&gt;...&lt;/Lanes&gt;.
    /// </summary>
    public class Extension
    {
        [XmlAttribute]
        public string TemplateName;

        /// <summary>
        /// An [XmlElement] array becomes repeated sibling elements with no wrapper, so several
        /// OrderID elements each add one entry.
        /// </summary>
        [XmlElement]
        public ExtensionOrderID[] OrderID;

        [XmlElement]
        public ExtensionArticleID[] ArticleID;

        [XmlElement]
        public ExtensionArticleDescription[] ArticleDescription;

        [XmlElement]
        public ExtensionWebWidth[] WebWidth;

        [XmlElement]
        public ExtensionLaneOffset[] LaneOffset;

        [XmlElement]
        public ExtensionRepeatHeight[] RepeatHeight;

        [XmlElement]
        public ExtensionImagesPerLane[] ImagesPerLane;

        [XmlElement]
        public ExtensionPdfReferences[] PdfReferences;

        [XmlElement]
        public ExtensionPDFDieCut[] PDFDieCut;

        /// <summary>
        /// Unlike the arrays above, this one expects a &lt;Lanes&gt; wrapper, and each child must
        /// be named Lane.
        /// </summary>
        [XmlArrayItem("Lane")]
        public ExtensionLane[] Lanes;
    }

    /// <summary>
    /// Each holder reads only the attribute named like its element; other attributes and any text
    /// content are ignored.
    /// </summary>
    public class ExtensionOrderID { [XmlAttribute] public string OrderID; }

    public class ExtensionArticleID { [XmlAttribute] public string ArticleID; }

    public class ExtensionArticleDescription { [XmlAttribute] public string ArticleDescription; }

    public class ExtensionWebWidth { [XmlAttribute] public string WebWidth; }

    public class ExtensionLaneOffset { [XmlAttribute] public string LaneOffset; }

    public class ExtensionRepeatHeight { [XmlAttribute] public string RepeatHeight; }

    public class ExtensionImagesPerLane { [XmlAttribute] public string ImagesPerLane; }

    public class ExtensionPdfReferences { [XmlAttribute] public string PdfReferences; }

    public class ExtensionPDFDieCut { [XmlAttribute] public string PDFDieCut; }

    /// <summary>
    /// Width is read as a string, for example "50.0".
    /// </summary>
    public class ExtensionLane { [XmlAttribute] public string Width; }
}
