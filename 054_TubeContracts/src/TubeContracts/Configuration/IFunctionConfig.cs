/*
 * Contract behind a pin's FunctionConfig: its function, required parameter count and text form.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IFunctionConfig : INotifyPropertyChanged
  {
    Functions Function { get; }
    int RequiredParameters { get; }
    string ToText();
  }

}
