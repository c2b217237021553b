/*
 * Wraps a PDF opened from a file or stream and exposes its layer tree, separations and pages. It
 * rasterizes pages with content in disabled colour definitions removed and an optional die-cut
 * overlay drawn on top. Construction reads VDP regions from the XMP metadata, builds the layers,
 * separations and pages, and subscribes to their change events as well as to the transformation
 * settings and the die cut; most of these handlers raise ReRender with a PageRenderMode.
 * RenderPage works under a lock: it saves the document to memory, filters a reopened copy, saves
 * that again and rasterizes it. The class also keeps a label rectangle and anchor point in step
 * with later flips, rotations and stretches in the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Apitron.PDF.Kit;
using Apitron.PDF.Kit.FixedLayout;
using Apitron.PDF.Kit.FixedLayout.OptionalContent;
using Apitron.PDF.Rasterizer.Configuration;
using Apitron.PDF.Rasterizer.ErrorHandling;
using Brilato.Core.ImageProcessing;
using NLog;
using ImageUI.WpfControls;
using System.Text;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class PdfDocument : IDisposable
    {
        /// <summary>
        /// Dispose replaces this with the shared empty layer.
        /// </summary>
        public IPdfLayerComposit Layers;
        public readonly string FileName;
        public IPdfSeparations Separations;
        public readonly PdfPage[] Pages;

        internal FixedDocument pdfDocument;
        private PDFStreamManager streamManager;
        /// <summary>
        /// A single instance shared by all documents and assigned to Layers on Dispose.
        /// </summary>
        private static EmptyLayer emptyLayer = new EmptyLayer();

        internal IPdfTransformationSettings transformationSettings;

        #region IDisposable

        private bool disposed;
        private Point m_AnchorPoint;
        /// <summary>
        /// The label rectangle in pixels. While it is empty, LabelRectPX fills it from the first
        /// page with a non-empty rectangle.
        /// </summary>
        private Rectangle labelRectPX;
        /// <summary>
        /// These record the flip, rotation and stretch that the label rectangle last matched.
        /// TransformLabelRect and StretchLabelRect compare them with the current settings to work
        /// out what changed since then, and update them afterwards.
        /// </summary>
        private bool labelRectFlipped;
        private int labelRectRotation;
        private double labelHorzStretch;
        private double labelVertStretch;
        #endregion

        #region Events
        public event Action<PdfDocument> DocumentChanged = delegate { };
        public event Action<PdfDocument, PdfPage> PageChanged = delegate { };
        /// <summary>
        /// Tells listeners how much rendering work is needed. It is raised by layer visibility,
        /// separation, settings and die-cut changes, and by ForceRendering.
        /// </summary>
        internal event Action<PageRenderMode> ReRender = delegate { };
        #endregion

        #region Properties
        public int PageCount => Pages.Length;
        public string[] PageNames => Pages.Select(a => a.Name).ToArray();
        public string Title => pdfDocument.Title;
        public PdfDieCut DieCut => m_DieCut;
        public bool Loading { get; set; }

        private PdfDieCut m_DieCut = new PdfDieCut();

        public Color BackgroundColor = Color.White;
        #endregion

        #region VDP properties
        public List<VDPRegion> VDPRegions = new List<VDPRegion>();
        
        #endregion

        private bool m_renderingEnabled = true;

        /// <summary>
        /// Turning rendering back on raises a full re-render through SeparationChanged. Turning it
        /// off only makes RenderPage return null.
        /// </summary>
        internal bool RenderingEnabled
        {
            get { return m_renderingEnabled; }
            set
            {
                if (value != m_renderingEnabled)
                {
                    m_renderingEnabled = value;
                    if (value)
                        SeparationChanged(this, new PropertyChangedEventArgs("RenderingEnabled"));
                }
            }
        }

        #region Constraction
        /// <summary>
        /// SetLabelRect runs last because it reads transformationSettings, which must already be
        /// assigned, to record the baseline flip, rotation and stretch. ReadMetaData and the page
        /// table both read from pdfDocument, so the document is opened first.
        /// </summary>
        private PdfDocument(PDFStreamManager streamManager, string Name, IPdfTransformationSettings transformationSettings)
        {
            this.streamManager = streamManager;
            pdfDocument = new FixedDocument(this.streamManager.Stream);
            ReadMetaData();

            FileName = Name;
            this.transformationSettings = transformationSettings;

            Layers = CreateLayers();
            Separations = CreateSeparations();
            Pages = CreatePageTable();
            transformationSettings.PropertyChanged += OnSettingsChanged;
            m_DieCut.PropertyChanged += OnDieCutChanged;
            SetLabelRect(Rectangle.Empty);
        }

        /// <summary>
        /// Each child of the matched rdf:Seq becomes one VDPRegion, offset by the first page's crop
        /// box. Any exception is logged as a warning and keeps whatever regions were added before
        /// it; this includes a document with no pages or metadata that is not valid XML.
        /// </summary>
        private void ReadMetaData()
        {

            try
            {
                var md = pdfDocument.GetMetadata();
                var cropbox = GetCropBoxVector(pdfDocument.Pages[0]);
                if (md != null)
                {
                    var xd = new XmlDocument();
                    // The metadata bytes are decoded as UTF-8 before parsing.
                    xd.LoadXml(Encoding.UTF8.GetString(md));
                    var nsmgr = new XmlNamespaceManager(xd.NameTable);
                    nsmgr.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
                    nsmgr.AddNamespace("pzInfoExt", "http://ns.packz.com/infoext/1.0/");
                    // The descendant axis lets the RDF block sit at any depth below the document
                    // element.
                    var node = xd.DocumentElement.SelectSingleNode("descendant::rdf:RDF/rdf:Description/pzInfoExt:master/rdf:Seq", nsmgr);
                    if (node!=null)
                    {
                        foreach (var child in node.ChildNodes)
                        {
                            VDPRegions.Add(new VDPRegion((XmlNode)child, cropbox));

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Unable to read meta data");
            }
        }

        /// <summary>
        /// Offset of the crop box's lower-left corner from the media box's lower-left corner. It is
        /// a zero vector when the page has no crop box. Example: media box left 0 and bottom 0,
        /// crop box left 10 and bottom 20, gives (10, 20).
        /// </summary>
        private System.Windows.Vector GetCropBoxVector(Apitron.PDF.Kit.FixedLayout.Page p)
        {
            System.Windows.Vector res = new System.Windows.Vector();
            if (p.Boundary.HasCropBox)
            {
                res = new System.Windows.Vector(p.Boundary.CropBox.Left - p.Boundary.MediaBox.Left, p.Boundary.CropBox.Bottom - p.Boundary.MediaBox.Bottom);
            }

            return res;
        }
        public PdfDocument(Stream stream, string Name, IPdfTransformationSettings transformationSettings)
            : this(new PDFStreamManager(stream, Name), Name, transformationSettings)
        {
        }

        public PdfDocument(string fileName, IPdfTransformationSettings transformationSettings)
            : this(new PDFStreamManager(fileName), fileName, transformationSettings)
        {
        }
        #endregion

        /// <summary>
        /// Repeat calls return at once because of the disposed flag.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            if (transformationSettings != null)
                transformationSettings.PropertyChanged -= OnSettingsChanged;

            Layers = emptyLayer;

            pdfDocument?.Dispose();
            streamManager?.Dispose();

            if (m_DieCut != null)
            {
                m_DieCut.PropertyChanged -= OnDieCutChanged;
                m_DieCut = null;
            }
        }

        /// <summary>
        /// The assignment raises PropertyChanged on m_DieCut, so OnDieCutChanged requests a full
        /// re-render.
        /// </summary>
        public void SetDieCut(PdfDocument doc)
        {
            m_DieCut.DieCut = doc;
        }

        private void OnDieCutChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any die-cut property change counts, including Enabled toggles, not only a new
            // document.
            ReRender(PageRenderMode.All);
        }

        private PdfLayerGroup CreateLayers()
        {
            // The null-conditional access lets a PDF without optional content properties pass
            // nulls to PdfLayerGroup.
            PdfLayerGroup layers = new PdfLayerGroup(pdfDocument?.OCProperties?.Groups, pdfDocument?.OCProperties?.DefaultConfig);
            SubscribeToLayer(layers);

            return layers;
        }

        /// <summary>
        /// Recursion subscribes every node, so a visibility change at any depth reaches
        /// LayerChanged.
        /// </summary>
        private void SubscribeToLayer(IPdfLayerComposit layer)
        {
            layer.PropertyChanged += LayerChanged;
            foreach (var child in layer.GetChildren())
                SubscribeToLayer(child);
        }

        private void LayerChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Visible" changes trigger rendering; other layer properties are ignored here.
            if ("Visible".Equals(e.PropertyName))
                ReRender(PageRenderMode.All);
        }

        public void ForceRendering(PageRenderMode mode = PageRenderMode.All)
        {
            ReRender(mode);
        }

        /// <summary>
        /// Each separation's change event requests a full re-render.
        /// </summary>
        private IPdfSeparations CreateSeparations()
        {
            var separations = new PdfSeparations(pdfDocument);
            foreach (PdfSeparation separation in separations.GetDocumentSeparations())
                separation.PropertyChanged += SeparationChanged;

            return separations;
        }

        /// <summary>
        /// Creates one PdfPage per PDF page, indexed from zero. Each page forwards its own changes
        /// through PageChanged.
        /// </summary>
        private PdfPage[] CreatePageTable()
        {
            var pages = new List<PdfPage>();
            for (int i = 0; i < pdfDocument.Pages.Count; i++)
            {
                var page = new PdfPage(this, i);
                page.PropertyChanged += OnPageChanged;
                pages.Add(page);
            }

            return pages.ToArray();
        }
        /// <summary>
        /// ReRender is raised for every settings change, including mode None. Only None changes
        /// also raise DocumentChanged.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            var renderMode = GetRenderModeFromPropertyName(e.PropertyName);
            ReRender(renderMode);

            if (renderMode == PageRenderMode.None)
                DocumentChanged(this);
        }

        /// <summary>
        /// Records rect together with the current flip, rotation and stretch as the baseline that
        /// later TransformLabelRect and StretchLabelRect calls compare against.
        /// </summary>
        internal void SetLabelRect(Rectangle rect)
        {
            labelRectFlipped = transformationSettings.Flipped;
            labelRectRotation = transformationSettings.Rotation;
            labelHorzStretch = transformationSettings.HorizontalStretch;
            labelVertStretch = transformationSettings.VerticalStretch;
            labelRectPX = rect;


        }


        /// <summary>
        /// Only enabled pages are invalidated.
        /// </summary>
        public void Invalidate()
        {
            foreach (var p in Pages)
                if (p.Enabled) p.Invalidate();
        }



        public Point AnchorPoint
        {
            get
            {
                // The stored anchor is used only when it is non-empty and lies inside the label
                // rectangle. Otherwise GetCenter of that rectangle is returned.
                if (LabelRectPX.Contains(m_AnchorPoint) && !m_AnchorPoint.IsEmpty)
                    return m_AnchorPoint;
                else
                    return LabelRectPX.GetCenter();
            }
            set
            {
                m_AnchorPoint = value;
            }
        }


        public Rectangle LabelRectPX
        {
            get
            {
                // The first non-empty page rectangle is cached in labelRectPX. If every page
                // rectangle is empty, the field stays empty and the search repeats on each read.
                if (labelRectPX.IsEmpty)
                {
                    foreach (var p in Pages)
                        if (!p.PageRect.IsEmpty)
                        {
                            labelRectPX = p.PageRect;
                            break;
                        }
                }
                return labelRectPX;
            }
        }


        /// <summary>
        /// Rotates pt about the origin by deg degrees using the standard rotation matrix, rounding
        /// to integers. Example: (10, 0) at 90 degrees gives (0, 10).
        /// </summary>
        private Point TransformPoint(Point pt, double deg)
        {
            double rad = deg * Math.PI / 180;

            return new Point(
                (int)Math.Round(pt.X * Math.Cos(rad) - pt.Y * Math.Sin(rad)),
                (int)Math.Round(pt.X * Math.Sin(rad) + pt.Y * Math.Cos(rad))
            );
        }

        /// <summary>
        /// Mirrors and rotates a label rectangle and anchor to follow the settings changes made
        /// since the recorded flip and rotation. Those records are updated in the process, so each
        /// change is applied only once.
        /// </summary>
        public (Rectangle LabelRect, Point AnchorPoint) TransformLabelRect(Size bitmapSize, Rectangle currentLabelRect, Point currentAnchorPoint)
        {
            var labelRect = currentLabelRect;
            var anchorPoint = currentAnchorPoint;

            // Mirrors horizontally across the bitmap width. Example: width 100 and a rectangle at
            // X 10 with width 20 (Right 30) gives a new X of 70.
            if (labelRectFlipped != transformationSettings.Flipped)
            {
                labelRectFlipped = transformationSettings.Flipped;
                labelRect = new Rectangle(
                    bitmapSize.Width - labelRect.Right,
                    labelRect.Top,
                    labelRect.Width,
                    labelRect.Height
                );
            }

            //Calculate rotation (increase rotation to 360 or more degrees if needed...)
            double rot = transformationSettings.Rotation;
            // Lifts rot to at least the recorded rotation so deg is never negative. Example:
            // recorded 270 and current 90 makes rot 450, so deg is 180.
            while (rot < labelRectRotation)
                rot += 360;

            if (rot != labelRectRotation)
            {
                double deg = rot - labelRectRotation;
                labelRectRotation = transformationSettings.Rotation;

                var p1 = TransformPoint(labelRect.Location, deg); //upper left
                var p2 = TransformPoint(new Point(labelRect.Right, labelRect.Bottom), deg); //lower right

                anchorPoint = TransformPoint(anchorPoint, deg);

                // Rotating about the origin puts the points at negative coordinates, and the
                // offset moves them back into the bitmap. Example: at 90 degrees (x, y) becomes
                // (-y, x), and adding the width gives (W - y, x). Any angle other than 90, 180 or
                // 270 gets no offset.
                switch ((int)deg)
                {
                    case 90:
                        p1.Offset(new Point(bitmapSize.Width, 0));
                        p2.Offset(new Point(bitmapSize.Width, 0));
                        anchorPoint.Offset(new Point(bitmapSize.Width, 0));
                        break;

                    case 180:
                        p1.Offset(new Point(bitmapSize.Width, bitmapSize.Height));
                        p2.Offset(new Point(bitmapSize.Width, bitmapSize.Height));
                        anchorPoint.Offset(new Point(bitmapSize.Width, bitmapSize.Height));
                        break;

                    case 270:
                        p1.Offset(new Point(0, bitmapSize.Height));
                        p2.Offset(new Point(0, bitmapSize.Height));
                        anchorPoint.Offset(new Point(0, bitmapSize.Height));
                        break;
                }

                // The rectangle is rebuilt from the minimum and the absolute differences because
                // rotation can swap which corner is the upper left.
                var width = Math.Abs(p1.X - p2.X);
                var height = Math.Abs(p1.Y - p2.Y);
                labelRect = new Rectangle(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), width, height);
            }

            return (labelRect, anchorPoint);
        }

        /// <summary>
        /// Scales the label rectangle by the ratio of the new stretch to the recorded stretch. It
        /// also returns the translation that moves the scaled anchor back to its old position.
        /// </summary>
        public (Point TranslationOffset, Rectangle LabelRect) StretchLabelRect(Size newSize, Rectangle labelRect, Point anchor)
        {
            //Calculate stretching
            double scaleX = 1;
            double scaleY = 1;

            // A recorded stretch of zero is replaced by the current setting, so no scale is
            // computed against zero.
            if (labelHorzStretch == 0)
                labelHorzStretch = transformationSettings.HorizontalStretch;

            if (labelVertStretch == 0)
                labelVertStretch = transformationSettings.VerticalStretch;

            var newHorzStretch = transformationSettings.HorizontalStretch;
            var newVertStretch = transformationSettings.VerticalStretch;

            if (labelHorzStretch != newHorzStretch)
            {
                // Example: recorded 100 and new 150 gives scaleX 1.5, and the record becomes 150.
                scaleX = (double)newHorzStretch / labelHorzStretch;
                labelHorzStretch = newHorzStretch;
            }

            if (labelVertStretch != newVertStretch)
            {
                scaleY = (double)newVertStretch / labelVertStretch;
                labelVertStretch = newVertStretch;
            }

            // Dividing newSize by the scale recovers the size before stretching. It is used only
            // to normalize the anchor.
            var inputSize = new System.Windows.Size(newSize.Width / scaleX, newSize.Height / scaleY);
            if (scaleX != 1 || scaleY != 1)
            {
                var anchorXNormalized = anchor.X / inputSize.Width;
                var anchorYNormalized = anchor.Y / inputSize.Height;

                var anchorXAfter = anchorXNormalized * newSize.Width;
                var anchorYAfter = anchorYNormalized * newSize.Height;

                // This works out to anchor.X * (1 - scaleX). Example: anchor X 100 and scaleX 1.5
                // moves the anchor to 150, so dx is -50, which brings it back to 100.
                var dx = (int)Math.Round(anchor.X - anchorXAfter);
                var dy = (int)Math.Round(anchor.Y - anchorYAfter);

                return (new Point(dx, dy), new Rectangle(
                    (int)Math.Round(scaleX * labelRect.X),
                    (int)Math.Round(scaleY * labelRect.Y),
                    (int)Math.Round(scaleX * labelRect.Width),
                    (int)Math.Round(scaleY * labelRect.Height)
                ));
            }

            // When the stretch is unchanged, the result is a zero offset and the same rectangle.
            return (Point.Empty, labelRect);
        }

        public Point TransformationOffset { get; set; }

        /// <summary>
        /// Pages that are enabled and have at least one copy.
        /// </summary>
        public PdfPage[] VisiblePages => Pages.Where(a => a.Enabled && a.CopyCount > 0).ToArray();

        /// <summary>
        /// DPI and rotation changes need a full render, while stretch and flip changes need only a
        /// transform. "LabelRectPX" and any unlisted name map to None.
        /// </summary>
        private static PageRenderMode GetRenderModeFromPropertyName(string propertyName)
        {
            switch (propertyName)
            {
                case "DpiY":
                case "DpiX":
                case "Rotation":
                    return PageRenderMode.All;
                case "VerticalStretch":
                case "HorizontalStretch":
                case "Flipped":
                    return PageRenderMode.Transform;
                case "LabelRectPX":
                default:
                    return PageRenderMode.None;
            }
        }

        private void OnPageChanged(object sender, PropertyChangedEventArgs e)
        {
            PageChanged(this, (PdfPage)sender);
        }

        /// <summary>
        /// RenderingEnabled also calls this directly when rendering is switched back on.
        /// </summary>
        private void SeparationChanged(object sender, PropertyChangedEventArgs e)
        {
            ReRender(PageRenderMode.All);
        }

        /// <summary>
        /// Serializes RenderPage, so renders from different threads run one at a time against
        /// pdfDocument.
        /// </summary>
        private object m_RenderLock = new object();
        /// <summary>
        /// Returns null when rendering is disabled. If any step throws, the exception is logged
        /// with the file name and page, and null is returned.
        /// </summary>
        internal Bitmap RenderPage(int page)
        {
            lock (m_RenderLock)
            {
                if (!RenderingEnabled)
                    return null;
                try
                {
                    using (Stream separationsStream = new MemoryStream())
                    {
                        using (Stream layerStream = new MemoryStream())
                        {
                            // The working document is saved and then reopened in
                            // ProcessSeparations. Element removal therefore changes only that
                            // copy, never pdfDocument.
                            pdfDocument.Save(layerStream);
                            ProcessSeparations(page, separationsStream, layerStream);
                        }


                        // Rewinds the stream so Rasterize reads the filtered copy from its start.
                        separationsStream.Seek(0, SeekOrigin.Begin);
                        var result = Rasterize(separationsStream, page);
                        if (DieCut != null && DieCut.Available && DieCut.Enabled)
                        {
                            int pg = 0;
                            // Uses the die-cut page with the same index when the die cut has one,
                            // and its first page otherwise. Example: a one-page die cut used while
                            // rendering page 3 draws its page 0.
                            if (DieCut.DieCut.PageCount > page)
                                pg = page;
                            
                            var diecutImage = DieCut.DieCut.Pages[pg].RenderedImage;
                            OverlayBitmap(result, diecutImage);
                        }
                        
                            
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Couldn't rasterize PDF '{0}' page {1}", FileName, page);
                    return null;
                }
            }
        }

        /// <summary>
        /// Reopens the saved copy, filters the elements of the requested page only, and writes the
        /// result to separationStream.
        /// </summary>
        private void ProcessSeparations(int page, Stream separationStream, Stream layerStream)
        {
            layerStream.Seek(0, SeekOrigin.Begin);
            using (FixedDocument document = new FixedDocument(layerStream))
            {
                var allDefinitions = document.GetColorDefinitions();

                var enabledDefinitions = new List<string>(Separations.EnabledSeparationNames);
                ProcessElements(enabledDefinitions, allDefinitions, document, document.Pages[page].Elements,
                    enabledDefinitions.Contains("CMYK"));

                document.Save(separationStream);
            }
        }
        //Set destination area to transparent if pixel is white. Some pdf files contain white background in the asdiecut layer. This is done for preview purposes only
        private Bitmap OverlayBitmap(Bitmap destination, Bitmap overlay)
        {
            Brilato.Core.ImageProcessing.Image img = new Brilato.Core.ImageProcessing.Image(overlay, "temp");
            ColorReplace replace = new ColorReplace();
            replace.AddColor(Color.White, Color.Transparent);
            replace.Roi = new Rectangle(0, 0, img.Width, img.Height);
            img.RunImageTask(replace, "", img.Width, img.Height, false, true);


            using (Graphics g = Graphics.FromImage(destination))
            {
                g.CompositingMode =
                    System.Drawing.Drawing2D.CompositingMode.SourceOver;


                // Centers the overlay. Example: a destination 1000 wide and an overlay 800 wide
                // give x = 100; a larger overlay gives a negative offset and is clipped on both
                // sides.
                int x = (destination.Width - overlay.Width) / 2;
                int y = (destination.Height - overlay.Height) / 2;
                g.DrawImage(overlay, new Point(x, y));

            }

            // Draws into destination and returns it; RenderPage does not use the return value.
            return destination;
        }
        private Bitmap Rasterize(Stream stream, int page)
        {
            using (FixedDocument document = new FixedDocument(stream))
            {
                // Uses the settings' rotation-corrected DPI values instead of the plain DpiX and
                // DpiY.
                float dpiX = (float)transformationSettings.RotationCorrectedDpiX;
                float dpiY = (float)transformationSettings.RotationCorrectedDpiY;
                log.Info("Rendering page {0} of {1} with resolution ({2},{3})", page, FileName, dpiX, dpiY);
                RenderingSettings renderSettings = new RenderingSettings();
                renderSettings.RenderMode = RenderMode.Low;
                // ToArgb packs the colour as 0xAARRGGBB, which is reinterpreted as uint.
                renderSettings.BackgroundColor = (uint)BackgroundColor.ToArgb();
                renderSettings.ScaleMode = ScaleMode.StretchToMediaBox;

                return document.Pages[page].Render(new Apitron.PDF.Kit.Configuration.Resolution(dpiX, dpiY),
                    renderSettings
                );
            }
        }

        /// <summary>
        /// Walks the elements and removes those whose colour definitions are not enabled, recursing
        /// into forms so nested content is filtered in place. When device colour spaces are in use,
        /// an element whose definition is missing from allDefinitions is kept.
        /// </summary>
        private static void ProcessElements(IList<string> enabledDefinitions, IList<string> allDefinitions,
            FixedDocument document,
            Apitron.PDF.Kit.FixedLayout.ContentElements.IContentElementsEnumerator elements,
            bool useDeviceColorSpaces)
        {
            foreach (var element in elements)
            {
                if (element == null) //this should never happen, but who knows?
                    continue;

                //define values for processing color spaces
                string stroke = string.Empty;
                string nonstroke = string.Empty;

                switch (element.ElementType)
                {
                    // Inline images are always kept.
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.InlineImage:
                        continue;
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.DrawingOperation:
                        var dec = (Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingContentElement)element;
                        //we don't need to process this one because we don't now independent controll over
                        // the stroke and fill colors
                        if (!dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingOperationType
                            .StrokePath) && !dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements
                            .DrawingOperationType.FillPath))
                        {
                            continue;
                        }

                        // Both colour spaces are looked up even when the operation uses only one
                        // of them.
                        nonstroke = document.ResourceManager.GetResource(dec.NonStrokingColorSpaceID).GetColorDefinition();
                        stroke = document.ResourceManager.GetResource(dec.StrokingColorSpaceID).GetColorDefinition();

                        var strokePathOnly = !dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingOperationType.FillPath)
                                             && dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingOperationType.StrokePath);

                        var fillPathOnly = dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingOperationType.FillPath)
                             && !dec.OperationType.HasFlag(Apitron.PDF.Kit.FixedLayout.ContentElements.DrawingOperationType.StrokePath);

                        // This only stroke - we're interested in stroke space
                        if (strokePathOnly && !enabledDefinitions.Contains(stroke))
                        {
                            //If we use device colors we can look at all definitions
                            //and remove color if corresponding OutputIntent is disabled
                            if (useDeviceColorSpaces && !allDefinitions.Contains(stroke))
                                continue;

                            element.Remove();
                            continue;
                        }

                        // This only fill - we're interested in nonstroke space
                        if (fillPathOnly && !enabledDefinitions.Contains(nonstroke))
                        {
                            //If we use device colors we can look at all definitions
                            //and remove color if corresponding OutputIntent is disabled
                            if (useDeviceColorSpaces && !allDefinitions.Contains(nonstroke))
                                continue;

                            element.Remove();
                            continue;
                        }

                        // Paths that only fill or only stroke have been decided by the two checks
                        // above; only paths that do both reach the test below.
                        if (fillPathOnly || strokePathOnly)
                            continue; //we've already decided here
                        // A path that both fills and strokes is kept if either colour is enabled,
                        // or, with device colour spaces, if neither colour is among the document's
                        // definitions. The && operators bind tighter than ||, which groups the
                        // last two checks together.
                        if (enabledDefinitions.Contains(nonstroke)
                            || enabledDefinitions.Contains(stroke)
                            || useDeviceColorSpaces && !allDefinitions.Contains(nonstroke)
                            && !allDefinitions.Contains(stroke))
                        {
                            continue;
                        }

                        element.Remove();
                        continue;
                    // Raster images are kept only when "CMYK" is enabled and are removed
                    // otherwise, whatever their colour.
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.RasterImage:
                        if (enabledDefinitions.Contains("CMYK")) //special case for CMYK
                            continue;
                        element.Remove();
                        continue;
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.Shading:

                        var shadingContentElement = (Apitron.PDF.Kit.FixedLayout.ContentElements.ShadingContentElement)element;

                        // A shading has a single colour space, so only the nonstroke value is
                        // checked.
                        nonstroke = document.ResourceManager.GetResource(shadingContentElement.Shading.ColorSpaceResourceID).GetColorDefinition();

                        if (enabledDefinitions.Contains(nonstroke)
                            || useDeviceColorSpaces && !allDefinitions.Contains(nonstroke))
                        {
                            continue;
                        }

                        element.Remove();
                        continue;
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.Form:
                        // Form elements themselves are never removed; only their inner elements
                        // are filtered by the recursive call.
                        ProcessElements(enabledDefinitions, allDefinitions, document, ((Apitron.PDF.Kit.FixedLayout.ContentElements.FormContentElement)element).FormXObject.Elements,
                            useDeviceColorSpaces);
                        continue;
                    case Apitron.PDF.Kit.FixedLayout.ContentElements.ElementType.Text:
                        var text = (Apitron.PDF.Kit.FixedLayout.ContentElements.TextContentElement)element;
                        nonstroke = document.ResourceManager.GetResource(text.NonStrokingColorSpaceID).GetColorDefinition();
                        stroke = document.ResourceManager.GetResource(text.StrokingColorSpaceID).GetColorDefinition();
                        // Text is kept if either its fill or its stroke colour is enabled.
                        // Otherwise it is removed, unless device colour spaces are in use and
                        // neither definition appears in allDefinitions.
                        if (!enabledDefinitions.Contains(nonstroke) && !enabledDefinitions.Contains(stroke))
                            //If we use device colors we can look at all definitions
                            //and remove color if corresponding OutputIntent is disabled
                            if (!useDeviceColorSpaces || allDefinitions.Contains(nonstroke) || allDefinitions.Contains(stroke))
                            {
                                element.Remove();
                            }

                        continue;
                    default:
                        //we don't know / care about other elements
                        continue;
                }
            }
        }
        static NLog.Logger log = LogManager.GetCurrentClassLogger();
    }
}
