using System;

namespace TubeWpfControls.Commands
{
	/// <summary>
	/// Relay command with a typed parameter: the command parameter is cast to T for the action and
	/// the optional predicate.
	/// </summary>
	public class RelayCommand<T> : RelayCommand
	{
		public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
			: base(null, p => execute((T)p), canExecute == null ? (Predicate<object>)null : p => canExecute((T)p))
		{
		}
	}
}
