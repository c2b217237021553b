/*
 * Shows the active readers in a grid and draws the history of the selected ones on a canvas.
 * Whenever the view model reports an update, the canvas is cleared and each selected reader is
 * drawn as a polyline plus a half-transparent average line. The y-range is shared by all selected
 * readers that have the same unit. Selection can be accumulating, where each reader of a unit is
 * wrapped together with the readers below it. The buttons forward to the view model's Toggle and
 * MoveReader, and unloading stores the grid order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using AuxiliaryFunctions.Extensions;

namespace PerformanceMonitoring
{
  /// <summary>
  /// Interaction logic for PerformanceMonitoringView.xaml
  /// </summary>
  public partial class PerformanceMonitoringView
  {
    public PerformanceMonitoringView()
    {
      // DataContext is set before InitializeComponent, so the XAML bindings resolve against the
      // view model.
      DataContext = m_context;
      InitializeComponent();
      m_context.ReadersUpdated += OnReadersUpdated;
    }

    private void ClearMeasures()
    {
      canGraph.Children.Clear();
    }
    private void DrawMeasure(IMeasureReader reader)
    {
      var measures = reader.History;
      var historyLength = reader.MaxHistoryLength;
      var graphStroke = new System.Windows.Media.SolidColorBrush(reader.GraphColor);
      var avgStroke = reader.GraphColor;
      // Color is a struct, so setting alpha on this copy leaves reader.GraphColor unchanged. An
      // alpha of 128 gives the average line about half opacity.
      avgStroke.A = 128;
      var average = new System.Windows.Media.SolidColorBrush(avgStroke);
      // At least two points are needed to form a line.
      if (measures.Length < 2)
        return;

      var width = canGraph.ActualWidth;
      var height = canGraph.ActualHeight;
      var minValue = GetMin(reader.Unit);
      var diff = GetMax(reader.Unit) - minValue;
      var count = reader.MaxHistoryLength;
      // When min equals max, yScale would divide by zero, so nothing is drawn.
      if (diff == 0 || count == 0)
        return;

      var yScale = height / diff;
      var xScale = width / (count - 1);

      var line = new Polyline();
      // dt right-aligns a short history. With a maximum of 100 and 60 samples, dt is 40, so the
      // samples take x slots 40 to 99.
      var dt = historyLength - measures.Length;
      for (int i = measures.Length - 1; i >= 0; i--)
      {
        // Canvas y grows downward, so the value is subtracted from height: minValue lands at the
        // bottom and the unit's max lands at the top.
        var p = new Point(xScale * (i + dt), height - ((measures.ElementAt(i) - minValue) * yScale));
        line.Points.Add(p);
      }
      line.Stroke = graphStroke;
      line.StrokeThickness = 1;
      var al = new Line();
      al.X1 = 0;
      al.X2 = canGraph.ActualWidth;
      al.Y1 = al.Y2 = height - ((reader.AvgValue - minValue) * yScale);
      al.Stroke = average;
      al.StrokeThickness = 1;
      canGraph.Children.Add(line);
      canGraph.Children.Add(al);
    }
    private void OnReadersUpdated()
    {
      // Each update redraws every selected reader from scratch.
      ClearMeasures();
      foreach (var reader in m_selectedReaders)
        DrawMeasure(reader);
    }
    private double GetMin(string unit)
    {
      // Min and Max never see an empty sequence here, because the reader being drawn is itself in
      // m_selectedReaders.
      return m_selectedReaders.Where(r => r.Unit == unit).Min(x => x.MinValue);
    }
    private double GetMax(string unit)
    {
      return m_selectedReaders.Where(r => r.Unit == unit).Max(x => x.MaxValue);
    }

    private void CbxAccumulated_Checked(object sender, RoutedEventArgs e)
    {
      m_accumulate = cbxAccumulated.IsChecked.Value;
      // Null arguments are passed because OnReaderSelected does not use them; this rebuilds the
      // selection in the new mode.
      OnReaderSelected(null, null);
    }
    private void OnReaderSelected(object sender, SelectionChangedEventArgs e)
    {
      m_selectedReaders.Clear();

      if (m_accumulate)
      {
        var list = new List<IMeasureReader>();
        foreach (var sel in grdReaders.SelectedItems)
          list.Add(sel as IMeasureReader);
        foreach (var unit in list.DistinctBy(r => r.Unit).Select(x => x.Unit))
        {
          // Readers of one unit are ordered by their row in the grid, so the wrapping below
          // follows the on-screen order.
          var all = list.Where(x => x.Unit == unit).OrderBy(x => grdReaders.Items.IndexOf(x)).ToArray();
          for (int i = 0; i < all.Length; i++)
          {
            // With rows A, B and C of one unit, the list becomes Acc(A,B,C), Acc(B,C), C. Only the
            // last reader is kept unwrapped.
            if (i == all.Length - 1)
              m_selectedReaders.Add(all[i]);
            else
            {
              var reader = new AccumulationMeasureReader(all.Skip(i).Take(all.Length - i).ToArray());
              m_selectedReaders.Add(reader);
            }
          }
        }
      }
      else
      {
        foreach (var sel in grdReaders.SelectedItems)
          m_selectedReaders.Add(sel as IMeasureReader);
      }
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
      var selectedItem = trvAvailableReaders.SelectedItem as MeasureItem;
      // Only unselected items are added. The new reader goes in at the grid's selected index, and
      // with nothing selected (-1) it is appended.
      if (selectedItem != null && !selectedItem.Selected)
        m_context.Toggle(grdReaders.SelectedIndex, trvAvailableReaders.SelectedItem.ToString());
    }
    private void Remove_Click(object sender, RoutedEventArgs e)
    {
      var grid = grdReaders;
      var displayNames = new List<string>();
      // Display names are copied first, and toggling happens in a separate loop, so SelectedItems
      // is not enumerated while Toggle changes the reader list.
      foreach (var item in grid.SelectedItems)
      {
        var displayName = item.ToString();
        if (string.IsNullOrWhiteSpace(displayName) == false)
          displayNames.Add(displayName);
      }
      foreach (var displayName in displayNames)
        m_context.Toggle(grdReaders.SelectedIndex, displayName);
    }
    private void Up_Click(object sender, RoutedEventArgs e)
    {
      // Clearing the sort makes the grid's row indices match the order of the Readers collection
      // before moving by index.
      ClearSort(grdReaders);
      // The first row, or no selection (-1), cannot move up.
      if(grdReaders.SelectedIndex <= 0) return;
      var idx = grdReaders.SelectedIndex;
      // Passing false moves the reader from idx to idx - 1.
      m_context.MoveReader(grdReaders.SelectedIndex, false);
      grdReaders.SelectedIndex = idx - 1;
    }
    private void Down_Click(object sender, RoutedEventArgs e)
    {
      ClearSort(grdReaders);
      // The last row cannot move down. No selection (-1) passes this check, but MoveReader rejects
      // it.
      if(grdReaders.SelectedIndex == grdReaders.Items.Count-1) return;
      var idx = grdReaders.SelectedIndex;
      m_context.MoveReader(grdReaders.SelectedIndex, true);
      // Selection follows the moved row.
      grdReaders.SelectedIndex = idx + 1;
    }

    public static void ClearSort(DataGrid grid)
    {
      // The null-conditional covers a grid with no ItemsSource.
      CollectionViewSource.GetDefaultView(grid.ItemsSource)?.SortDescriptions.Clear();
      foreach (var column in grid.Columns)
        column.SortDirection = null;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      // The current reader order is written back to the settings' VisibleIndex values.
      m_context.StoreIndices();
    }

    private List<IMeasureReader> m_selectedReaders = new List<IMeasureReader>();
    /// <summary>
    /// Accumulating mode is on until the checkbox changes it.
    /// </summary>
    private bool m_accumulate = true;

    private PerformanceMonitoringViewModel m_context = new PerformanceMonitoringViewModel();
  }
}
