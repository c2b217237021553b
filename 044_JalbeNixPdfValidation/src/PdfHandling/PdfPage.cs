/*
 * Represents one page of a loaded PDF and produces its display image off the UI thread. A page
 * reacts to the document's ReRender event, unless the document is still loading, by handing a mode
 * to its DelayedRenderer. The renderer merges requests and runs a single background loop. Each
 * pass snapshots page and document state into a RenderedImages value, rasterises or re-transforms,
 * applies flip, rotation and stretch, and places the label rectangle. The results are then written
 * back to the document under its lock. The UI learns of each finished pass through a PageImage
 * change raised on the dispatcher of the thread that created the page.
 */
using ImageUI;
using ImageUI.WpfControls;

using NLog;

using JalbeNix.PdfValidation.UI.Windows;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace JalbeNix.PdfValidation.PdfHandling
{
    public class PdfPage : IPdfElement
    {
        /// <summary>
        /// Index into the document's page collection, used both for the label and for rasterising.
        /// </summary>
        readonly int pageNumber;
        bool enabled;
        public readonly PdfDocument Document;
        int copyCount;

        public System.Collections.Generic.IEnumerable<VDPRegion> VDPRegions
        {
            get
            {
                // Regions are mapped with the document's transformation settings against the size
                // of the raw rendered image, taken before flip, rotation and stretch; before the
                // first render there is no image and the sequence is empty.
                var img = this.RenderedImage;
                if (img != null)
                {
                    return Document.VDPRegions.Select(v => v.Transform(Document.transformationSettings, img.Size.ToWpfSize()));
                }
                return Array.Empty<VDPRegion>();
            }
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        DelayedRenderer m_Renderer;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Enabled)));

            }
        }

        /// <summary>
        /// Read fresh from the document on every access rather than cached.
        /// </summary>
        public string Name => Document.pdfDocument.Pages[pageNumber].GetLabel(Document.pdfDocument);

        public int CopyCount
        {
            get
            {
                return copyCount;
            }
            set
            {
                copyCount = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(CopyCount)));
            }
        }

        public int PageNumber { get { return pageNumber; } }

        /// <summary>
        /// Forces a full pass that rasterises the page again, not only a re-transform.
        /// </summary>
        public void Invalidate()
        {
            OnReRender(PageRenderMode.All);
        }

        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        internal PdfPage(PdfDocument document, int page)
        {
            pageNumber = page;
            copyCount = 1;
            this.Document = document;
            // Every page subscribes, so one document-wide ReRender reaches all pages.
            document.ReRender += OnReRender;
            // Only the first page starts enabled.
            this.enabled = (page == 0);
            this.copyCount = 1;
            // The renderer captures the current dispatcher here, so pages must be created on the
            // thread that should receive the change notifications.
            m_Renderer = new DelayedRenderer(this);
            m_Renderer.PropertyChanged += OnRendered;
        }
        /// <summary>
        /// Any renderer change is forwarded as a PageImage change.
        /// </summary>
        private void OnRendered(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(PageImage)));
        }

        private void OnReRender(PageRenderMode renderMode)
        {
            // Requests made while the document is loading are dropped, not queued; a later
            // ReRender or Invalidate is needed once loading ends.
            if (!Document.Loading)
            {
                m_Renderer.ReRender(renderMode);
            }
        }

        /// <summary>
        /// A per-pass snapshot of the page's images and the document's label placement; it is
        /// rendered outside the locks and then written back whole.
        /// </summary>
        struct RenderedImages
        {
            public Bitmap RenderedImage;
            public Bitmap PageImage;
            public Rectangle LabelRect;
            public Point AnchorPoint;
            public Point TransformationOffset;

            internal RenderedImages(PdfPage page)
            {
                RenderedImage = page.RenderedImage;
                PageImage = page.PageImage;
                LabelRect = page.LabelRect;
                AnchorPoint = page.Document.AnchorPoint;
                // The offset always starts from zero and is recomputed by each pass.
                TransformationOffset = Point.Empty;
            }

            /// <summary>
            /// Transform reuses the previous raster and only reapplies flip, rotation and stretch;
            /// All rasterises the page again first; any other mode returns with the snapshot
            /// unchanged.
            /// </summary>
            internal void Render(PdfPage page, PageRenderMode mode)
            {
                switch (mode)
                {
                    case PageRenderMode.Transform:
                        break;
                    case PageRenderMode.All:
                        RenderedImage = page.Document.RenderPage(page.pageNumber);
                        break;
                    default:
                        return;
                }
                PageImage = page.TransformStretchImage(RenderedImage);
                if (PageImage != null)
                {
                    var pageRect = new Rectangle(new Point(0, 0), PageImage.Size);
                    // An unset label rectangle defaults to the whole transformed page, and an
                    // unset anchor to the rectangle's centre; Point.IsEmpty is true for (0,0), so
                    // an anchor at the origin also counts as unset.
                    if (LabelRect.IsEmpty)
                    {
                        LabelRect = pageRect;
                    }
                    if (AnchorPoint.IsEmpty)
                    {
                        AnchorPoint = LabelRect.GetCenter();
                    }
                    (LabelRect, AnchorPoint) = page.Document.TransformLabelRect(PageImage.Size, LabelRect, AnchorPoint);
                    (TransformationOffset, LabelRect) = page.Document.StretchLabelRect(PageImage.Size, LabelRect, AnchorPoint);
                    // The transform and stretch steps run on the rectangle in that order, and the
                    // result is clipped to the page bounds, so a label reaching past the right
                    // edge of a 1200-pixel-wide page is cut to end at 1200.
                    LabelRect.Intersect(pageRect);
                }
            }
        }

        private class DelayedRenderer : INotifyPropertyChanged
        {
            /// <summary>
            /// Null until the first pass has finished.
            /// </summary>
            RenderedImages? m_Images;
            /// <summary>
            /// The request still waiting to be picked up; None means there is nothing to do.
            /// </summary>
            PageRenderMode m_RenderMode = PageRenderMode.None;
            /// <summary>
            /// True while a background loop is running, so further requests only update the pending
            /// mode.
            /// </summary>
            bool m_Rendering;
            object m_ImageLock = new object();
            object m_RenderLock = new object();
            PdfPage m_Page;
            Dispatcher m_Dispatcher;
            public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

            public DelayedRenderer(PdfPage page)
            {
                m_Page = page;
                m_Dispatcher = Dispatcher.CurrentDispatcher;
            }

            public void ReRender(PageRenderMode mode)
            {
                lock (m_RenderLock)
                {
                    // The lower-valued of the pending and requested modes is kept, so requests
                    // that arrive before the loop picks them up merge into one.
                    if (m_RenderMode > mode)
                    {
                        m_RenderMode = mode;
                    }
                    // Only one loop runs per page; a loop already running picks up the updated
                    // mode on its next turn.
                    if (!m_Rendering && m_RenderMode != PageRenderMode.None)
                    {
                        m_Rendering = true;
                        // Created on the calling thread and disposed when the loop ends, whether
                        // normally or by an exception.
                        var hourGlass = new WaitCursor(false, false);
                        // Loop around until no new rerenders have been requested to avoid rendering multiple versions in succession.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            try
                            {
                                while (true)
                                {
                                    var renderMode = PageRenderMode.None;
                                    lock (m_RenderLock)
                                    {
                                        // Clearing the flag in the same locked step that finds no
                                        // work leaves no gap in which a new request could be
                                        // missed.
                                        renderMode = m_RenderMode;
                                        m_RenderMode = PageRenderMode.None;
                                        if (renderMode == PageRenderMode.None)
                                        {
                                            m_Rendering = false;
                                            break;
                                        }
                                    }
                                    Render(renderMode);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failed render ends this loop, so the flag is cleared to let the
                                // next request start a new one.
                                lock (m_RenderLock)
                                {
                                    m_Rendering = false;
                                }
                                logger.Warn(e, "Couldn't render page {0} of {1}", m_Page.pageNumber, m_Page.Document.FileName);
                            }
                            finally
                            {
                                hourGlass.Dispose();
                            }
                        });
                    }
                }
            }

            /// <summary>
            /// Before the first pass this returns a default snapshot whose bitmaps are null, and
            /// the page's image properties pass that null on.
            /// </summary>
            public RenderedImages Images
            {
                get
                {
                    lock (m_ImageLock)
                    {
                        return m_Images.GetValueOrDefault();
                    }
                }
            }

            /// <summary>
            /// Works on a copy so the slow raster and transforms run without holding either lock;
            /// only taking the snapshot and writing it back are locked.
            /// </summary>
            private void Render(PageRenderMode mode)
            {
                RenderedImages images;
                // The pages of a document render on their own tasks, so the document-wide state is
                // read and written back under the document's lock as well.
                lock (m_Page.Document)
                lock (m_ImageLock)
                {
                    images = new RenderedImages(m_Page);
                }
                // Do the actual render
                images.Render(m_Page, mode);
                lock (m_Page.Document)
                lock (m_ImageLock)
                {
                    // Image, offset, label rectangle and anchor are written back together under
                    // both locks.
                    m_Images = images;
                    m_Page.Document.TransformationOffset = images.TransformationOffset;
                    m_Page.Document.SetLabelRect(images.LabelRect);
                    m_Page.Document.AnchorPoint = images.AnchorPoint;
                }
                // InvokeAsync queues the notification without waiting, so the background loop can
                // go straight on to the next request.
                m_Dispatcher.InvokeAsync(() =>
                {
                    // Now tell the UI that we've rendered on a background thread
                    NotifyPropertyChange(nameof(Images));
                }, DispatcherPriority.Render);
            }

            protected void NotifyPropertyChange([CallerMemberName]string propertyName = "")
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal Bitmap RenderedImage { get { return m_Renderer.Images.RenderedImage; } }

        public Bitmap PageImage => m_Renderer.Images.PageImage;

        /// <summary>
        /// The document's label rectangle clipped to this page, or the whole page when the two do
        /// not overlap. Example: label (50,50,200,200) on a 100x100 page gives (50,50,50,50).
        /// Before a render PageRect is empty, so the result is empty too.
        /// </summary>
        public Rectangle LabelRect
        {
            get
            {
                var retVal = Document.LabelRectPX;
                retVal.Intersect(PageRect);
                if (retVal.IsEmpty)
                {
                    return PageRect;
                }
                else
                {
                    return retVal;
                }
            }
        }

        public Rectangle PageRect
        {
            get
            {
                var img = PageImage;
                if (img != null)
                {
                    return new Rectangle(0, 0, img.Width, img.Height);
                }
                return Rectangle.Empty;
            }
        }

        public bool Available => true;

        /// <summary>
        /// Works on a clone so the cached raster stays untouched; the flip is applied before the
        /// rotation, and any rotation other than 90, 180 or 270 leaves the image unrotated.
        /// </summary>
        private Bitmap TransformStretchImage(Bitmap img)
        {
            if (img == null)
            {
                return null;
            }
            var size = Size.Empty;
            try
            {
                using (var retVal = (Bitmap)img.Clone())
                {
                    if (Document.transformationSettings.Flipped)
                    {
                        retVal.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    }

                    switch (Document.transformationSettings.Rotation)
                    {
                        case 90:
                            retVal.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 180:
                            retVal.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 270:
                            retVal.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                        case 0:
                            break;
                    }
                    // Stretch factors apply to the rotated size. Example: a 1000x500 raster
                    // rotated by 90 becomes 500x1000, and stretches of 1.1 and 1.0 give 550x1000.
                    // Math.Round rounds exact halves to the even neighbour.
                    size = new Size(
                            (int)Math.Round(retVal.Width * Document.transformationSettings.HorizontalStretch),
                            (int)Math.Round(retVal.Height * Document.transformationSettings.VerticalStretch));

                    // The scaled result is a separate bitmap, so disposing the clone at the end of
                    // the using block leaves it intact.
                    return new Bitmap(retVal, size);
                }
            }
            catch (Exception e)
            {
                // A failure is logged and yields null, which leaves the pass with no page image
                // and skips label placement.
                logger.Warn(e, "Couldn't transform source bitmap({0}x{1}) to bitmap({2}x{3}) rotated by {4}: {5}",
                    img?.Width, img?.Height, size.Width, size.Height, Document?.transformationSettings?.Rotation, Document?.FileName);
                return null;
            }
        }
    }
}
