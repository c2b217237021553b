/*
 * Toggle button whose Background swaps between two image brushes according to its checked state.
 * The Checked and Unchecked handlers switch the brush when the state changes. The shared property
 * callback reapplies it when either brush is assigned, so a brush set after the state, for example
 * from XAML, still shows.
 */
namespace TubeWpfControls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public class CustomToggleButton : ToggleButton
    {
        #region Static Fields

        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register(
            "CheckedImage",
            typeof(ImageBrush),
            typeof(CustomToggleButton),
            new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty UnCheckedImageProperty = DependencyProperty.Register(
            "UnCheckedImage",
            typeof(ImageBrush),
            typeof(CustomToggleButton),
            new PropertyMetadata(null, PropertyChangedCallback));

        #endregion

        #region Constructors and Destructors

        public CustomToggleButton()
        {
            // There is no Indeterminate handler, so entering that state keeps the previous
            // Background.
            this.Checked += this.CustomToggleButton_Checked;
            this.Unchecked += this.CustomToggleButton_Unchecked;
        }

        #endregion

        #region Public Properties

        public ImageBrush CheckedImage
        {
            get
            {
                return (ImageBrush)this.GetValue(CheckedImageProperty);
            }

            set
            {
                this.SetValue(CheckedImageProperty, value);
            }
        }

        public ImageBrush UnCheckedImage
        {
            get
            {
                return (ImageBrush)this.GetValue(UnCheckedImageProperty);
            }

            set
            {
                this.SetValue(UnCheckedImageProperty, value);
            }
        }

        #endregion

        #region Methods

        private void CustomToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Background = this.UnCheckedImage;
        }

        private void CustomToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.Background = this.CheckedImage;
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Guards the callback's untyped sender; objects of any other type are ignored.
            if (!(d is CustomToggleButton button))
            {
                return;
            }

            // IsChecked is nullable, so both the indeterminate state (null) and false pick
            // UnCheckedImage. Example: with IsChecked null and both brushes set, the button shows
            // UnCheckedImage.
            if (button.IsChecked.HasValue && button.IsChecked.Value)
            {
                button.Background = button.CheckedImage;
            }
            else
            {
                button.Background = button.UnCheckedImage;
            }
        }

        #endregion
    }
}
