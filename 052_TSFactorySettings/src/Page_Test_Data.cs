/*
 * Keeps a trigger source text, comments and a table of test data next to a check list. Each setter
 * calls SetField from C_Std only when the value changes.
 */
using System.Data;
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
    public class Page_Test_Data : C_Std
    {
        private string m_Trigger_Source = "";
        private string m_Comments = "";
        /// <summary>
        /// The table starts with no columns and no rows. The setter compares table references, so
        /// filling this same table in place does not reach SetField.
        /// </summary>
        private System.Data.DataTable m_Test_Data = new System.Data.DataTable();
        private C_CheckList m_CheckList = new C_CheckList();

        public string Trigger_Source
        {
            get { return m_Trigger_Source; }
            set
            {
                if (m_Trigger_Source != value)
                    SetField(ref m_Trigger_Source, value);
            }
        }
        public string Comments
        {
            get { return m_Comments; }
            set
            {
                if (m_Comments != value)
                    SetField(ref m_Comments, value);
            }
        }
        public System.Data.DataTable Test_Data
        {
            get { return m_Test_Data; }
            set
            {
                if (m_Test_Data != value)
                    SetField(ref m_Test_Data, value);
            }
        }
        public C_CheckList CheckList
        {
            get { return m_CheckList; }
            set
            {
                if (m_CheckList != value)
                    SetField(ref m_CheckList, value);
            }
        }
    }
}
