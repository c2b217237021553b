namespace JalbeNix.ServiceRegistry
{
  using System;


  /// <summary>
  /// One divider between lanes, held in reference, undistorted, screen and millimetre positions.
  /// </summary>
  public interface ILaneDivider
  {
      /// <summary>
      /// Position of lane devider in reference repeat
      /// </summary>
      int Reference { get; set; }

      /// <summary>
      /// Position as is in the underlying Buffer expected the position is in the centre of the buffer instead at the borders.
      /// </summary>
      int UndistortedReference { get; set; }

      /// <summary>
      /// Position converted in MM like stored in Lane Settings
      /// </summary>
      double MM { get; }

      /// <summary>
      /// Position as on MiniView = Screen
      /// </summary>
      int Screen { get; set; }
      /// <summary>
      /// Move that lane or lane divider including all others laneDividers on its right
      /// </summary>
      bool MoveTogether { get; set; }
      
      /// <summary>
      /// Move all laneDividers together in the match position sense in each lane = means web.
      /// </summary>
      bool MoveWeb { get; set; }
      /// <summary>
      /// Takes this divider out of the lane layout.
      /// </summary>
      void Remove();
      /// <summary>
      /// Redraws the divider even when its positions have not changed.
      /// </summary>
      void ForceRefresh();
    }
}
