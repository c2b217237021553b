/*
 * Two auto-matrix progress states, carried by AutoMatrixChanged and FireAutoMatrixChange.
 */
namespace JalbeNix.ServiceRegistry
{
  public enum AutoMatrixState
  {
    Started,
    Done,
  }
}
