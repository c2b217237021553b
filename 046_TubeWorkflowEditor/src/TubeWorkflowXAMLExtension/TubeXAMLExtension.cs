/*
 * Declares attached properties that XAML can set on elements: an image source, a mouse-over border
 * brush, a background brush copy and a mouse-over border thickness. The class only stores these
 * values on the target through its static Get/Set pairs, following the naming pattern XAML uses
 * for attached properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TubeWorkflowXAMLExtension
{
    public class TubeXAMLExtension
    {
        /// <summary>
        /// Accepts any DependencyObject. The other accessors require a UIElement.
        /// </summary>
        public static ImageSource GetImgSource(DependencyObject target)
        {
            return (ImageSource)target.GetValue(ImgSourceProperty);
        }
        public static void SetImgSource(DependencyObject target, ImageSource value)
        {
            target.SetValue(ImgSourceProperty, value);
        }
        /// <summary>
        /// AffectsRender re-renders the element when the value changes. BindsTwoWayByDefault makes
        /// bindings to it write back without Mode=TwoWay.
        /// </summary>
        public static DependencyProperty ImgSourceProperty = DependencyProperty.RegisterAttached("ImgSource", typeof(ImageSource), typeof(TubeXAMLExtension), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        #region BG Image and hover image properties

        public static readonly DependencyProperty BorderBrushMouseOverProperty =
                DependencyProperty.RegisterAttached("BorderBrushMouseOver", typeof(Brush), typeof(TubeXAMLExtension), new PropertyMetadata(null));

        public static void SetBorderBrushMouseOver(UIElement element, Brush value)
        {
            element.SetValue(BorderBrushMouseOverProperty, value);
        }

        public static Brush GetBorderBrushMouseOver(UIElement element)
        {
            return (Brush)element.GetValue(BorderBrushMouseOverProperty);
        }

        public static readonly DependencyProperty BackgroundCopyProperty =
                DependencyProperty.RegisterAttached("BackgroundCopy", typeof(Brush), typeof(TubeXAMLExtension), new PropertyMetadata(null));

        public static void SetBackgroundCopy(UIElement element, Brush value)
        {
            element.SetValue(BackgroundCopyProperty, value);
        }

        public static Brush GetBackgroundCopy(UIElement element)
        {
            return (Brush)element.GetValue(BackgroundCopyProperty);
        }

        #endregion

        #region BorderThickness mouse over
        /// <summary>
        /// The default is written as a double on purpose. The registered type is double, and WPF
        /// rejects a default value of another type such as an int 0.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessMouseOverProperty =
      DependencyProperty.RegisterAttached("BorderThicknessMouseOver", typeof(double), typeof(TubeXAMLExtension), new PropertyMetadata(Convert.ToDouble(0)));

        public static void SetBorderThicknessMouseOver(UIElement element, double value)
        {
            element.SetValue(BorderThicknessMouseOverProperty, value);
        }

        public static double GetBorderThicknessMouseOver(UIElement element)
        {
            return (double)element.GetValue(BorderThicknessMouseOverProperty);
        }

        #endregion
    }
}
