using System.Drawing;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// Public interface to use the <see cref="SerialNumberService"/>
  /// Enables MIT software usages to read serial numbers from the
  /// file system that may be customized for a machine. It also
  /// provides APIs as an anti-corruption layer to translate the
  /// serial number file contents to meaningful specifications.
  /// <see cref="ServiceRegistry"/> 
  /// </summary>
  public interface ISerialNumberService : IInitializableService {
    /// <summary>
    /// The service's external TeamViewer ID, empty if no number provided.
    /// </summary>
    string TeamViewerID { get; }

    /// <summary>
    /// The service's external system ID, empty if no number provided.
    /// </summary>
    string SystemID { get; }

    /// <summary>
    /// List of camera serial numbers, ordered as camera order.
    /// </summary>
    string[] CameraSerialNumbers { get; }

    /// <summary>
    /// Translator: Serial Number to Camera Model Name <br/>
    /// Because the Serial Number file may have arbitrary comments,
    /// the fetched string needs further processing. 
    /// </summary>
    /// <param name="serialNumber">Serial Number to fetch someStringValue for</param>
    /// <returns></returns>
    string GetCameraModel(string serialNumber);

    /// <summary>
    /// Translator: Serial Number to Stripe/Mesh Camera <br/>
    /// Because the Serial Number file may have arbitrary comments,
    /// the fetched string needs further processing. <br/>
    /// Note: For backward compatibility legacy camera IDs are supported.
    /// </summary>
    /// <param name="serialNumber">Serial Number to fetch someStringValue for</param>
    /// <returns>true if the camera is a Stripe camera</returns>
    bool IsStripeCamera(string serialNumber);

    /// <summary>
    /// Translator: Serial Number to Sensor Dimensions <br/>
    /// Get the sensor size of the camera with the given serial number. <br/>
    /// All override cameras are looked up and must match. <br/>
    /// Note: For backward compatibility legacy camera IDs are supported.
    /// </summary>
    /// <param name="serialNumber">The serial number</param>
    /// <returns>Sensor size</returns>
    Size GetSensorDimensions(string serialNumber);
  }
}
