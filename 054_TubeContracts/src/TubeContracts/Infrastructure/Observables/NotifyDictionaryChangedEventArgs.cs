/*
 * Describes one change to an observable dictionary. Each constructor accepts only the actions it
 * can represent and throws NotSupportedException otherwise. Add fills NewKeyValuePairs and Remove
 * fills OldKeyValuePairs with a single pair. ValueChanged fills both with the same key, holding
 * the new and the old value. Reset puts the given list of removed entries into OldKeyValuePairs.
 * Properties the chosen constructor does not set stay null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TubeContracts.Infrastructure.Observables
{
    public class NotifyDictionaryChangedEventArgs : EventArgs
    {
        // Customized NotifyDictionaryChangedEventArgs
        private NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action)
        {
            // Shared by every public constructor; it sets only Action.
            Action = action;
        }

        // dictionary item add/remove change
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, object key, object value)
            : this(action, new KeyValuePair<object, object>(key, value))
        { }

        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, KeyValuePair<object, object> item)
            : this(action)
        {
            // Wrapped in a one-element list so handlers read single changes and bulk resets the
            // same way, through IList.
            var tmp = new List<KeyValuePair<object, object>> { item };

            switch (action)
            {
                case NotifyDictionaryChangedAction.Add:
                    NewKeyValuePairs = tmp;
                    break;

                case NotifyDictionaryChangedAction.Remove:
                    OldKeyValuePairs = tmp;
                    break;

                case NotifyDictionaryChangedAction.Reset:
                default:
                    throw new NotSupportedException($@"The desired action does not match with the purpose of this data structure. You can use {NotifyDictionaryChangedAction.Add} or {NotifyDictionaryChangedAction.Remove} only.");
            }
        }

        // dictionary item value replace change
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, object key, object newValue, object oldValue)
            : this(action)
        {
            // For key A changing from 1 to 2, NewKeyValuePairs holds (A, 2) and OldKeyValuePairs
            // holds (A, 1).
            var _newItems = new List<KeyValuePair<object, object>> { new KeyValuePair<object, object>(key, newValue) };
            var _oldItems = new List<KeyValuePair<object, object>> { new KeyValuePair<object, object>(key, oldValue) };

            switch (action)
            {
                case NotifyDictionaryChangedAction.ValueChanged:
                    NewKeyValuePairs = _newItems;
                    OldKeyValuePairs = _oldItems;
                    break;

                case NotifyDictionaryChangedAction.Add:
                case NotifyDictionaryChangedAction.Reset:
                default:
                    throw new NotSupportedException($@"The desired action does not match with the purpose of this data structure. You can use {NotifyDictionaryChangedAction.ValueChanged} only.");
            }
        }

        // dictionary reset. In this case, OldKeyValuePairs holds the removed items
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, IList items)
            : this(action)
        {
            IList tmp;

            // The list is stored by reference, not copied, and its element type is whatever the
            // caller supplied.
            if (action == NotifyDictionaryChangedAction.Reset)
                tmp = items;
            else
                throw new NotSupportedException($@"The desired action does not match with the purpose of this data structure. You can use {NotifyDictionaryChangedAction.Reset} only.");

            OldKeyValuePairs = tmp;
        }
        public NotifyDictionaryChangedAction Action { get; }
        public IList NewKeyValuePairs { get; }
        public IList OldKeyValuePairs { get; }
    }
}
