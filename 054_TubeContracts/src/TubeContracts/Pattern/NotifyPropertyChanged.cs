/*
 * Base for property change notification. SetProperty writes the backing field, runs an optional
 * callback, then raises PropertyChanged under the caller's member name; an unchanged value skips
 * all three steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TubeContracts.Pattern
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // The default equality comparer handles null and avoids boxing value types; returning
            // false tells the caller that nothing changed.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }
            backingStore = value;
            if (onChanged != null)
            {
                // Runs before the notification, so listeners already see the callback's effects.
                onChanged();
            }

            NotifyPropertyChange(propertyName);
            return true;
        }
        /// <summary>
        /// The empty delegate lets the event be raised without a null check, even with no
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChange(PropertyChangedEventArgs e)
        {
            PropertyChanged(this, e);
        }
        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
