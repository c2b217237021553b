using System.Collections.Generic;

namespace TubeControls
{
    /// <summary>
    /// Combo box entry holding a key and its localized display text; the box shows the text
    /// (ToString) and nqComboBox.SelectedKey gives the key.
    /// </summary>
    public class nqLocalizedDictionaryEntry<T>
    {
        public nqLocalizedDictionaryEntry(KeyValuePair<T, string> keyName)
        {
            Key = keyName.Key;
            Value = keyName.Value;
        }

        public T Key { get; private set; }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
