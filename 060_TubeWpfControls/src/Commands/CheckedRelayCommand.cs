using System;

namespace TubeWpfControls.Commands
{
	/// <summary>
	/// Relay command with a checked state, for toggle buttons: the state is read and written through
	/// the given getter and setter, and a change raises PropertyChanged for IsChecked.
	/// </summary>
	public class CheckedRelayCommand : RelayCommand
	{
		private readonly Action<bool> _setChecked;
		private readonly Predicate<object> _getChecked;

		public CheckedRelayCommand(object model, Action<object> execute, Predicate<object> canExecute,
			Action<bool> setChecked, Predicate<object> getChecked)
			: base(model, execute, canExecute)
		{
			_setChecked = setChecked;
			_getChecked = getChecked;
		}

		public bool IsChecked
		{
			get { return _getChecked(null); }
			set
			{
				_setChecked(value);
				OnPropertyChanged("IsChecked");
			}
		}
	}
}
