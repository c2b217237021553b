/*
 * Holds one text value, Visual_control_by, which starts empty, and a check list of its own. Both
 * setters call SetField from C_Std only on a change.
 */
using System;
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
    public class Page_System_Visual_Control : C_Std
    {
        private String m_Visual_control_by = "";
        public String Visual_control_by
        {
            get { return m_Visual_control_by; }
            set
            {
                if (m_Visual_control_by != value)
                    SetField(ref m_Visual_control_by, value);
            }
        }

        private C_CheckList m_CheckList = new C_CheckList();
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
