/*
 * Reads a variable-data region from an XML <li> element into a rectangle in 72-dpi units, shifted
 * by a crop vector, together with its type, reference, rotation and text content. Transform builds
 * a new region in output pixels: it scales by the rotation-corrected dpi and flips the vertical
 * axis against the page height. It then mirrors, rotates and stretches the region as the
 * transformation settings say. Offset, Inflate, Distort and Intersect then change the rectangle in
 * place, and Distort maps the horizontal edges through the distortion service taken from the
 * service registry.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace JalbeNix.PdfValidation.PdfHandling
{
    /// <summary>
    /// incoming coordinates are in 72 dpi
    /// they have to be converted to the dpi of the transformation settings
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class VDPRegion : IVDPRegion
    { 
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rect is a struct, so the in-place methods below change this field directly, and the Rect
        /// property hands out copies.
        /// </summary>
        private Rect m_rect;

        public Rect Rect => m_rect;

        public string Ref { get; private set; }

        public string Type { get; private set; }

        public double Rotation { get; private set; }

        List<string> m_content = new List<string>();
        public IEnumerable<string> Content => m_content;
        public VDPRegion(XmlNode node, Vector cropVector)
        {
            InitFromXML(node, cropVector);
        }

        public override string ToString()
        {
            // Used by the DebuggerDisplay attribute on the class.
            return $"VDPRegion {Type}: {m_rect}, ContentElemnts: {m_content.Count}";
        }

        public VDPRegion Transform(IPdfTransformationSettings transform, Size pdfSize)
        {
            // The result shares the same content list instance rather than a copy.
            var result = new VDPRegion()
            {
                m_content = m_content,
                Type = Type,
                Ref = Ref
            };

            double scalingFactorX = transform.RotationCorrectedDpiX;
            double scalingFactorY = transform.RotationCorrectedDpiY;
            // Each length is scaled by dpi/72, so at 144 dpi a width of 50 becomes 100.
            result.m_rect.Height = scalingFactorY * m_rect.Height / 72;
            result.m_rect.Width = scalingFactorX * m_rect.Width / 72;
            result.m_rect.X = scalingFactorX * m_rect.X / 72;
            // The vertical axis is flipped: the scaled source bottom edge is measured down from
            // the top of pdfSize. With Y 100, height 50, 144 dpi and a page height of 1000, Bottom
            // 150 scales to 300 and Y becomes 700.
            result.m_rect.Y = pdfSize.Height - scalingFactorY * m_rect.Bottom / 72;

            if (transform.Flipped)
            {
                // Mirrors the rectangle across the page width and keeps its width.
                result.m_rect.X = pdfSize.Width - result.m_rect.Right;
            }

            if (transform.Rotation != 0)
            {
                // Rotates about the page centre; TransformBounds returns the axis-aligned box
                // around the rotated rectangle.
                var rot = new RotateTransform(transform.Rotation, pdfSize.Width / 2, pdfSize.Height / 2);

                result.m_rect = rot.TransformBounds(result.m_rect);
            }

            // Stretch is applied last and scales both position and size from the origin, in the
            // frame that is already rotated.
            result.m_rect.X *= transform.HorizontalStretch;
            result.m_rect.Width *= transform.HorizontalStretch;
            result.m_rect.Y *= transform.VerticalStretch;
            result.m_rect.Height *= transform.VerticalStretch;

            return result;
        }
        internal void Offset(Vector offset)
        {
            m_rect.Offset(offset);
        }
        internal void Inflate(Size inflation)
        {
            m_rect.Inflate(inflation);
        }
        internal void Distort()
        {
            _ = WebViewingSetting.MirrorLeftRight;
            _ = WebViewingSetting.RotateLiveImage;
            // The left and right edges are distorted separately, so the width follows the
            // distortion curve while Y and height stay unchanged; if the registry gives no
            // IDistortionService, the property is null and this call throws.
            double X = DistortionService.Distort(m_rect.Left);
            double Right = DistortionService.Distort(m_rect.Right);
            m_rect.X = X;
            m_rect.Width = Right - X;
        }

        internal bool Intersect(Rect rect)
        {
            // Rect.Intersect overwrites the rectangle, and with no overlap it becomes Rect.Empty
            // and the method returns false; a later Offset on that empty rectangle throws.
            m_rect.Intersect(rect);
            return !m_rect.IsEmpty;
        }

        private void InitFromXML(XmlNode node, Vector cropVector)
        {
            if (node.LocalName != "li")
                throw new ArgumentException("Unknown VDP Region tag. Expected a <li> element but got " + node.LocalName + ".");

            // Bit flags record which child elements parsed: 0x1 height, 0x2 offsetx, 0x4 offsety,
            // 0x8 width, 0x10 type, 0x20 ref, 0x40 vdp and 0x80 rotation.
            uint init = 0;

            foreach (XmlNode nd in node.ChildNodes)
            {
                switch (nd.LocalName)
                {
                    case "height":
                        double h;
                        // AllowDecimalPoint alone permits no sign, exponent or surrounding
                        // whitespace, so text such as "-5" fails to parse, is logged and leaves
                        // its bit unset.
                        if (double.TryParse(nd.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out h))
                        {
                            m_rect.Height = h;
                            init |= 0x1;
                        }
                        else
                        {
                            logger.Warn("Couldn't parse height: {0}", nd.InnerText);
                        }
                        break;
                    case "offsetx":
                        double x;
                        if (double.TryParse(nd.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out x))
                        {
                            // Offsets are made relative to the crop box by subtracting the crop
                            // vector.
                            m_rect.X = x - cropVector.X;
                            init |= 0x2;
                        }
                        else
                        {
                            logger.Warn("Couldn't parse offsetx: {0}", nd.InnerText);
                        }
                        break;
                    case "offsety":
                        double y;
                        if (double.TryParse(nd.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out y))
                        {
                            m_rect.Y = y - cropVector.Y;
                            init |= 0x4;
                        }
                        else
                        {
                            logger.Warn("Couldn't parse offsety: {0}", nd.InnerText);
                        }
                        break;
                    case "width":
                        double w;
                        if (double.TryParse(nd.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out w))
                        {
                            m_rect.Width = w;
                            init |= 0x8;
                        }
                        else
                        {
                            logger.Warn("Couldn't parse width: {0}", nd.InnerText);
                        }
                        break;
                    case "type":
                        Type = nd.InnerText;
                        init |= 0x10;
                        break;
                    case "ref":
                        Ref = nd.InnerText;
                        init |= 0x20;
                        break;
                    case "vdp":
                        // Only the first child of <vdp> is read, and it must be a <Seq>.
                        InitContent(nd.ChildNodes[0]);
                        init |= 0x40;
                        break;
                    case "rotation":
                        double deg;
                        if (double.TryParse(nd.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out deg))
                        {
                            Rotation = deg;
                            init |= 0x80;
                        }
                        else
                        {
                            logger.Warn("Couldn't parse rotation: {0}", nd.InnerText);
                        }
                        break;
                    default:
                        break;
                }
            }
            // The low five bits, height through type, are required, while ref, vdp and rotation
            // are optional; a region without type but with ref would report 2f.
            if ((init & 0x1f) != 0x1f)
            {
                throw new ArgumentException(String.Format("Missing initialization nodes in xml: {0:x}", init));
            }
        }

        private void InitContent(XmlNode xmlNode)
        {
            if (xmlNode.LocalName != "Seq")
                throw new ArgumentException("Unknown VDP Region tag. Expected a <Seq> element but got " + xmlNode.LocalName + ".");

            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                // Each entry must be an <li> whose first child is <text>; the first mismatch
                // throws and leaves the entries read so far in the list.
                if (child.LocalName != "li" || child.ChildNodes[0].LocalName != "text")
                    throw new ArgumentException("Unknown VDP Region tag. Expected a <li><text>content</text></li> element but got " + child.InnerText + ".");

                m_content.Add(child.ChildNodes[0].InnerText);
            }
        }
        /// <summary>
        /// Used only by Transform to build a result without XML.
        /// </summary>
        private VDPRegion() { }

        /// <summary>
        /// Both lookups run on every access, and the as casts give null when the registry entry is
        /// not of the expected type.
        /// </summary>
        private static TubeContracts.Configuration.IWebViewingSettings WebViewingSetting => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.WebViewing] as TubeContracts.Configuration.IWebViewingSettings;
        private IDistortionService DistortionService => ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Distortion] as IDistortionService;
    }
}
