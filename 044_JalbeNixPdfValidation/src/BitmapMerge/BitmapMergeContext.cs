/*
 * Holds the reference image and one reusable output image for bitmap comparison, and sends each
 * Merge call either to BitmapMergeMask or to BitmapMergeDifferenceMarker. ReferenceImage must be
 * set before Merge, and setting it also sizes MergeResult to the reference. Every Merge draws into
 * that same WpfImage instance and returns it.
 */
using NLog;
using Brilato.Core.ImageProcessing;
using System.Drawing;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.PdfValidation.BitmapMerge
{
    public class BitmapMergeContext
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Image referenceImage;

        public Image ReferenceImage
        { 
            get => referenceImage;
            // Gray images are stored as a clone and other images by reference. MergeResult is
            // reallocated only when the size changes, so a new reference of equal size keeps the
            // same output instance.
            set 
            {
                if(!value.IsGray)
                {
                    referenceImage = value;
                }
                else
                {
                    referenceImage = (Image)value.Clone();
                }

                if (mergeResult == null || mergeResult.Width != referenceImage.Width || mergeResult.Height != referenceImage.Height)
                {
                    mergeResult = new WpfImage(referenceImage.Width, referenceImage.Height);
                }
            }
        }
        public Image LastDetectedDefects => m_lastDetectedDefects;
        public WpfImage MergeResult => mergeResult;

        public System.Drawing.Size Size
        {
            get
            {
                if (referenceImage != null)
                    return referenceImage.Size;

                // Without a reference image the size is empty.
                return new Size();
            }
        }
        public bool CanMerge => referenceImage != null;

        BitmapMergeDifferenceMarker merger = new BitmapMergeDifferenceMarker();
        BitmapMergeMask mask = new BitmapMergeMask();


        private Image m_lastDetectedDefects;
        private WpfImage mergeResult;

        public WpfImage Merge(Image pdfComposite, Rectangle intersection, PdfComparisonInspectionSettings settings, bool doShowErrors, bool maskMode)
        {
            if(maskMode)
            {
                mask.Merge(referenceImage, pdfComposite, mergeResult, intersection, settings, doShowErrors);
            }
            else
            {
                merger.Merge(referenceImage, pdfComposite, mergeResult, intersection, settings, doShowErrors, out Image defectMask);
                // The stored mask is replaced only when the marker produced one, so runs without
                // defects keep the previous mask.
                if(defectMask != null)
                {
                    m_lastDetectedDefects = defectMask;
                }
            }

            return mergeResult;
        }
    }
}
