/*
 * Defines the project's own command contract, separate from the WPF ICommand, with Execute and
 * PreliminaryExecute.
 */
namespace TubeContracts.Pattern
{
    public interface ICommand
    {
        void Execute(object parameter);

        void PreliminaryExecute(object parameter);
    }
}
