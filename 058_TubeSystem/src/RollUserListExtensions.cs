/*
 * Retries registering a user on a RollUserList until it succeeds or the timeout passes, and picks
 * editor or reader registration from the workflow editor mode.
 */
using NLog;
using System;
using System.Threading;
using TubeContracts.Configuration;
using TubeSystem.Workflow;

namespace TubeSystem
{
  public static class RollUserListExtensions
  {
    #region Fields

    private static Logger log = LogManager.GetCurrentClassLogger();

    #endregion Fields

    #region Methods

    public static bool TryRegisterRollUser(this RollUserList userList, string name, WorkflowEditorMode mode, TimeSpan timeOut)
    {
      // The pause between attempts is the larger of 50 ms and the whole timeout. A 2 s timeout
      // sleeps 2000 ms, so the loop makes about two attempts.
      int sleep = 50;
      if (sleep < timeOut.TotalMilliseconds)
        sleep = (int)timeOut.TotalMilliseconds;

      DateTime abortTime = DateTime.Now.Add(timeOut);
      bool result = false;
      while (!(result = Register(userList, name, mode)) && abortTime > DateTime.Now)
      {
        Thread.Sleep(sleep);
      }
      return result;
    }

    private static bool Register(RollUserList userList, string name, WorkflowEditorMode mode)
    {
      // Editor mode calls RegisterEditor and every other mode calls RegisterReader. Each attempt
      // may itself wait up to TIMEOUT_MS for the list file.
      return mode == WorkflowEditorMode.Editor ? userList.RegisterEditor(name, RollUserList.TIMEOUT_MS) : userList.RegisterReader(name, RollUserList.TIMEOUT_MS);
    }

    #endregion Methods
  }
}
