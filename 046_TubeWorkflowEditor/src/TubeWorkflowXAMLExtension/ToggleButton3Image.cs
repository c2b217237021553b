/*
 * A ToggleButton with unchecked, checked and pressed images that fill each other in. The
 * CheckedImage and PressedImage getters fall back along the chain and store the result. Each
 * change callback copies the new image into the other properties while they are empty. As a
 * result, setting any single image to a non-null value fills all three. There is no disabled
 * image, and Image content is not inspected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace TubeWorkflowXAMLExtension
{

    public class ToggleButton3Image : ToggleButton
    {
        public static readonly DependencyProperty UncheckedImageProperty =
            DependencyProperty.Register("UncheckedImage", typeof(ImageSource), typeof(ToggleButton3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_UncheckedImageProperty));

        public static readonly DependencyProperty CheckedImageProperty = 
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ToggleButton3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_CheckedImageProperty));

        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ToggleButton3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_PressedImageProperty));


        public ToggleButton3Image()
        {
        }

        public ImageSource UncheckedImage
        {
            get
            {
                ImageSource ret = (ImageSource)GetValue(UncheckedImageProperty);
                if (null == ret)
                {
                    if (Content is ImageSource)
                    {
                        ret = Content as ImageSource;
                        SetValue(UncheckedImageProperty, ret);
                    }
                }
                return ret;
            }
            set
            {
                SetValue(UncheckedImageProperty, value);
            }
        }

        /// <summary>
        /// Example: setting only UncheckedImage to A makes the CheckedImage read fall back to A and
        /// store it. That write's callback then fills PressedImage with A, so both checks here find
        /// values already set.
        /// </summary>
        private static void PropertyChangedCallback_UncheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton3Image ctrl = d as ToggleButton3Image;
            if (null == ctrl.CheckedImage)
            {
                ctrl.CheckedImage = e.NewValue as ImageSource;
            }
            if (null == ctrl.PressedImage)
            {
                ctrl.PressedImage = e.NewValue as ImageSource;
            }
        }

        public ImageSource CheckedImage
        {
            get
            {
                ImageSource ret = (ImageSource)GetValue(CheckedImageProperty);
                if (null == ret)
                {
                    ret = UncheckedImage;
                    SetValue(CheckedImageProperty, ret);
                }
                return ret;
            }
            set
            {
                SetValue(CheckedImageProperty, value);
            }
        }

        /// <summary>
        /// Setting only CheckedImage to B: UncheckedImage is null unless Content is an ImageSource,
        /// so it becomes B. Its callback, or the check below, leaves PressedImage at B.
        /// </summary>
        private static void PropertyChangedCallback_CheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton3Image ctrl = d as ToggleButton3Image;
            if (null == ctrl.UncheckedImage)
            {
                ctrl.UncheckedImage = e.NewValue as ImageSource;
            }
            if (null == ctrl.PressedImage)
            {
                ctrl.PressedImage = e.NewValue as ImageSource;
            }
        }

        public ImageSource PressedImage
        {
            get
            {
                ImageSource ret = (ImageSource)GetValue(PressedImageProperty);
                if (null == ret)
                {
                    ret = CheckedImage;
                    SetValue(PressedImageProperty, ret);
                }
                return ret;
            }
            set
            {
                SetValue(PressedImageProperty, value);
            }
        }

        /// <summary>
        /// Copies the pressed image into UncheckedImage when empty. The second check reads
        /// PressedImage, which was just set, so it matters only when the new value is null and the
        /// getter chain also yields null.
        /// </summary>
        private static void PropertyChangedCallback_PressedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton3Image ctrl = d as ToggleButton3Image;
            if (null == ctrl.UncheckedImage)
            {
                ctrl.UncheckedImage = e.NewValue as ImageSource;
            }
            if (null == ctrl.PressedImage)
            {
                ctrl.PressedImage = e.NewValue as ImageSource;
            }
        }
    }
}
