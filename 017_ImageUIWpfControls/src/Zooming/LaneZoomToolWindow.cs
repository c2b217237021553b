using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using TubeContracts.Configuration;

namespace ImageUI.WpfControls.Zooming
{
    /// <summary>
    /// Asks the owner to move the lane separator to newPosition (image pixels) and hands back the
    /// position it really took.
    /// </summary>
    public delegate void LaneSeparatorPositionChanging(double newPosition, out double acceptedPosition);

    /// <summary>
    /// Magnified view around a lane separator: the separator is dragged sideways with the mouse
    /// (or the arrow keys, one pixel a step) and removed with the remove button or Delete. The
    /// window hides when it loses the focus.
    /// </summary>
    public class LaneZoomToolWindow : Window
    {
        private readonly Image m_Image = new Image { Stretch = Stretch.Fill };
        private readonly Rectangle m_Separator = new Rectangle { Width = 2, Fill = Brushes.Red };
        private readonly TextBlock m_Label = new TextBlock { Foreground = Brushes.White, Background = Brushes.Black, Margin = new Thickness(4) };
        private readonly Canvas m_Canvas = new Canvas { Background = Brushes.Transparent };
        private int m_StartPosition;
        private int m_Minimum;
        private int m_Maximum;
        private double m_Position;
        private Point? m_DragStart;
        private double m_DragStartPosition;

        public LaneZoomToolWindow()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
            var remove = new Button { Content = "X", Width = 24, Height = 24, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            remove.Click += (s, e) => LaneSeparatorRemoveAction?.Invoke();
            m_Canvas.Children.Add(m_Separator);
            var grid = new Grid();
            grid.Children.Add(m_Image);
            grid.Children.Add(m_Canvas);
            grid.Children.Add(m_Label);
            grid.Children.Add(remove);
            m_Label.HorizontalAlignment = HorizontalAlignment.Left;
            m_Label.VerticalAlignment = VerticalAlignment.Bottom;
            Content = grid;
            m_Canvas.MouseLeftButtonDown += OnMouseDown;
            m_Canvas.MouseMove += OnMouseMove;
            m_Canvas.MouseLeftButtonUp += (s, e) => { m_DragStart = null; m_Canvas.ReleaseMouseCapture(); };
            m_Canvas.SizeChanged += (s, e) => PlaceSeparator();
            KeyDown += OnKeyDown;
            LostKeyboardFocus += (s, e) => { if (!IsKeyboardFocusWithin) Hide(); };
        }

        public LaneSeparatorPositionChanging LaneSeparatorPositionChangingAction { get; set; }

        public Action LaneSeparatorRemoveAction { get; set; }

        public ImageSource Source { get => m_Image.Source; set { m_Image.Source = value; PlaceSeparator(); } }

        /// <summary>
        /// Square window of WindowSize with the separator's opacity; the window belongs to parent.
        /// </summary>
        public void Initialize(ILaneZoomToolConfiguration settings, System.Windows.Forms.Form parent)
        {
            Width = settings.WindowSize;
            Height = settings.WindowSize;
            m_Separator.Opacity = settings.LaneSeparatorOpacity;
            if (parent != null)
                new WindowInteropHelper(this).Owner = parent.Handle;
        }

        public void UpdateLabelText(string text)
        {
            m_Label.Text = text;
        }

        /// <summary>
        /// The separator stands at position (the middle of the image shown) and may move between
        /// minimum and maximum; the window is centred on windowPosCenterX with its bottom at
        /// windowPosBottom.
        /// </summary>
        public void UpdateLanePosition(int position, int minimum, int maximum, double windowPosCenterX, double windowPosBottom, string text)
        {
            m_StartPosition = position;
            m_Position = position;
            m_Minimum = minimum;
            m_Maximum = maximum;
            Left = windowPosCenterX - Width / 2;
            Top = windowPosBottom - Height;
            UpdateLabelText(text);
            PlaceSeparator();
            Activate();
        }

        // Image pixels per device independent unit of the canvas.
        private double Scale => m_Image.Source is ImageSource source && m_Canvas.ActualWidth > 0 ? source.Width / m_Canvas.ActualWidth : 1;

        private void PlaceSeparator()
        {
            m_Separator.Height = m_Canvas.ActualHeight;
            Canvas.SetLeft(m_Separator, m_Canvas.ActualWidth / 2 + (m_Position - m_StartPosition) / Scale - m_Separator.Width / 2);
        }

        private void MoveTo(double position)
        {
            position = Math.Max(m_Minimum, Math.Min(m_Maximum, position));
            var accepted = position;
            LaneSeparatorPositionChangingAction?.Invoke(position, out accepted);
            m_Position = accepted;
            PlaceSeparator();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_DragStart = e.GetPosition(m_Canvas);
            m_DragStartPosition = m_Position;
            m_Canvas.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_DragStart.HasValue && e.LeftButton == MouseButtonState.Pressed)
                MoveTo(m_DragStartPosition + (e.GetPosition(m_Canvas).X - m_DragStart.Value.X) * Scale);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
                MoveTo(m_Position + (e.Key == Key.Left ? -1 : 1));
            else if (e.Key == Key.Delete)
                LaneSeparatorRemoveAction?.Invoke();
            else if (e.Key == Key.Escape)
                Hide();
        }
    }
}
