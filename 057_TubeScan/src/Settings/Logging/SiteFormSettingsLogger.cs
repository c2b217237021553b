/*
 * Wraps one collection item that raises PropertyChanged and forwards each change as a
 * SubscriberChanged event carrying the property name. Equality is defined by the wrapped item, so
 * a subscriber can be found from the item alone. The event-args type below adds an integer ID to
 * the property name.
 */
using System.ComponentModel;

namespace TubeScan.Settings.Logging
{
    internal class CollectionSubscriber : Subscriber
    {
        public CollectionSubscriber(INotifyPropertyChanged value) :
            base(value)
        {

        }

        protected override void ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseSubscriberChanged(sender, new SubscriberChangedEventArgs(e.PropertyName));
        }

        /// <summary>
        /// Unwraps another subscriber to its item, then requires the same runtime type and item
        /// Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as CollectionSubscriber;
            if (other != null)
                obj = other.NotifyingObject;
            if (obj == null || NotifyingObject.GetType() != obj.GetType())
                return false;
            else
                return obj.Equals(NotifyingObject);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    internal class CollectionSubscriberChangedEventArgs : SubscriberChangedEventArgs
    {
        public CollectionSubscriberChangedEventArgs(int id, string propertyName)
            : base(propertyName)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }
}
