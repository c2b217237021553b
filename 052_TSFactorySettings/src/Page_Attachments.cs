/*
 * Holds two lists of attachment names. Each setter raises PropertyChanged through C_Std.SetField,
 * but only when a different list instance is assigned.
 */
using System.Collections.Generic;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Page of the record listing the electrical and mechanical attachments by name.
    /// </summary>
    public class Page_Attachments : C_Std
    {
        private List<string> m_Electrical_Attachments = new List<string>();
        private List<string> m_Mechanical_Attachments = new List<string>();

        public List<string> Electrical_Attachments
        {
            get { return m_Electrical_Attachments; }
            set
            {
                // The comparison is by reference, so adding to or clearing the current list raises
                // no PropertyChanged.
                if (m_Electrical_Attachments != value)
                    SetField(ref m_Electrical_Attachments, value);
            }
        }
        public List<string> Mechanical_Attachments
        {
            get { return m_Mechanical_Attachments; }
            set
            {
                if (m_Mechanical_Attachments != value)
                    SetField(ref m_Mechanical_Attachments, value);
            }
        }
    }
}
