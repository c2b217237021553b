using System;

namespace TubeWpfControls.Commands
{
	/// <summary>
	/// Relay command without a model: runs the action with the command parameter, enabled while the
	/// optional predicate allows it.
	/// </summary>
	public class ActionCommand : RelayCommand
	{
		public ActionCommand(Action<object> execute, Predicate<object> canExecute = null)
			: base(null, execute, canExecute)
		{
		}
	}
}
