/*
 * Lists three activity states: no activity, saving and recording.
 */
namespace JalbeNix.ServiceRegistry
{
  public enum ActivityStatus
  {
    None,
    Saving,
    Recording
  }

}
