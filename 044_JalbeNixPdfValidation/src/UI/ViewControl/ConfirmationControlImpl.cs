/*
 * Base class for the confirmation view that exposes the fade-in and defect-mask images as settable
 * sources, plus a flag for the mask's visibility. A subclass must assign m_fadeInImage and
 * m_defectMask before any member here is used.
 */
using ImageUI.WpfControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalbeNix.PdfValidation.UI.ViewControl
{
    public class ConfirmationControlImpl : ImageControl
    {
        protected Image m_fadeInImage;
        protected Image m_defectMask;
        public ImageSource FadeInImageSource {
            get { return m_fadeInImage.Source; }
            set { m_fadeInImage.Source = value; }
        }

        public ImageSource DefectMaskSource
        {
            get { return m_defectMask.Source; }
            set { m_defectMask.Source = value; }
        }

        public bool IsOverlayVisible
        {
            get { return m_defectMask.Visibility == Visibility.Visible; }
            // Hidden, not Collapsed, is used, so the mask keeps its layout space while it is
            // turned off.
            set { m_defectMask.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Clears all three image sources and then forces a layout pass, so the empty state is laid
        /// out at once.
        /// </summary>
        public void Clear()
        {
            this.Source = null;
            this.m_fadeInImage.Source = null;
            this.m_defectMask.Source = null;
            this.UpdateLayout();
        }
    }
}
