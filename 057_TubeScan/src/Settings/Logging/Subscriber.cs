/*
 * Abstract base that subscribes ValueChanged to an object's PropertyChanged in its constructor and
 * keeps that object. Subclasses supply ValueChanged and Equals and forward changes through
 * RaiseSubscriberChanged.
 */
using System.ComponentModel;

namespace TubeScan.Settings.Logging
{
    internal abstract class Subscriber : ISubscriberChanged
    {
        /// <summary>
        /// The empty default handler means raising the event never finds it null.
        /// </summary>
        public event SubscriberChangedEventHandler SubscriberChanged = (a, b) => { };

        public Subscriber(INotifyPropertyChanged notifyPropertyChanged)
        {
            notifyPropertyChanged.PropertyChanged += ValueChanged;
            NotifyingObject = notifyPropertyChanged;
        }

        protected void RaiseSubscriberChanged(object sender, SubscriberChangedEventArgs e)
        {
            SubscriberChanged(sender, e);
        }
        protected abstract void ValueChanged(object sender, PropertyChangedEventArgs e);
        public abstract override bool Equals(object obj);

        protected INotifyPropertyChanged NotifyingObject { get; private set; }
    }
}
