/*
 * Places one copy of a rendered PDF page on a shared drawing canvas and draws the page's label
 * area there. The position lives in relativeOffset. PageOffset, AbsoluteOffset, DestRect and
 * AnchorPoint are derived from it together with the page's label rectangle and the document's
 * label offset and anchor. Selection is held by the owning ImageContainerList, and a static
 * counter stamps each selection so the list can order containers by recency. A weak
 * PropertyChanged subscription on the page re-arms a visibility check whenever the page image is
 * cleared, and DrawTo runs that check before drawing. GetDockImageVector aligns the rendered image
 * with a reference image by pattern matching around the anchor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using NLog;
using Brilato.Core.ImageProcessing;
using JalbeNix.PdfValidation.PdfHandling;
using TubeContracts.Configuration;
using TubeContracts.IO;
using static ImageUI.WpfControls.GraphicExtensions;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace JalbeNix.PdfValidation.PdfPageImageHandling
{
    /// <summary>
    /// Diese Klasse repräsentiert ein Seitenbild.
    /// </summary>
    public class ImageContainerBase
    {
        /// <summary>
        /// Top-left corner of the page image on the canvas, changed by PageOffset's setter, Center
        /// and MoveOffset.
        /// </summary>
        private Point relativeOffset;

        /// <summary>
        /// Besitzer des ImageContainer-Objektes.
        /// </summary>
        protected ImageContainerList m_Owner;

        /// <summary>
        /// Verweist auf das PdfPage-Objekt der Seiteneinstellungen
        /// </summary>
        public readonly PdfPage Page;

        /// <summary>
        /// Set while no page image is rendered. The next DrawTo that has an image checks whether
        /// the label lies on the target and pulls it back to the origin if it does not.
        /// </summary>
        private bool m_VisibilityCheckRequired;

        private int m_SelectionIndex;
        /// <summary>
        /// Shared by every container, so SelectionIndex values compare across all containers, and a
        /// larger value means a later selection.
        /// </summary>
        private static int s_SelectionCounter = 0;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="page">PdfPage-Seite</param>
        /// <param name="relativeOffset">Verschiebung zum Position des Labels</param>
        /// <param name="anchor">Position des Labels im Zielsystem</param>
        public ImageContainerBase(ImageContainerList owner, PdfPage page, Point relativeOffset, System.Windows.Point anchor) : this(owner, relativeOffset)
        {
            Page = page;
            m_VisibilityCheckRequired = page.PageImage == null;
            // Subscribing through WeakEventManager keeps the page's event from holding this
            // container alive.
            WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(
                Page, "PropertyChanged", OnPageChanged);
        }

        private void OnPageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null or empty property name signals that any property may have changed, so it
                // is handled like a PageImage change.
                case null:
                case "":
                case nameof(PdfPage.PageImage):
                    // Only clearing the image re-arms the check; a newly set image leaves the flag
                    // for DrawTo to reset.
                    if (Page.PageImage == null)
                    {
                        m_VisibilityCheckRequired = true;
                    }
                    break;
            }
        }

        public Vector GetDockImageVector(Brilato.Core.ImageProcessing.Image reference)
        {
            // Uses the anchor derived from the document's anchor point plus this container's
            // PageOffset.
            return GetDockImageVector(reference, AnchorPoint);
        }

        /// <summary>
        /// Returns the small shift that moves this page image onto the reference image around the
        /// anchor. It returns a zero vector when there is no rendered image, when the clipped
        /// anchor window is 5 pixels or less on a side, or when the match lies outside the allowed
        /// range.
        /// </summary>
        public Vector GetDockImageVector(Brilato.Core.ImageProcessing.Image reference, System.Windows.Point anchorPoint)
        {
            var transformed = TransformedImage;
            if (transformed is null)
            {
                return new Vector();
            }

            // Pixel sizes are derived from ResolutionX. With ResolutionX = 0.1, the maximum shift
            // is 50, the anchor window and pattern are 100 each, and the reference window is 100 +
            // 2 * 100 = 300.
            int roi_max_shift = (int)(5 / Page.Document.transformationSettings.ResolutionX);

            int anchor_roi_size = (int)(10 / Page.Document.transformationSettings.ResolutionX);
            int anchor_pat = (int)(10 / Page.Document.transformationSettings.ResolutionX);
            int anchor_refsize = anchor_roi_size + 2 * anchor_pat;

            //creating reference crop for comparison
            Rectangle reference_rect = new Rectangle(0, 0, reference.Width, reference.Height);
            Point page_offset = PageOffset;

            // The reference image is restricted to the area covered by this page, placed at its
            // canvas offset.
            Rectangle page_rect = Page.PageRect;
            page_rect.Offset(page_offset);

            reference_rect.Intersect(page_rect);

            // Both windows are centred on the anchor. For an anchor at (500, 400) and the sizes
            // above, the anchor window starts at (450, 350) and the reference window at (350,
            // 250).
            Point anchor_offset = new Point((int)anchorPoint.X - anchor_roi_size / 2, (int)anchorPoint.Y - anchor_roi_size / 2);
            Point reference_offset = new Point((int)(anchorPoint.X - anchor_refsize / 2), (int)(anchorPoint.Y - anchor_refsize / 2));

            Rectangle rect_anchor = new Rectangle(anchor_offset.X, anchor_offset.Y, anchor_roi_size, anchor_roi_size);
            Rectangle rect_reference = new Rectangle(reference_offset.X, reference_offset.Y, anchor_refsize, anchor_refsize);

            // Clipping can shrink or empty either window near the page or image border; the size
            // check below guards the match.
            rect_anchor.Intersect(reference_rect);
            rect_reference.Intersect(reference_rect);

            if (rect_anchor.Width > 5 && rect_anchor.Height > 5)
            {
                using (Brilato.Core.ImageProcessing.Image reference_crop = reference.Crop(rect_reference, "temp"))
                using (Brilato.Core.ImageProcessing.Image ref_gray = reference_crop.ToGray(ImageTask.ColorToGrayConversionMode.ColorDistance, false))
                {
                    Rectangle source_rect = rect_anchor;
                    // The anchor window is in canvas coordinates. Offsetting it by the turned page
                    // offset, the same step the AnchorPoint setter uses, moves it into the
                    // rendered page image.
                    source_rect.Offset(page_offset.Turn());
                    using (Brilato.Core.ImageProcessing.Image input_crop = new Brilato.Core.ImageProcessing.Image(transformed, source_rect, "temp"))
                    using (Brilato.Core.ImageProcessing.Image input_gray = input_crop.ToGray(ImageTask.ColorToGrayConversionMode.ColorDistance, false))
                    {
                        //move reference offset -> reference rect border left
                        Point pattern_offset = new Point(rect_anchor.Left - rect_reference.Left, rect_anchor.Top - rect_reference.Top);
                        // The pattern offset locates the anchor window inside the reference crop.
                        // Unclipped, with the example above, it is (450 - 350, 350 - 250) = (100,
                        // 100).
                        MatchingResult result = input_gray.PatternMatchSAD(ref_gray, new Rectangle(0, 0, rect_anchor.Width, rect_anchor.Height), new Size(anchor_pat, anchor_pat), pattern_offset);

                        // A match is accepted only when both components are strictly below
                        // roi_max_shift, which is 50 in the example; otherwise no shift is
                        // applied.
                        if (Math.Abs(result.OffsetX) < roi_max_shift && Math.Abs(result.OffsetY) < roi_max_shift)
                        {
                            return new Vector(result.OffsetX, result.OffsetY);
                        }
                    }
                }
            }

            return new Vector();
        }

        /// <summary>
        /// Gibt die Transformierte Bitmap zurück.
        /// </summary>
        public System.Drawing.Bitmap TransformedImage
        {
            // Null until the page has been rendered; GetDockImageVector and the list's DrawTo both
            // check for this.
            get { return Page.PageImage; }
        }

        /// <summary>
        /// Gibt die Labelausrichtung bezüglich des Labels zurück.
        /// </summary>
        public Point LabelOffset
        {
            // Read from the document, so every page of one document shares the same label offset.
            get { return Page.Document.LabelRectPX.Location; }
        }

        /// <summary>
        /// CTOR (Base)
        /// </summary>
        private ImageContainerBase(ImageContainerList owner, Point relativeOffset)
        {
            this.relativeOffset = relativeOffset;
            m_Owner = owner;
        }

        public bool Selected
        {
            get
            {
                // Reading goes through the owner's Selected getter, which re-verifies the
                // selection first.
                return this == m_Owner.Selected;
            }
            set
            {
                // Setting false does nothing; a container is deselected only when another one is
                // selected in the owner.
                if (value && this != m_Owner.Selected)
                {
                    m_Owner.Selected = this;
                    UpdateSelectionIndex();
                }
            }
        }

        internal void UpdateSelectionIndex()
        {
            // Post-increment stamps the first selection 0, the next 1, and so on.
            m_SelectionIndex = s_SelectionCounter++;
        }

        internal int SelectionIndex
        {
            get { return m_SelectionIndex; }
        }

        /// <summary>
        /// Gibt die Position der aktuellen TransformedImage bezüglich des linken oberen Seitenrandes zurück.
        /// </summary>
        public Point PageOffset
        {
            get
            {
                // While the page has no label rectangle, the offset reads as zero. The stored
                // value is kept and can still be moved.
                if (Page.LabelRect.IsEmpty)
                {
                    return Point.Empty;
                }

                return relativeOffset;
            }
            set { relativeOffset = value; }
        }

        /// <summary>
        /// Places the label area in the middle of the target, e.g. a 400x300 label in a 1000x800
        /// target is drawn at (300, 250).
        /// </summary>
        public void Center(Size targetSize)
        {
            if (targetSize.IsEmpty)
            {
                return;
            }

            // Integer division truncates: a 401-pixel-wide label in a 1000-pixel target lands at
            // 500 - 200 = 300.
            var image_size = DestRect.Size;
            Point anchor = new Point(targetSize.Width / 2, targetSize.Height / 2);
            // LabelOffset is subtracted because DestRect starts at LabelOffset + PageOffset, so
            // the label, not the page origin, ends up centred.
            PageOffset = new Point(anchor.X - image_size.Width / 2 - LabelOffset.X, anchor.Y - image_size.Height / 2 - LabelOffset.Y);
        }

        /// <remarks>
        /// center of rotation
        /// </remarks>
        public System.Windows.Point AnchorPoint
        {
            get
            {
                // The anchor is stored once per document in page-image coordinates, so all
                // containers of a document share it. The getter adds this container's PageOffset
                // and the setter takes that step back.
                Point retval = Page.Document.AnchorPoint;

                retval.Offset(PageOffset);
                return retval.ToWpfPoint();
            }
            set
            {
                Point offset = PageOffset.Turn();
                value.Offset(offset.X, offset.Y);
                Page.Document.AnchorPoint = value.ToGdiPoint();
            }
        }

        /// <summary>
        /// A point relative to the top left corner of a label.
        /// </summary>
        public Point AbsoluteOffset
        {
            get
            {
                // The label corner on the canvas, for example label offset (20, 30) plus page
                // offset (100, 0) gives (120, 30).
                return new Point(LabelOffset.X + PageOffset.X, LabelOffset.Y + PageOffset.Y);
            }
        }

        /// <summary>
        /// Gibt das Rechteck zurück, in das das Seitenbild der Seite gezeichnet wird.
        /// </summary>
        public Rectangle DestRect
        {
            get
            {
                // The size comes from the page's LabelRect, while the position uses the document's
                // label offset.
                Rectangle labelRect = Page.LabelRect;
                return new Rectangle(AbsoluteOffset, labelRect.Size);
            }
        }

        /// <summary>
        /// The whole page rectangle at PageOffset, without the label offset that DestRect adds.
        /// </summary>
        public Rectangle MaxDestRect
        {
            get
            {
                Rectangle pageRect = Page.PageRect;
                return new Rectangle(PageOffset, pageRect.Size);
            }
        }

        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Zeichne diese Seite in einen übergebenen Bitmap.
        /// </summary>
        /// <param name="target">Zielbitmap</param>
        /// <returns>Gibt true zurück, wenn es erfolgreich gezeichnet wurde</returns>
        public bool DrawTo(System.Drawing.Bitmap target)
        {
            System.Drawing.Bitmap sourceImage = Page.PageImage;
            if (m_VisibilityCheckRequired && sourceImage != null)
            {
                m_VisibilityCheckRequired = false;
                // If the label lies fully outside the target, shifting by minus AbsoluteOffset
                // moves the label corner to (0, 0). The check then stays off until PageImage is
                // cleared again.
                if (!DestRect.IntersectsWith(new Rectangle(new Point(), target.Size)))
                {
                    MoveOffset(-AbsoluteOffset.X, -AbsoluteOffset.Y);
                }
            }
            
            // Only the label part of the page image is copied, pixel for pixel without scaling, to
            // the label's position on the canvas.
            Rectangle sourceRect = Page.LabelRect;
            Rectangle destRect = new Rectangle(AbsoluteOffset, sourceRect.Size);

            try
            {
                if (sourceImage is null || target is null)
                {
                    return false;
                }

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(target))
                {
                    g.DrawImage(sourceImage, destRect, sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height, GraphicsUnit.Pixel);
                }
            }
            catch (Exception ex)
            {
                // Drawing errors are logged and reported as false instead of being thrown to the
                // caller.
                logger.Warn(ex, "Error when drawing rendered bitmap to destination buffer");
                return false;
            }

            return true;
        }

        public bool Contains(Point point)
        {
            var rect = DestRect;
            // A container whose label rectangle has no area counts as containing every point.
            return rect.IsAreaEmpty() || rect.Contains(point);
        }

        /// <summary>
        /// Changes the stored offset directly, even while PageOffset reports zero.
        /// </summary>
        public void MoveOffset(int deltaX, int deltaY)
        {
            relativeOffset.X += deltaX;
            relativeOffset.Y += deltaY;
        }
    }
}
