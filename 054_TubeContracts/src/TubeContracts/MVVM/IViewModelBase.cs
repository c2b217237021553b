/*
 * Defines the base view model with RequestClose, Title and Topmost. Its Ok and Cancel use
 * System.Windows.Input.ICommand, not Pattern.ICommand.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TubeContracts.MVVM
{
    public interface IViewModelBase : INotifyPropertyChanged , IHideChildWindows
    {
        event Action RequestClose;

        string Title { get; }

        bool Topmost { get; }

        ICommand Ok { get; }

        ICommand Cancel { get; }
    }
}
