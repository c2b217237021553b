using TubeContracts.Infrastructure;
using TubeContracts.QLink;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// This service contract describes the interface to write and load roll ticket information.
  /// 
  /// Implementations of this contract will generally find files in a specific directory,
  /// read all the files (in the directory for immediate loading or when an update is signalled).
  /// Once loaded, this data becomes ready for queries using <see cref="Current"/>.
  /// </summary>
  public interface IRollTicketService : IService {
    /// <summary>
    /// The current roll ticket information as read from the loaded file.
    /// After this information has been processed it may be forgotten by setting
    /// this parameter to null.
    /// </summary>
    IRollTicket Current { get; }
    
    /// <summary>
    /// The last roll ticket information.
    /// </summary>
    IRollTicket Last { get; }
  }
}
