using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  public interface IUserIOConversionService : IInitializableService {
    /// <summary>
    /// A notification to subscribers that the display format may have been altered
    /// and users may want to update their user unit selection.
    /// </summary>
    event Action UserFormatChanged;

    /// <summary>
    /// Parses user text into millimetres; defaultValue is the result for text that cannot be
    /// parsed, 0.0 unless given.
    /// </summary>
    double UserToMM(string textInput, double defaultValue = 0.0);
    /// <summary>
    /// Formats millimetres in the user unit; a null format leaves the choice of format to the
    /// implementation.
    /// </summary>
    string MMToUser(double value, string format = null);

    /// <summary>
    /// Same as the millimetre pair but for metres.
    /// </summary>
    double UserToM(string textInput, double defaultValue = 0.0);
    string MToUser(double value, string format = null);

    /// <summary>
    /// Overload taking a number already in the user unit instead of text.
    /// </summary>
    double UserToMM(double input);

    /// <summary>
    /// Short name and unit description of the millimeter unit
    /// </summary>
    string UserUnitMM { get; }

    /// <summary>
    /// Short name and unit description of the meter unit
    /// </summary>
    string UserUnitM { get; }
  }
}
