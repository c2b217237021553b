/*
 * Shows a row or column of StrobeControl tiles holding the latest defect views, in a Grid whose
 * tile count, orientation and ordering come from the defect-view settings. Update rebuilds the
 * tiles, and AddDefectView puts each new view into one tile, using GetNextChildRound when views
 * are shown newest-first. The load, size and visibility handlers compare the current orientation
 * and size with those recorded by the last Update to decide whether to rebuild.
 * m_NextTopChildIndex is shared by AddDefectView and GetNextChildRound and marks the tile for the
 * next view.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ImageUI;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using UserControl = System.Windows.Controls.UserControl;

namespace TubeScan.StrobeViewGallery
{
    /// <summary>
    /// Interaction logic for StrobeViewGalleryControl.xaml
    /// </summary>
    public partial class StrobeViewGalleryControl : UserControl
    {
        public event ViewSelectedEventHandler ViewSelected = (a, b) => { };

        private int m_NextTopChildIndex;
        private System.Windows.Size m_LastSize;
        private GalleryDisplay m_LastOrientation = GalleryDisplay.Vertical;
        private IDefectViewSettings m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as IDefectViewSettings;

        public StrobeViewGalleryControl()
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this control.
            DataContext = this;
            InitializeComponent();
            IsVisibleChanged += OnVisibilityChanged;
            SizeChanged += OnSizeChanged;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Pixel gap between tiles; when above zero, every second grid row or column is a spacer.
        /// It must not change between Update and AddDefectView, because GetNextIndex assumes the
        /// layout that Update built.
        /// </summary>
        public double Spacing { get; set; }

        internal void Update()
        {
            if (!IsLoaded)
            {
                return;
            }

            Clear();
            GalleryDisplay galleryOrientation = m_DefectViewSettings.LiveGalleryDisplay;
            for (int i = 0; i < m_DefectViewSettings.LiveGalleryLength; i++)
            {
                StrobeControl control = new StrobeControl
                {
                    ZoomMode = ZoomMode.KeepRelativeAspectToWidth,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(3),
                };
                // Vertical places the tiles side by side in columns; any other value stacks them
                // in rows.
                if (galleryOrientation == GalleryDisplay.Vertical)
                {
                    Grid.SetColumn(control, AddColumn());
                }
                else
                {
                    Grid.SetRow(control, AddRow());
                }

                control.ViewSelected += OnViewSelected;
                // Added only after AddColumn or AddRow, because those methods check Children.Count
                // to decide whether a spacer goes before this tile.
                Children.Add(control);
            }
            m_LastOrientation = galleryOrientation;
            m_LastSize = RenderSize;
            // The rebuilt tiles are empty, so the next view goes to the first child again.
            m_NextTopChildIndex = 0;
        }

        private void OnViewSelected(object sender, TypedEventArgs<IStrobeView> eventArgs)
        {
            ViewSelected(this, eventArgs);
            // The sender stays selected; every other tile loses its selection.
            DeselectAll(sender);
        }

        private void DeselectAll(object ignore = null)
        {
            foreach (StrobeControl child in Children)
            {
                if (ignore == null || child != ignore)
                {
                    child.Deselect();
                }
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                ClearGallery();
            }
            else if (m_DefectViewSettings.LiveGalleryDisplay != m_LastOrientation && RenderSize != m_LastSize)
            {
                Update();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Children.Count == 0 || (m_DefectViewSettings.LiveGalleryDisplay != m_LastOrientation && RenderSize != m_LastSize))
            {
                Update();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only an orientation change rebuilds here; star-sized rows and columns already
            // stretch with the new size.
            if (IsLoaded && m_DefectViewSettings.LiveGalleryDisplay != m_LastOrientation)
            {
                Update();
            }
        }

        public void ClearGallery()
        {
            foreach (StrobeControl strobeControl in Children)
            {
                strobeControl.ClearView();
            }
        }

        public void AddDefectView(IStrobeView view)
        {
            if (!IsVisible || view == null || !IsLoaded)
            {
                return;
            }

            int count = Children.Count;
            // Ordered mode moves the tiles so the newest view sits at grid position 0 with older
            // views after it. With three tiles, no spacing and top index 0, the round yields
            // children 0, 2, 1 at positions 0, 1, 2, and child 0 gets the view. On the next call
            // the round is 1, 0, 2, so child 1, the oldest, is reused at position 0.
            if (m_DefectViewSettings.DefectsOrderedInGallery)
            {
                int nextIndex = 0;
                foreach (StrobeControl control in GetNextChildRound())
                {
                    if (m_LastOrientation == GalleryDisplay.Vertical)
                    {
                        Grid.SetColumn(control, nextIndex);
                    }
                    else
                    {
                        Grid.SetRow(control, nextIndex);
                    }

                    if (nextIndex == 0)
                    {
                        UpdateControl(view, control);
                    }

                    // The next tile goes right after this one's new position, so the tiles are
                    // packed in round order.
                    nextIndex = GetNextIndex(control);
                }
            }
            else
            {
                // Unordered mode leaves the tiles in place and fills them in child order 0, 1, 2,
                // 0 and so on.
                UpdateControl(view, Children[m_NextTopChildIndex] as StrobeControl);
            }

            // Increments first and then wraps: with three tiles the index runs 0, 1, 2, 0.
            m_NextTopChildIndex = ++m_NextTopChildIndex == count ? 0 : m_NextTopChildIndex;

            void UpdateControl(IStrobeView v, StrobeControl c)
            {
                c.ShowWPFImage(v);
                // Tiles are reused, so the title is blanked when there is no repeat index, which
                // keeps a stale number from showing.
                if (v?.DefectInfo?.RepeatIndex != null)
                {
                    c.Title = v.DefectInfo.RepeatIndex.ToString();
                    c.TitleAlignement = m_LastOrientation == GalleryDisplay.Vertical ? TitleAlignement.Left : TitleAlignement.Top;
                }
                else
                {
                    c.Title = string.Empty;
                }
            }
            int GetNextIndex(UIElement c)
            {
                int currentIndex = m_LastOrientation == GalleryDisplay.Vertical ? Grid.GetColumn(c) : Grid.GetRow(c);
                int nextIndex = 0;
                if (Spacing > 0.0)
                {
                    // With spacing, tiles sit at even grid indices 0, 2, 4 and the odd indices are
                    // spacers, so the step is 2 and it wraps once it passes the last tile index
                    // 2*count-2.
                    nextIndex = currentIndex + 2;
                    if (nextIndex >= count * 2)
                    {
                        nextIndex = 0;
                    }
                }
                else
                {
                    nextIndex = (currentIndex + 1) % count;
                }

                return nextIndex;
            }
        }

        public IEnumerable<StrobeControl> GetNextChildRound()
        {
            int count = Children.Count;
            if (count == 1)
            {
                yield return (StrobeControl)Children[0];
            }
            else
            {
                // Walks backwards from the top index and wraps from -1 to the last child, so each
                // child is yielded once; with count 3 and top index 1 the order is 1, 0, 2.
                int nextIndex = m_NextTopChildIndex;
                for (int i = 0; i < count; i++, nextIndex--)
                {
                    if (nextIndex < 0)
                    {
                        nextIndex = count - 1;
                    }

                    yield return (StrobeControl)Children[nextIndex];
                }
            }
        }

        private int AddRow()
        {
            // With spacing, a fixed-height spacer row comes before every tile but the first,
            // giving 2n-1 rows for n tiles; the returned index is the star row just added.
            if (Spacing > 0.0 && Children.Count > 0)
            {
                RowDefinition spacing = new RowDefinition { Height = new GridLength(Spacing, GridUnitType.Pixel) };
                RowDefinitions.Add(spacing);
            }

            RowDefinition rowDefinition = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            RowDefinitions.Add(rowDefinition);
            return RowDefinitions.Count - 1;
        }

        private int AddColumn()
        {
            if (Spacing > 0.0 && Children.Count > 0)
            {
                ColumnDefinition spacing = new ColumnDefinition { Width = new GridLength(Spacing, GridUnitType.Pixel) };
                ColumnDefinitions.Add(spacing);
            }

            ColumnDefinition columnDefinition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            ColumnDefinitions.Add(columnDefinition);
            return ColumnDefinitions.Count - 1;
        }

        /// <summary>
        /// Removing of all child elements.
        /// </summary>
        private void Clear()
        {
            foreach (StrobeControl strobeControl in Children)
            {
                // Handlers are removed before the tiles are dropped so the old tiles no longer
                // forward selections.
                strobeControl.ViewSelected -= OnViewSelected;
            }

            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
        }

        private UIElementCollection Children => Gallery.Children;

        private RowDefinitionCollection RowDefinitions => Gallery.RowDefinitions;

        private ColumnDefinitionCollection ColumnDefinitions => Gallery.ColumnDefinitions;
    }
}
