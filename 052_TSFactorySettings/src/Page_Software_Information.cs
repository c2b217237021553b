/*
 * Keeps a software page: one text value per component or ID, plus a check list of its own. All
 * text fields start as empty strings. Each setter calls SetField from C_Std only when the new text
 * differs from the stored text.
 */
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
    public class Page_Software_Information : C_Std
    {
        private string m_TubeScan = "";
        private string m_MatrixVision = "";
        /// <summary>
        /// Held as text, so leading zeros or separators stay exactly as they were assigned.
        /// </summary>
        private string m_TeamViewer_ID = "";
        private string m_Matrox_Library = "";
        private string m_IDS = "";
        private string m_NVIDIA = "";
        private string m_VC_Redist = "";
        private string m_Net_Framework = "";
        private string m_APC = "";
        /// <summary>
        /// A fresh C_CheckList for each page; the setter can replace it with another instance.
        /// </summary>
        private C_CheckList m_CheckList = new C_CheckList();

        public string TubeScan
        {
            get { return m_TubeScan; }
            set
            {
                // The comparison is ordinal and case-sensitive, so "x" to "X" counts as a change,
                // while reassigning identical text does nothing.
                if (m_TubeScan != value)
                    SetField(ref m_TubeScan, value);
            }
        }

        public string MatrixVision
        {
            get { return m_MatrixVision; }
            set
            {
                if (m_MatrixVision != value)
                    SetField(ref m_MatrixVision, value);
            }
        }
        public string TeamViewer_ID
        {
            get { return m_TeamViewer_ID; }
            set
            {
                if (m_TeamViewer_ID != value)
                    SetField(ref m_TeamViewer_ID, value);
            }
        }
        public string VC_Redist
        {
            get { return m_VC_Redist; }
            set
            {
                if (m_VC_Redist != value)
                    SetField(ref m_VC_Redist, value);
            }
        }
        public string Net_Framework
        {
            get { return m_Net_Framework; }
            set
            {
                if (m_Net_Framework != value)
                    SetField(ref m_Net_Framework, value);
            }
        }
        public string NVIDIA
        {
            get { return m_NVIDIA; }
            set
            {
                if (m_NVIDIA != value)
                    SetField(ref m_NVIDIA, value);
            }

        }


        public string IDS
        {
            get { return m_IDS; }
            set
            {
                if (m_IDS != value)
                    SetField(ref m_IDS, value);
            }
        }


        /// <summary>
        /// An empty string marks a value that was never set; nothing in this class checks the
        /// content of any of these values.
        /// </summary>
        public string APC
        {
            get { return m_APC; }
            set
            {
                if (m_APC != value)
                    SetField(ref m_APC, value);
            }
        }
        public string Matrox_Library
        {
            get { return m_Matrox_Library; }
            set
            {
                if (m_Matrox_Library != value)
                    SetField(ref m_Matrox_Library, value);
            }
        }

        /// <summary>
        /// Replacing the check list goes through C_CheckList's !=, which compares references for a
        /// class without its own operator.
        /// </summary>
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
