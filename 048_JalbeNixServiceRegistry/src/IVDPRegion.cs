/*
 * One region with its text content, bounding rectangle, rotation, reference string and type.
 */
using System.Collections.Generic;
using System.Windows;

namespace JalbeNix.ServiceRegistry {
  public interface IVDPRegion {
    IEnumerable<string> Content { get; }
    Rect Rect { get; }
    double Rotation { get; }
    string Ref { get; }
    string Type { get; }
  }
}
