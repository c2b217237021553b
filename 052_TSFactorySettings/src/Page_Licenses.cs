/*
 * Stores one text field of license IDs and a list of installed licenses, each a name with a
 * validity text. Every setter calls SetField from C_Std only on a change.
 */
using System.Collections.Generic;
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
    public class C_License : C_Std
    {
        /// <summary>
        /// Unlike the page's fields, Name and Validity start null until they are assigned.
        /// </summary>
        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                    SetField(ref m_Name, value);
            }
        }
        private string m_Validity;
        public string Validity
        {
            get { return m_Validity; }
            set
            {
                if (m_Validity != value)
                    SetField(ref m_Validity, value);
            }
        }
    }
    public class Page_Licenses : C_Std
    {
        private string m_LicenseIDs = "";
        private List<C_License> m_Installed_Licenses = new List<C_License>();

        public string LicenseIDs
        {
            get { return m_LicenseIDs; }
            set
            {
                if (m_LicenseIDs != value)
                    SetField(ref m_LicenseIDs, value);
            }
        }
        /// <summary>
        /// The list starts empty. Swapping it is checked by reference, so editing it in place skips
        /// SetField.
        /// </summary>
        public List<C_License> Installed_Licenses
        {
            get { return m_Installed_Licenses; }
            set
            {
                if (m_Installed_Licenses != value)
                    SetField(ref m_Installed_Licenses, value);
            }
        }
    }
}
