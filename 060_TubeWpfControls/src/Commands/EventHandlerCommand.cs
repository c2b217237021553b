/*
 * Adapts one EventHandler<object> to WPF's ICommand: Execute calls it with the command as sender
 * and the command parameter as argument, and CanExecute always returns true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace TubeWpfControls.Commands
{
	public class EventHandlerCommand : ICommand
	{
		private event EventHandler<object> _execute;

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2"), SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1")]
		public EventHandlerCommand(EventHandler<object> exec)
		{
			// A null handler is refused at construction with ArgumentNullException.
			if (exec == null)
				throw new ArgumentNullException();

			_execute = exec;
			}

		public bool CanExecute(object parameter)
		{
			return true;
			}

		[SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate"), SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public void Execute(object parameter)
		{
			if (_execute != null)
			{
				_execute(this, parameter);
			}
				}
		/// <summary>
		/// Subscribers are handed to CommandManager.RequerySuggested, so WPF's global requery
		/// raises this event.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
