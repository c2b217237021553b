/*
 * Provides a borderless, fixed-size base window that raises its own property change notifications.
 * Derived windows store state through SetProperty, which raises PropertyChanged only on a real
 * change. They bind a drag gesture to CommandDragMove so the window can still be moved without a
 * title bar.
 */
namespace TubeWpfControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;

    using Microsoft.Xaml.Behaviors.Core;

    public class CleanBSTWindow : Window, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Starts with an empty handler so raising the event never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        #region Constructors and Destructors

        public CleanBSTWindow()
        {
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            // The command ignores its parameter. DragMove only works while the left mouse button
            // is held, so bind the command to a mouse-down gesture.
            this.CommandDragMove = new ActionCommand(p => this.StartDragMove());
        }

        #endregion

        #region Public Properties

        public ActionCommand CommandDragMove { get; }
        #endregion

        #region Methods

        private void StartDragMove()
        {
            this.DragMove();
        }

        protected bool SetProperty<T>(
            ref T backingStore,
            T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            // The callback runs after the new value is stored but before listeners hear of the
            // change.
            onChanged?.Invoke();
            this.NotifyPropertyChange(propertyName);
            return true;
        }

        public void NotifyPropertyChange(PropertyChangedEventArgs e)
        {
            this.PropertyChanged(this, e);
        }

        public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
