/*
 * Arranges a collection of framework elements into a grid whose panes are separated by draggable
 * splitters, stacked as rows or columns depending on the orientation setting. The grid is rebuilt
 * from scratch by UpdateGridLayout each time the control loads, the collection changes or the
 * orientation changes. The new grid is published through ViewableContent, which raises
 * PropertyChanged for the template to pick up. Only elements whose numeric Tag is one greater than
 * the control's own Tag are placed, so nested split views can share one collection while each
 * takes its own level.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

// The default style of SplitViewControl is in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace TubeWpfControls.SplitView
{
    [ContentProperty("ElementsToShow")]
    public class SplitViewControl : Control, INotifyPropertyChanged
    {
        #region "Dependency Properties"

        public static readonly DependencyProperty ElementsToShowProperty =
            DependencyProperty.Register("ElementsToShow", typeof(ObservableCollection<FrameworkElement>),
            typeof(FrameworkElement), new PropertyMetadata(new ObservableCollection<FrameworkElement>()));

        public static readonly DependencyProperty SplitOrientationProperty =
            DependencyProperty.Register("SplitOrientation", typeof(Orientation),
            typeof(SplitViewControl), new PropertyMetadata(Orientation.Horizontal, OnSplitOrientationChanged));
        #endregion "Dependency Properties"

        public event PropertyChangedEventHandler PropertyChanged = delegate { return; };

        static SplitViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitViewControl), new FrameworkPropertyMetadata(typeof(SplitViewControl)));
        }

        public SplitViewControl()
        {
            // The template binds to ViewableContent through its templated parent, so the hosted
            // elements keep the data context they inherit.

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The collection handler is attached only once the control is loaded, and
            // UpdateGridLayout does nothing before then, so the first layout is built here.
            ElementsToShow.CollectionChanged += OnCollectionChanged;
            UpdateGridLayout();
        }

        public ObservableCollection<FrameworkElement> ElementsToShow
        {
            get { return (ObservableCollection<FrameworkElement>)GetValue(ElementsToShowProperty); }
            set { SetValue(ElementsToShowProperty, value); }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateGridLayout();
        }

        public Orientation SplitOrientation
        {
            get { return (Orientation)GetValue(SplitOrientationProperty); }
            set { SetValue(SplitOrientationProperty, value); }
        }

        private static void OnSplitOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SplitViewControl).UpdateGridLayout();
        }

        public void UpdateGridLayout()
        {
            // Before loading, the template is not applied, so building a grid would have nothing
            // to display it.
            if (!IsLoaded) return;
      
            // Both this control and every non-collapsed element need a Tag that parses as an
            // integer, or int.Parse or ToString throws. For example, a control tagged "1" shows
            // only elements tagged "2".
            var Items = ElementsToShow.Where(x => x.Visibility != Visibility.Collapsed &&
                            int.Parse(x.Tag.ToString()) == int.Parse(this.Tag.ToString()) + 1).
                            ToArray();

            int count = Items.Length;
            // With nothing to show, the previous grid stays in place rather than being replaced by
            // an empty one.
            if (count == 0) return;

            // Each element can have only one parent panel, so the old grid must release them
            // before they are added to the new one.
            ClearChildren();
            var grid = new Grid()
            {
                Name = this.Name + "Grid" + (++m_GridCounter).ToString()
            };

            if (SplitOrientation == Orientation.Horizontal)
            {
                // Content and splitter rows alternate. For three elements, the elements go in rows
                // 0, 2 and 4, the splitters in Auto-height rows 1 and 3, and the grid has five
                // rows.
                int rowIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    var element = Items[i];
                    grid.RowDefinitions.Add(new RowDefinition());
                    Grid.SetRow(element, rowIndex++);
                    grid.Children.Add(element);

                    // No splitter follows the last element, so a single element fills the grid
                    // alone.
                    if (count > 1 && i < count - 1)
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        var splitter = CreateGridSplitter();
                        splitter.ResizeDirection = GridResizeDirection.Rows;
                        splitter.Height = 5;
                        Grid.SetRow(splitter, rowIndex++);
                        grid.Children.Add(splitter);
                    }
                }
            }
            else
            {
                int colIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    var element = Items[i];
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(element, colIndex++);
                    grid.Children.Add(element);

                    if (count > 1 && i < count - 1)
                    {
                        // This mirrors the row case: Auto-width splitter columns sit between
                        // star-sized element columns.
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                        var splitter = CreateGridSplitter();
                        splitter.ResizeDirection = GridResizeDirection.Columns;
                        splitter.Width = 5;
                        Grid.SetColumn(splitter, colIndex++);
                        grid.Children.Add(splitter);
                    }
                }
            }

            ViewableContent = grid;
        }

        private static GridSplitter CreateGridSplitter()
        {
            // Stretching in both directions, combined with BasedOnAlignment, makes the splitter
            // resize the panes on either side of it. ShowsPreview defers the resize until the drag
            // ends.
            return new GridSplitter()
            {
                Background=Brushes.LightGray,
                ResizeBehavior = GridResizeBehavior.BasedOnAlignment,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ShowsPreview = true,
            };
        }

        private void ClearChildren()
        {
            ViewableContent?.Children.Clear();
        }

        public void Dispose()
        {
            // This detaches the handler attached in OnLoaded and frees the elements from the
            // current grid.
            ElementsToShow.CollectionChanged -= OnCollectionChanged;
            ClearChildren();
        }

        private Grid m_ViewableContent;
        public Grid ViewableContent
        {
            get { return m_ViewableContent; }
            private set
            {
                // The reference check skips notification when the same grid instance is assigned
                // again.
                if (!ReferenceEquals(value, m_ViewableContent))
                {
                    m_ViewableContent = value;
                    NotifyPropertyChange("ViewableContent");
                }
            }
        }

        protected void NotifyPropertyChange(PropertyChangedEventArgs e)
        {
            PropertyChanged(this, e);
        }

        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private int m_GridCounter = 0;
    }
}
