namespace TS_Factory_Settings
{
    /// <summary>
    /// Page of the record holding the free project comments.
    /// </summary>
    public class Page_Comments : C_Std
    {
        private string m_Comments = "";
        public string Comments
        {
            get { return m_Comments; }
            set
            {
                if (m_Comments != value)
                    SetField(ref m_Comments, value);
            }
        }
    }
}
