/*
 * Tracks one waste cut during rewinding. Start picks or creates the user waste zone at the current
 * position, Rewind widens that zone while running, and Stop ends the cut and returns the covered
 * range. Positions passed in are shifted back by the offset given to Start, and Stop and Rewind
 * rely on Start having set a zone.
 */
using System.Linq;
using TubeSystem.Objects;

namespace TubeSystem.Workflow
{
  public class WasteRewinderCutting
  {
    public bool IsRunning { get; private set; }

    private UserWasteZone? m_CurrentZone;

    public UserWasteZone? CurrentZone
    {
      get => IsRunning ? m_CurrentZone : null;
      set => m_CurrentZone = value;
    }

    private DefectWorkflowData? m_Workflow = null;

    public WasteRewinderCutting(DefectWorkflowData? workflow)
    {
      m_Workflow = workflow;
    }

    int m_WasteOffsetRepeats = 0;

    internal void Start(int offsetRepeats, double position)
    {
      m_WasteOffsetRepeats = offsetRepeats;
      var wastePos = position - offsetRepeats;

      // Start(5, 105) looks for a zone that covers 100. If none does, a zero-length zone at 100
      // marked CutOut is created and added to the workflow, when there is one.
      var z = m_Workflow?.UserWasteZoneCollection.FirstOrDefault(z => z.Start <= wastePos && wastePos <= z.Stop);
      if (z is null)
      {
        z = new UserWasteZone(wastePos, wastePos) { CutOut = true };
        m_Workflow?.UserWasteZoneCollection.Add(z);
      }

      m_CurrentZone = z;

      IsRunning = true;
    }

    internal (double start, double stop) Stop(double position)
    {
      IsRunning = false;

      position -= m_WasteOffsetRepeats;

      if (!m_CurrentZone.CutOut)
      {
        m_CurrentZone.CutOut = m_CurrentZone.Stop <= position;
      }

      // Returns the zone start and the shifted position, not the zone's own Stop.
      return (m_CurrentZone.Start, position);
    }

    internal void Rewind(double position)
    {
      position -= m_WasteOffsetRepeats;

      if (!IsRunning)
        return;

      // Stop only grows. Rewind(108) with offset 5 on zone 98–102 moves Stop to 103.
      if (m_CurrentZone.Stop < position)
        m_CurrentZone.Stop = position;

      m_CurrentZone.CutOut = m_CurrentZone.CutOut || m_CurrentZone.Stop <= position;
    }
  }
}
