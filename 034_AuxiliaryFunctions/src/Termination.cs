using NLog;
using System;

namespace AuxiliaryFunctions
{
  public static class Termination
  {
    private static Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Disposes obj if it is set and always leaves the reference null; an exception thrown by
    /// Dispose is logged, not passed on.
    /// </summary>
    public static void SafeDispose<T>(ref T obj) where T : class, IDisposable
    {
      if (obj == null)
        return;
      try
      {
        obj.Dispose();
      }
      catch (Exception e)
      {
        log.Warn(e, "Dispose of {0} failed", obj.GetType().Name);
      }
      finally
      {
        obj = null;
      }
    }
  }
}
