using System;

namespace TubeWpfControls.Commands
{
	/// <summary>
	/// Checked relay command that also shows one of three texts: the alternate text while the
	/// alternate predicate holds, else the enabled text while the command can run, else the
	/// disabled text.
	/// </summary>
	public class CheckedTextRelayCommand : CheckedRelayCommand
	{
		private readonly Predicate<object> _isAlternate;
		private readonly string _disabledText;
		private readonly string _alternateText;
		private readonly string _enabledText;

		public CheckedTextRelayCommand(object model, Action<object> execute, Predicate<object> canExecute,
			Predicate<object> isAlternate, string disabledText, string alternateText, string enabledText,
			Action<bool> setChecked, Predicate<object> getChecked)
			: base(model, execute, canExecute, setChecked, getChecked)
		{
			_isAlternate = isAlternate;
			_disabledText = disabledText;
			_alternateText = alternateText;
			_enabledText = enabledText;
		}

		public string Text
		{
			get
			{
				if (_isAlternate(null))
				{
					return _alternateText;
				}
				return CanExecute(null) ? _enabledText : _disabledText;
			}
		}
	}
}
