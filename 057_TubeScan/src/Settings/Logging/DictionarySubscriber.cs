/*
 * Wraps an INotifyPropertyChanged value under a dictionary key and re-raises its property changes
 * with that key attached, so a listener can tell which entry changed. Subscribers are matched by
 * key.
 */
using System.ComponentModel;


namespace TubeScan.Settings.Logging
{
    internal class DictionarySubscriber : Subscriber
    {
        private object m_Key;

        public DictionarySubscriber(object key, INotifyPropertyChanged value) :
            base(value)
        {
            m_Key = key;
        }

        protected override void ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseSubscriberChanged(sender, new DictionarySubscriberChangedEventArgs(m_Key, e.PropertyName));
        }

        /// <summary>
        /// Accepts either another subscriber or a raw key; keys of different runtime types never
        /// match, so int 5 and long 5 compare unequal.
        /// </summary>
        public override bool Equals(object key)
        {
            if (key is DictionarySubscriber other)
                key = other.m_Key;
            if (key == null || m_Key.GetType() != key.GetType())
                return false;
            else
                return key.Equals(m_Key);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    internal class DictionarySubscriberChangedEventArgs : SubscriberChangedEventArgs
    {
        public DictionarySubscriberChangedEventArgs(object key, string propertyName)
            : base(propertyName)
        {
            Key = key;
        }

        public object Key { get; private set; }
    }
}
