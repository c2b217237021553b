using System;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
  // ReSharper disable once InconsistentNaming
  /// <summary>
  /// Message disabled callback is used to cancel message timeout in the client.
  /// This is used for system reset and recipe process control where the message is not always responded to.
  /// </summary>
  /// <param name="disabled">is the timeout disabled</param>
  public delegate void MessageDisabled(bool disabled);

  // ReSharper disable once InconsistentNaming
  /// <summary>
  /// Flags used for the popup message to indicate various popup buttons.
  /// There may be no response when MessageButtons.None is used, allowing the popup
  /// to time out when not attended.
  /// </summary>
  [Flags]
  public enum MessageButtons { /// <summary>
                               /// Automatic button selection
                               /// </summary>
    Auto = -1, /// <summary>
               /// No buttons
               /// </summary>
    None = 0,
    /// <summary>
    /// Ok and Cancel are separate bits so that OkCancel is their union (1 | 2 = 3); new buttons
    /// need unused bits.
    /// </summary>
    Ok = 1,
    Cancel = 2,
    /// <summary>
    /// Auto is -1, which has all bits set, so test for Auto by equality before any flag test; a
    /// HasFlag check would match every button.
    /// </summary>
    OkCancel = Ok | Cancel
  }

  /// <summary>
  /// Service providing dialog message transfer and control between the system and the
  /// operator.
  /// </summary>
  public interface IStatusMessageService : IService {
    /// <summary>
    /// Popup a message and optionally provide the functionality to
    /// </summary>
    /// <param name="text">the text of the message to show</param>
    /// <param name="onConfirm">The callback to calls when OK button select is detected</param>
    /// <param name="onCancel">The callback that receives the cancel button selection</param>
    /// <param name="CanConfirm">A callback to determine whether the OK button should be activated</param>
    /// <param name="buttons">Which buttons to use</param>
    /// <param name="status">The status message status. Normally this should be ignored</param>
    /// <param name="messageDisabled">
    /// Any callee that desires to disable popup from timing out
    /// should provide an instance of Action&lt;bool&gt;
    /// </param>
    /// <param name="ownDispatcher">
    /// When the status message is used from a non UI thread this property should be set to prevent
    /// the error reports from the check dispatching that may not result in a successful transition between
    /// threads.
    /// </param>
    MessageHandle PopupMessage(
      string text,
      Action onConfirm = null,
      Action onCancel = null,
      Func<bool> CanConfirm = null,
      MessageButtons buttons = MessageButtons.Auto,
      InteractionWindowStatus status = default(InteractionWindowStatus),
      MessageDisabled messageDisabled = null,
      bool ownDispatcher = false);

    /// <summary>
    /// Change the message text of an existing popup that was created
    /// using <see cref="PopupMessage"/>.
    /// </summary>
    /// <param name="message">The handle to the popup to control</param>
    /// <param name="text">The text to replace</param>
    /// <returns>Indication that the message text was changed (message window is live)</returns>
    bool ChangeMessage(MessageHandle message, string text);

    /// <summary>
    /// Closes the message window instance, with provided handle.
    /// This method can be used, if there is a need to close single message window without resetting all message windows.
    /// </summary>
    /// <param name="handle">The handle to the popup to control</param>
    void CloseMessage(MessageHandle handle);

    /// <summary>
    /// Set the message string for the duration wanted by client
    /// </summary>
    /// <param name="s">string to be displayed in the text view</param>
    /// <param name="durationSeconds">time for the message to be displayed</param>
    void SetText(string s, int durationSeconds);

    /// <summary>
    /// Reset the status message, clear text
    /// </summary>
    void Reset(bool force = false);

    /// <summary>
    /// Current status text.
    /// </summary>
    string Text { get; }

    /// <summary>
    /// Sets the activity status, separately from the popup and status text calls above.
    /// </summary>
    void SetActivityStatus(ActivityStatus activity);

    /// <summary>
    /// Clears what SetActivityStatus set.
    /// </summary>
    void ResetActivityStatus();
  }
}
