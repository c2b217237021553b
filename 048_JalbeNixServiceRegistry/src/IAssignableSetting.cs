using TubeContracts.IO;

namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Best effort interface for Splitable Objects ('store as ...'). Assign as is assigning all src properties to the
  /// other or dest object.
  /// No garantee for valid values!
  /// </summary>
  public interface IAssignableSetting
  {
      /// <summary>
      /// Copies src properties into this object for the given storage side; values are not
      /// validated.
      /// </summary>
      void AssignAs(object src, StoreIn destinationType);

  }
}
