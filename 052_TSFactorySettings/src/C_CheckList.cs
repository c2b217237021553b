using System.Collections.Generic;

namespace TS_Factory_Settings
{
    /// <summary>
    /// The check boxes of one page of the acceptance record, by caption and state.
    /// </summary>
    public class C_CheckList : C_Std
    {
        public class Item
        {
            public string Name { get; set; }
            public bool Checked { get; set; }
        }

        private List<Item> m_Items = new List<Item>();
        public List<Item> Items
        {
            get { return m_Items; }
            set
            {
                if (m_Items != value)
                    SetField(ref m_Items, value);
            }
        }
    }
}
