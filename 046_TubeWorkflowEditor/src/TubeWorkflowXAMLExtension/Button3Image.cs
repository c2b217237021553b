/*
 * A WPF button with an IsChecked flag and four images: unchecked, checked, pressed and disabled.
 * Missing images are filled in by fallback. The CheckedImage getter falls back to UncheckedImage,
 * and the PressedImage getter falls back to CheckedImage. Each getter writes the fallback back
 * with SetValue, so merely reading a property can raise change callbacks. The change callbacks
 * copy a newly set image into PressedImage or DisabledImage while those are empty. If the button's
 * content is an Image whose Source is not yet set, its Source is copied into every empty image
 * once that Image is initialized. For example, setting only UncheckedImage to A leaves
 * CheckedImage and PressedImage both at A.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

namespace TubeWorkflowXAMLExtension
{
    public class Button3Image : Button
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(Button3Image), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty UncheckedImageProperty =
            DependencyProperty.Register("UncheckedImage", typeof(ImageSource), typeof(Button3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_UncheckedImageProperty));

        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(Button3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_CheckedImageProperty));

        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(Button3Image), new FrameworkPropertyMetadata(null, PropertyChangedCallback_PressedImageProperty));

        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.Register("DisabledImage", typeof(ImageSource), typeof(Button3Image), new PropertyMetadata(null, PropertyChangedCallback_DisabledImageProperty));


        public Button3Image()
        {
        }

        /// <summary>
        /// Overrides Content metadata for this type only, so every Content change on a Button3Image
        /// goes through Content_Changed.
        /// </summary>
        static Button3Image()
        {
            ContentControl.ContentProperty.OverrideMetadata(typeof(Button3Image), new FrameworkPropertyMetadata(Content_Changed));
        }

        /// <summary>
        /// Acts only when the new content is an Image with no Source yet and a BaseUri. Content
        /// that already has a Source, and content that is not an Image, is ignored.
        /// </summary>
        private static void Content_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button3Image btn = d as Button3Image;
            Image im = e.NewValue as Image;
            if (null != im)
            {
                if (null != im.Source)
                {
                    // done;
                }
                else
                {
                    // can't set source immediate - we'll try later
                    if (null != ((IUriContext)im).BaseUri)  // only if content contains an image
                    {
                        // The handler is static, so the button is carried in the Image's Tag for
                        // Img_Initialized to retrieve.
                        im.Tag = btn;
                        im.Initialized += Img_Initialized;
                    }
                }
            }
        }

        /// <summary>
        /// Fills each image property that is still null with the initialized Image's Source. When
        /// that source is non-null, setting UncheckedImage first already fills CheckedImage and
        /// PressedImage through the getter fallbacks its callback triggers. DisabledImage has no
        /// getter fallback, so only its own check fills it.
        /// </summary>
        private static void Img_Initialized(object sender, System.EventArgs e)
        {
            Image im = sender as Image;
            Button3Image btn = im.Tag as Button3Image;
            if (null == btn.UncheckedImage)
            {
                btn.UncheckedImage = im.Source;
            }
            if (null == btn.CheckedImage)
            {
                btn.CheckedImage = im.Source;
            }
            if (null == btn.PressedImage)
            {
                btn.PressedImage = im.Source;
            }
            if (null == btn.DisabledImage)
            {
                btn.DisabledImage = im.Source;
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Falls back to Content only when Content itself is an ImageSource, and caches it. An
        /// Image control as content does not count here.
        /// </summary>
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
        /// Reading PressedImage here walks the getter chain. When the new value is non-null, that
        /// read already stores it in CheckedImage and PressedImage, so the assignment below runs
        /// only if the chain still yields null.
        /// </summary>
        private static void PropertyChangedCallback_UncheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button3Image ctrl = d as Button3Image;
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
                    // May itself be null, in which case null is stored and returned.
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

        private static void PropertyChangedCallback_CheckedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button3Image ctrl = d as Button3Image;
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
        /// Prefers Content when it is an ImageSource. Otherwise it uses the new value, and assigns
        /// it only if the PressedImage getter chain still yields null.
        /// </summary>
        private static void PropertyChangedCallback_PressedImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button3Image ctrl = d as Button3Image;
            ImageSource img;
            if (ctrl.Content is ImageSource)
            {
                img = (ImageSource)(ctrl.Content);
            }
            else
            {
                img = (e.NewValue as ImageSource);
            }
            if (null == ctrl.PressedImage)
            {
                ctrl.PressedImage = img;
            }
        }

        /// <summary>
        /// Unlike the other images, there is no getter fallback. It stays null until set directly,
        /// by its callback, or by Img_Initialized.
        /// </summary>
        public ImageSource DisabledImage
        {
            get
            {
                return (ImageSource)GetValue(DisabledImageProperty);
            }
            set
            {
                SetValue(DisabledImageProperty, value);
            }
        }

        /// <summary>
        /// Same pattern as the pressed callback: Content wins if it is an ImageSource, and the
        /// image is written only when DisabledImage is still null.
        /// </summary>
        private static void PropertyChangedCallback_DisabledImageProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button3Image ctrl = d as Button3Image;
            ImageSource img;
            if (ctrl.Content is ImageSource)
            {
                img = (ImageSource)(ctrl.Content);
            }
            else
            {
                img = (e.NewValue as ImageSource);
            }
            if (null == ctrl.DisabledImage)
            {
                ctrl.DisabledImage = img;
            }
        }
    }
}
