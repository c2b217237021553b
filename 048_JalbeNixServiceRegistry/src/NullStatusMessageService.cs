/*
 * Do-nothing status message service that registers itself on construction and drops every text,
 * popup and activity update, while queries return an empty text, MessageHandle.None or success.
 */
using System;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
	public class NullStatusMessageService : IStatusMessageService {
		public ServiceType ServiceType => ServiceType.StatusMessage;

		public string Text => String.Empty;

		public NullStatusMessageService() => ServiceExtensions.Register(this);

		public void SetText(string s, int durationSeconds) { /* nop */ }

		public void Reset(bool force = false) { /* nop */ }

		/// <summary>
		/// No popup is shown and neither onConfirm nor onCancel is ever invoked, so a caller
		/// waiting on those callbacks never gets an answer.
		/// </summary>
		public MessageHandle PopupMessage(string text, Action onConfirm = null, Action onCancel = null, Func<bool> CanConfirm = null, MessageButtons buttons = MessageButtons.Auto, InteractionWindowStatus status = InteractionWindowStatus.Info, MessageDisabled messageDisabled = null, bool ownDispatcher = false) => MessageHandle.None;

		public bool ChangeMessage(MessageHandle message, string text) => true;

		public void CloseMessage(MessageHandle handle) { /* nop */ }

		public void PostToUI(Action<object> action, object state) { /* nop */ }

		public void SetActivityStatus(ActivityStatus activity) { /* nop */ }

		public void ResetActivityStatus() { /* nop */ }
	}
}
