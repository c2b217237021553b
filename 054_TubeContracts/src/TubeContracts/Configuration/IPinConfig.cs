/*
 * Configuration of one digital I/O pin: channel, enabled flag, function and trigger, the
 * function's own configuration object, and a debounce timeout and last-trigger ticks next to a
 * CanTrigger check taking ticks.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IPinConfig : INotifyPropertyChanged
  {
    int Channel { get; set; }
    bool Enabled { get; set; }
    Functions Function { get; set; }
    Triggers Trigger { get; set; }

    IFunctionConfig FunctionConfig { get; }

    /// <summary>
    /// Set/Gets debouncing timeout in milliseconds.</summary>
    int DebouncingTimeoutMS { get; set; }
    long LastTriggeredTicks { get; set; }
    bool CanTrigger(long ticks);
  }
}
