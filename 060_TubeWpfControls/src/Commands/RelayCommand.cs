/*
 * Implements ICommand from an action and an optional predicate, both receiving the command
 * parameter. Without a predicate the command can always execute, and without an action Execute
 * does nothing. CanExecuteChanged relies on CommandManager's requery, while the Enabled flag
 * reports its own changes through INotifyPropertyChanged for bindings.
 */
using System;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace TubeWpfControls.Commands
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class RelayCommand : ICommand, INotifyPropertyChanged
	{
		#region fields
		private bool _isEnabled = true;
		protected readonly object _model;
		protected readonly Action<object> _execute;
		protected readonly Predicate<object> _canExecute;
		#endregion

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1")]
		public RelayCommand(object model, Action<object> execute, Predicate<object> canExecute)
		{
			_model = model;
			_execute = execute;
			_canExecute = canExecute;

		}
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local first means a subscriber removed between the null
			// check and the call cannot cause a NullReferenceException.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

		public bool Enabled
		{
			get { return _isEnabled; }
			set
			{
				// Every set raises PropertyChanged, even when the value is the same.
				_isEnabled = value;
				OnPropertyChanged("Enabled");
			}
		}

		#region ICommand Members

		[SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
		public virtual bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
		#endregion

		#region Event Handlers
		[SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
		public virtual void Execute(object parameter)
		{
			if (_execute != null)
			{
				_execute(parameter);
			}
		}
		#endregion
	}
}
