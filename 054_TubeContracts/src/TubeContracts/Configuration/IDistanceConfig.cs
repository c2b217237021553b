/*
 * Function configuration that adds one distance value in millimetres.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IDistanceConfig : IFunctionConfig, INotifyPropertyChanged
  {
    double DistanceMM { get; set; }
  }
}
