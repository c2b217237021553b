/*
 * An observable collection that can be grown or shrunk to a given count, filling new slots with a
 * stored default value. Every add, remove and overwrite raises the normal change notification.
 */
using System;
using System.Collections.ObjectModel;

namespace TubeSystem.Objects.RollMap
{
    [Serializable]
    public class ResizableCollection<T> : ObservableCollection<T>
    {
        private T m_DefaultValue;

        public ResizableCollection(T defaultValue)
        {
            m_DefaultValue = defaultValue;
        }

        [Obsolete("Only used for serialization! Use CTOR with default value instead")]
        public ResizableCollection()
        {
        }

        public void Resize(int newItemCount, bool reset = false)
        {
            var oldItemCount = Count;
            if (Count > newItemCount) // remove rest
            {
                // Removing from the end backwards keeps the indices of the remaining items stable.
                for (int i = oldItemCount - 1; i >= newItemCount; i--)
                {
                    RemoveAt(i);
                }
            }
            else if (oldItemCount < newItemCount) // add new
            {
                for (int i = oldItemCount; i < newItemCount; i++)
                {
                    Add(m_DefaultValue);
                }
            }

            // Reset overwrites every slot, kept ones included; e.g. three items resized to 5 with
            // reset gives five defaults.
            if (reset)
            {
                for (int i = 0, n = Count; i < n; i++)
                {
                    this[i] = m_DefaultValue;
                }
            }
        }
        
        public void AssignFrom(ResizableCollection<T> other)
        {
            Clear();
            for (int i = 0, n = other.Count; i < n; i++)
            {
                Add(other[i]);
            }

            // Items are added one by one, so reference-type items are shared with other. The
            // default value is taken over too.
            m_DefaultValue = other.m_DefaultValue;
        }
    }
}
