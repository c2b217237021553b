namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Index of the last inspected repeat and the camera line it started at.
  /// </summary>
  public struct InspectedRepeatInfo
  {
    public long RepeatIndex;
    public long CameraLine;
  }

}
