// Stand-in for Xceed.Wpf.Toolkit.ColorPicker (Extended WPF Toolkit is not served): a box filled with
// SelectedColor; a click opens the Windows Forms colour dialog. Changing SelectedColor raises
// SelectedColorChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Draws SelectedColor as a box with a gray border, transparent when null, and on a left click
    /// replaces it from the Windows Forms colour dialog; each change raises the bubbling
    /// SelectedColorChanged event. The toolkit's control instead opens a drop-down of colour
    /// palettes.
    /// </summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public ColorPicker()
        {
            MinWidth = 40;
            MinHeight = 20;
        }

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var fill = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : Brushes.Transparent;
            drawingContext.DrawRectangle(fill, new Pen(Brushes.Gray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                if (SelectedColor.HasValue)
                    dialog.Color = System.Drawing.Color.FromArgb(SelectedColor.Value.A, SelectedColor.Value.R, SelectedColor.Value.G, SelectedColor.Value.B);
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    SelectedColor = Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
            }
        }
    }
}
