/*
 * Contract for lane layout in three coordinate spaces: millimetres, camera pixels and screen
 * pixels. Each space has current left and right edges and allowed minimum and maximum values.
 * SetLanes overloads replace the lanes from a count, widths, view positions or web lanes, and
 * ClearLanes empties them. LanesChanged and LanesChangeFinalized let listeners react. View,
 * inspection and web lanes are read as arrays.
 */
namespace JalbeNix.ServiceRegistry
{
  using System;
  using System.Collections.Generic;

  using TubeContracts.Inspection;
  using TubeContracts.Configuration;
  using TubeContracts.Infrastructure;
  /// <summary>
  /// Contains all information about the lanes
  /// accessible from every application
  /// if control is required: view
  /// </summary>
  public interface ILaneService
  {
      event EventHandler<bool> LanesChanged;
      event Action LanesChangeFinalized;
      double MinLaneWidthMM { get; }
    double MinLeftMM { get; }
    double MaxRightMM { get; }
    int MinLeftCam { get; }
    int MaxRightCam { get; }
    int MinLeftScreen { get; }
    int MaxRightScreen { get; }

      int LaneCount { get; }
      int LaneDividerCount { get; }
      ILaneDivider GetViewLaneDivider(int index);
      ILane[] GetViewLanes();
      ILane[] GetInspectionLanes();
      IWebLane[] GetWebLanes();
      void SetLanes(int count);
      void SetLanes(int count, double widthMM);
      void SetLanes(int count, double leftMM, double widthMM);
      /// <summary>
      /// webLeft defaults to 0 and webRight to int.MaxValue, so by default no web bound narrows the
      /// given positions.
      /// </summary>
      void SetLanes(IEnumerable<int> positionsView, bool rotated = false, int webLeft = 0, int webRight = int.MaxValue);
      void SetLanes(double left, IEnumerable<double> widthsMM);
      /// <summary>
      /// Assigns position and disability and any other information as WebLanes provide 
      /// </summary>
      void SetLanes(IWebLane[] lanes);

      void ClearLanes();
      double LimitMoveDistanceMM(double dist);

      uint EnabledLanesMask { get; }

    double LeftMM { get; }
    double RightMM { get; }
    double LeftScreen { get; }
    double RightScreen { get; }
    double RightCam { get; }
    double LeftCam { get; }

    }
}
