/*
 * Each of the four properties raises PropertyChanged through SetField only when it is assigned a
 * value different from the current one. The three check lists start as empty instances.
 */
namespace TS_Factory_Settings
{
    /// <summary>
    /// Page of the record for the final check: who controlled the system, the tested attachments
    /// and licences, and the check list.
    /// </summary>
    public class Page_Final_Check : C_Std
    {
        private string m_TubeScan_controlled_by = "";
        private C_CheckList m_Attachments_Tested = new C_CheckList();
        private C_CheckList m_Licenses_Tested = new C_CheckList();
        private C_CheckList m_CheckList = new C_CheckList();

        public string TubeScan_controlled_by
        {
            get { return m_TubeScan_controlled_by; }
            set
            {
                // String != compares by value, so assigning the same text again raises no event.
                if (m_TubeScan_controlled_by != value)
                    SetField(ref m_TubeScan_controlled_by, value);
            }
        }
        public C_CheckList Attachments_Tested
        {
            get { return m_Attachments_Tested; }
            set
            {
                // The comparison is by reference. Changes made inside the existing C_CheckList are
                // not reported by this page; only that list's own Items setter raises an event.
                if (m_Attachments_Tested != value)
                    SetField(ref m_Attachments_Tested, value);
            }
        }
        public C_CheckList Licenses_Tested
        {
            get { return m_Licenses_Tested; }
            set
            {
                if (m_Licenses_Tested != value)
                    SetField(ref m_Licenses_Tested, value);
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
