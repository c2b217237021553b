// Stand-in for Microsoft.Xaml.Behaviors.Core.ActionCommand (Microsoft.Xaml.Behaviors.Wpf is not served):
// an ICommand that runs the given action (with or without the command parameter) and can always execute.
using System;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action action;

        private readonly Action<object> objectAction;

        public ActionCommand(Action action)
        {
            this.action = action;
        }

        public ActionCommand(Action<object> objectAction)
        {
            this.objectAction = objectAction;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (objectAction != null)
            {
                objectAction(parameter);
            }
            else
            {
                action?.Invoke();
            }
        }
    }
}
