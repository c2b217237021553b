/*
 * Exposes user-control scaling: an overall scale, settable window width and height, read-only
 * width and height scale factors, and change notification.
 */
using System.ComponentModel;

namespace JalbeNix.ServiceRegistry {
  public interface IUserControlScaleService : INotifyPropertyChanged {
    double UserControlScale { get; }
    int UserControlWindowHeight { get; set; }
    double UserControlWindowScaleHeight { get; }
    double UserControlWindowScaleWidth { get; }
    int UserControlWindowWidth { get; set; }

    bool ReferenceSqueezed { get; }
  }
}
