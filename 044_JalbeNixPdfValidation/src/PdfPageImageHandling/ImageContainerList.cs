/*
 * Keeps the placed copies of every PDF page on the canvas and decides which copy is selected,
 * drawn on top and hit by a point. Each PdfPage maps to a list of containers, one per copy.
 * UpdatePage grows or trims that list to the page's CopyCount, places new copies to the right of
 * the rightmost visible one, and can dock them to a reference image. Images keeps only enabled
 * pages and their first CopyCount copies, ordered by selection stamp, so the latest selection is
 * drawn last and found first. VerifySelection, run on every read of Selected, moves the selection
 * to a valid container when the current one is gone.
 */
using JalbeNix.PdfValidation.PdfHandling;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.IO;
using static ImageUI.WpfControls.GraphicExtensions;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace JalbeNix.PdfValidation.PdfPageImageHandling
{
    /// <summary>
    /// Provides a list of visible images, which are mapped to PdfPages.
    /// </summary>
    public class ImageContainerList : TubeContracts.Pattern.NotifyPropertyChanged
    {
        private LocationSettings settings;
        private ImageContainerBase m_Selected;

        /// <summary>
        /// A page's list can hold more containers than its current CopyCount until the next
        /// UpdatePage trims it; Images shows only the first CopyCount.
        /// </summary>
        Dictionary<PdfPage, List<ImageContainerBase>> images = new Dictionary<PdfPage, List<ImageContainerBase>>();

        public ImageContainerList(LocationSettings settings)
        {
            this.settings = settings;
        }

        public void UpdateDocument(PdfDocument document, Brilato.Core.ImageProcessing.Image img)
        {
            // Only visible pages are updated; containers of other pages stay as they are.
            foreach (PdfPage page in document.VisiblePages)
            {
                UpdatePage(page, img);
            }
        }

        public void Clear()
        {
            // The selection is not reset here, but the next read of Selected finds no containers
            // and clears it.
            images.Clear();
        }

        public void RemoveDocument(PdfDocument document)
        {
            List<PdfPage> emptyPages = new List<PdfPage>();
            // Pages are matched by document file name. They are collected first because removing
            // keys while enumerating the dictionary would throw.
            foreach (var page in images.Keys)
            {
                if (page.Document.FileName == document.FileName)
                {
                    emptyPages.Add(page);
                }
            }

            foreach (var page in emptyPages)
            {
                images.Remove(page);
            }
        }

        /// <summary>
        /// Image containers of enabled pages, sorted by time of selection
        /// </summary>
        public ImageContainerBase[] Images
        {
            get
            {
                List<ImageContainerBase> filtered = new List<ImageContainerBase>();
                foreach (var allContainersOfPage in images.Values)
                {
                    for (int i = 0, l = allContainersOfPage.Count; i < l; i++)
                    {
                        ImageContainerBase cont = allContainersOfPage[i];
                        // All containers in a list share the same page, so a disabled page skips
                        // its whole list.
                        if (!cont.Page.Enabled)
                        {
                            break;
                        }
                        // the n-th image container is visible, when n < how many copies there are
                        if (i < cont.Page.CopyCount)
                            filtered.Add(cont);
                    }
                }
                // Ascending SelectionIndex puts the latest selection last, which DrawTo paints on
                // top and GetImageFromPoint checks first.
                var result = filtered.OrderBy(x => x.SelectionIndex).ToArray();
                return result;
            }
        }

        public Size MaxDimensions
        {
            get
            {
                // Width and height are maximised separately, so the result can be larger than any
                // single rectangle.
                Size size = new Size();
                foreach (ImageContainerBase cont in Images)
                {
                    var rect = cont?.DestRect;
                    if (rect != null)
                    {
                        size.Height = Math.Max(size.Height, rect.Value.Height);
                        size.Width = Math.Max(size.Width, rect.Value.Width);
                    }
                }
                return size;
            }
        }

        public ImageContainerBase GetImageFromPoint(Point point)
        {
            // Searched from the topmost copy down, so overlapping copies resolve to the one drawn
            // on top.
            foreach (var page in Enumerable.Reverse(Images))
            {
                if (page.Contains(point))
                {
                    return page;
                }
            }
            return null;
        }

        public ImageContainerBase Selected
        {
            get
            {
                // Reading may change the selection and raise PropertyChanged.
                VerifySelection();
                return m_Selected;
            }
            set
            {
                if (m_Selected != value)
                {
                    m_Selected = value;
                    // Stamps the new selection so it sorts last in Images.
                    value?.UpdateSelectionIndex();
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Keeps the current selection if it is still stored and its page is enabled with at least
        /// one copy. Otherwise it tries, in order, the latest-selected copy of the same page, then
        /// the latest-selected enabled copy of the same document, then the latest-selected enabled
        /// container anywhere, or null.
        /// </summary>
        public void VerifySelection()
        {
            var page = m_Selected?.Page;
            var document = page?.Document;
            var selected = m_Selected;
            ImageContainerBase newSelection = null;
            bool pageValid = page != null && page.Enabled && page.CopyCount > 0;
            foreach (var conts in images.Values)
            {
                foreach (ImageContainerBase image in conts)
                {
                    if (image.Page.Enabled && image.Page.CopyCount > 0)
                    {
                        // Tracks the most recently selected enabled container as the last
                        // fallback, while the same loop looks for the current selection.
                        if (newSelection == null || newSelection.SelectionIndex < image.SelectionIndex)
                        {
                            newSelection = image;
                        }
                    }
                    if (pageValid && image == m_Selected)
                    {
                        return;
                    }
                }
            }
            if (pageValid)
            {
                SelectPage(page);
                // The selection counts as changed only if SelectPage or SelectDocument found a
                // container; otherwise the next fallback runs.
                if (m_Selected != selected)
                {
                    return;
                }
            }
            if (document != null)
            {
                SelectDocument(document);
                if (m_Selected != selected)
                {
                    return;
                }
            }

            Selected = newSelection;
        }

        public void SelectPage(PdfPage page)
        {
            // A page that cannot be shown is ignored and the selection stays unchanged.
            if (page == null || !page.Enabled || page.CopyCount == 0)
            {
                return;
            }

            ImageContainerBase newSelection = null;
            foreach (var conts in images.Values)
            {
                foreach (ImageContainerBase image in conts)
                {
                    if (image.Page == page)
                    {
                        if (newSelection == null || newSelection.SelectionIndex < image.SelectionIndex)
                        {
                            newSelection = image;
                        }
                    }
                }
            }
            if (newSelection != null)
            {
                Selected = newSelection;
            }
        }

        public void SelectDocument(PdfDocument doc)
        {
            ImageContainerBase newSelection = null;
            foreach (var conts in images.Values)
            {
                foreach (ImageContainerBase image in conts)
                {
                    if (image.Page.Enabled && image.Page.CopyCount > 0 && image.Page.Document == doc)
                    {
                        if (newSelection == null || newSelection.SelectionIndex < image.SelectionIndex)
                        {
                            newSelection = image;
                        }
                    }
                }
            }
            if (newSelection != null)
            {
                Selected = newSelection;
            }
        }

        public void MoveAllOffsets(int deltaX, int deltaY)
        {
            // Only containers listed by Images move; hidden copies keep their offsets.
            foreach (ImageContainerBase im in Images)
            {
                im.MoveOffset(deltaX, deltaY);
            }
        }

        private void UpdatePage(PdfPage page, Brilato.Core.ImageProcessing.Image refimg)
        {            
            GetColumnDistance();
            List<ImageContainerBase> containers;
            //create or find list
            if (images.ContainsKey(page))
            {
                containers = images[page];
            }
            else
            {
                containers = new List<ImageContainerBase>();
                images.Add(page, containers);
            }

            System.Windows.Point referenceAnchor = new System.Windows.Point();
            bool adjustToReference = false;
            // New copies take the anchor of the page's last existing copy. They are docked to the
            // reference image only when a copy already exists and a reference image is given.
            if (containers.Count > 0)
            {
                referenceAnchor = containers[containers.Count - 1].AnchorPoint;
                adjustToReference = (refimg != null);
            }
            // add new copies when there are less stored copies than CopyCount
            if (containers.Count < page.CopyCount)
            {
                // Each copy is added and selected before the next is created, so for an enabled
                // page the next copy is placed to its right and the last one added ends up
                // selected.
                for (int i = containers.Count; i < page.CopyCount; i++)
                {
                    Size size = refimg?.Size ?? new Size();
                    ImageContainerBase img = CreateImageContainer(page, size, referenceAnchor);
                    if (img != null)
                    {
                        if (adjustToReference)
                        {
                            Vector dockVector = img.GetDockImageVector(refimg);
                            // The docking shift is truncated to whole pixels before it moves the
                            // new copy.
                            img.MoveOffset((int)dockVector.X, (int)dockVector.Y);
                        }
                        containers.Add(img);
                        Selected = img;
                    }
                }
            }
            // remove copies, when too many
            else if (containers.Count > page.CopyCount)
            {
                var prevSelection = m_Selected?.Page;
                // Surplus copies are dropped from the end. With CopyCount 0 the list becomes empty
                // but the page key stays in the dictionary.
                containers.RemoveRange(page.CopyCount, containers.Count - page.CopyCount);
                if (prevSelection == page)
                {
                    // The removed copies can include the selection only when it was on this page.
                    VerifySelection();
                }
            }

        }

        /// <summary>
        /// Horizontal spacing for a new copy. It is 0 with no visible containers. With one, it is
        /// the label width plus a gap of 4 / ResolutionX pixels, so 300 + 40 = 340 at ResolutionX
        /// 0.1. With more, it is the X distance between the two rightmost page offsets, which is 0
        /// when they share a column.
        /// </summary>
        private int GetColumnDistance()
        {
            if (Images.Length == 0)
            {
                return 0;
            }
            var images = Images.OrderBy(i => i.PageOffset.X).ToArray();
            if (images.Length < 2)
            {
                var image = images[images.Length - 1];
                return image.DestRect.Width + (int)(4 / image.Page.Document.transformationSettings.ResolutionX);
            }
            return images[images.Length - 1].PageOffset.X - images[images.Length - 2].PageOffset.X;
        }

        private ImageContainerBase GetRightMostImage()
        {
            return Images.OrderByDescending(i => i.PageOffset.X).FirstOrDefault();
        }

        private ImageContainerBase CreateImageContainer(PdfPage page, System.Drawing.Size targetSize, System.Windows.Point anchor)
        {
            ImageContainerBase imageContainer;
            var rightmostImage = GetRightMostImage();
            var destRect = rightmostImage?.DestRect;
            // The first container starts at the relative offset from the location settings.
            if (rightmostImage == null || destRect == null)  // no image containers to compare with yet
            {
                imageContainer = new ImageContainerBase(this, page, settings.RelativeOffset, anchor);
            }
            else
            {
                int columnDist = GetColumnDistance();
                if (columnDist == 0)
                {
                    Point relativeOffset = rightmostImage.PageOffset;
                    relativeOffset.X += destRect.Value.Width / 2 + page.LabelRect.Width / 2;
                    imageContainer = new ImageContainerBase(this, page, relativeOffset, anchor);
                }
                else
                {
                    Point relativeOffset = rightmostImage.PageOffset;
                    // Otherwise the new copy keeps the rightmost copy's Y offset and continues the
                    // columns by columnDist.
                    relativeOffset.X += columnDist;
                    imageContainer = new ImageContainerBase(this, page, relativeOffset, anchor);
                }
            }

            return imageContainer;
        }

        /// <summary>
        /// Zeichnet alle Seitenbilder aller Seiten in den übergebenen Bitmap.
        /// </summary>
        /// <param name="dest">Target, wo das Bild gezeichnet werden shall</param>
        /// <param name="needIntersection">Glag before drawing</param>
        /// <param name="intersection">Rectangle-Parameter zum Herausfinden, was gezeichnet wurde</param>
        public bool DrawTo(System.Drawing.Bitmap dest, bool needIntersection, out Rectangle intersection)
        {
            intersection = new Rectangle();
            if (dest is null)
            {
                return false;
            }
            bool retVal = true;
            ImageContainerBase[] conts = Images;
            Rectangle inters = new Rectangle();
            try
            {
                foreach (var cont in conts)
                {
                    // A document's pending TransformationOffset is added to every visible copy of
                    // its pages before drawing.
                    cont.MoveOffset(cont.Page.Document.TransformationOffset.X, cont.Page.Document.TransformationOffset.Y);
                    if (cont.TransformedImage != null)
                    {
                        retVal &= cont.DrawTo(dest);
                        // The union starts from an empty rectangle at (0, 0), so it always reaches
                        // the origin.
                        inters = Rectangle.Union(inters, cont.DestRect);
                    }
                    else
                    {
                        // A missing rendered image makes the result false, but the remaining
                        // copies are still drawn.
                        retVal = false;
                    }
                }
                // The offset is cleared in a second loop after every container has received it;
                // clearing it in the first loop would leave later copies of the same document
                // unshifted.
                foreach (var cont in conts)
                {
                    if(!cont.Page.Document.TransformationOffset.IsEmpty)
                    {
                        // The document's anchor point is moved by the turned offset before the
                        // pending offset is cleared.
                        Point corr = cont.Page.Document.AnchorPoint;
                        corr.Offset(cont.Page.Document.TransformationOffset.Turn());
                        cont.Page.Document.AnchorPoint = corr;
                        cont.Page.Document.TransformationOffset = Point.Empty;
                    }
                }
                // images counts mapped pages, not visible copies; with no pages mapped, the
                // intersection stays empty.
                if (images.Count > 0)
                {
                    intersection = new Rectangle(0, 0, dest.Width, dest.Height);
                    if (needIntersection)
                    {
                        intersection.Intersect(inters);
                    }
                }
                return retVal;
            }
            catch
            {
                // Any exception returns false, and a failure while drawing leaves the intersection
                // empty.
                return false;
            }
        }

        public void CenterAll(System.Drawing.Size targetSize)
        {
            if (targetSize.IsEmpty)
            {
                return;
            }

            // Every visible copy is centred on its own, so all of them overlap at the target's
            // centre.
            foreach (var page in Images)
            {
                page.Center(targetSize);
            }
        }
    }
}
