/*
 * Holds a hardware page as text values, a check list and a list of attachment rows. Each setter
 * compares the incoming value with the stored one and calls SetField from C_Std only when they
 * differ. The constructor runs LoadData, so each new page starts with one HardwareAttachment per
 * E_Hardware_Type value. The attachment list already exists at that point because field
 * initializers run before the constructor body.
 */
using System;
using System.Collections.Generic;
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
    public class Page_Hardware_Information : C_Std
    {
        /// <summary>
        /// One attachment row: Type tells which hardware kind the row stands for, and the other
        /// values are free text.
        /// </summary>
        public class HardwareAttachment : C_Std
        {
            /// <summary>
            /// Starts at the enum's default, which is the member with value 0 if one exists.
            /// Assigning that same value later does not reach SetField.
            /// </summary>
            private E_Hardware_Type m_Type;
            public E_Hardware_Type Type
            {
                get { return m_Type; }
                set
                {
                    if (m_Type != value)
                        SetField(ref m_Type, value);
                }
            }
            /// <summary>
            /// Name and Serial_Number start null, and LoadData leaves them null. Because null != ""
            /// is true, setting either to an empty string still reaches SetField.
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
            private string m_Model;
            public string Model
            {
                get { return m_Model; }
                set
                {
                    if (m_Model != value)
                        SetField(ref m_Model, value);
                }
            }
            private string m_Serial_Number;
            public string Serial_Number
            {
                get { return m_Serial_Number; }
                set
                {
                    if (m_Serial_Number != value)
                        SetField(ref m_Serial_Number, value);
                }
            }
            private string m_Value;
            public string Value
            {
                get { return m_Value; }
                set
                {
                    if (m_Value != value)
                        SetField(ref m_Value, value);
                }
            }
            private string m_Nr;
            public string Nr
            {
                get { return m_Nr; }
                set
                {
                    if (m_Nr != value)
                        SetField(ref m_Nr, value);
                }
            }
        }
        /// <summary>
        /// Rebuilds PC_Hardware_Attachments from scratch by clearing it and then adding one row per
        /// value from Enum.GetValues, in that method's order, which sorts by underlying value. For
        /// an enum with three members of distinct values, the list ends with exactly three rows,
        /// whatever it held before.
        /// </summary>
        private void LoadData()
        {
            // Without the clear, a second call would append another full set of rows after the
            // existing ones.
            PC_Hardware_Attachments.Clear();
            foreach (E_Hardware_Type type in Enum.GetValues(typeof(E_Hardware_Type)))
            {
                HardwareAttachment att = new HardwareAttachment();
                att.Type = type;
                // Nr, Model and Value go from null to "", so these three setters do call SetField
                // here.
                att.Nr= "";
                att.Model = "";
                att.Value = "";
                PC_Hardware_Attachments.Add(att);
            }
        }

        /// <summary>
        /// Each page instance creates its own check list here.
        /// </summary>
        private C_CheckList m_CheckList = new C_CheckList();
        /// <summary>
        /// LoadData changes this list in place through the getter rather than replacing it.
        /// </summary>
        private List<HardwareAttachment> m_PC_Hardware_Attachments = new List<HardwareAttachment>();

        /// <summary>
        /// All of these text fields start as empty strings, so a fresh page returns "" rather than
        /// null until something assigns null.
        /// </summary>
        private string m_PC_Model = "";
        private string m_Service_Tag = "";
        private string m_CPU = "";
        private string m_P_Nr = "";
        private string m_HDD = "";
        private string m_RAM = "";
        private string m_Graphics = "";
        private string m_Additional = "";
        private string m_Windows_Version = "";
        private string m_Computer_Name = "";
        private string m_Computer_Description = "";
        private string m_BIOS_Version = "";
        private string m_BIOS_Settings = "";

        /// <summary>
        /// Every construction builds the attachment rows, so they exist before anything reads
        /// PC_Hardware_Attachments.
        /// </summary>
        public Page_Hardware_Information()
        {
            LoadData();
        }

        public string PC_Model
        {
            get { return m_PC_Model; }
            set
            {
                // String != compares contents ordinally, so a change of case counts as a new
                // value, while identical text is ignored.
                if (m_PC_Model != value)
                    SetField(ref m_PC_Model, value);
            }
        }
        public string Service_Tag
        {
            get { return m_Service_Tag; }
            set
            {
                if (m_Service_Tag != value)
                    SetField(ref m_Service_Tag, value);
            }
        }
        public string CPU
        {
            get { return m_CPU; }
            set
            {
                if (m_CPU != value)
                    SetField(ref m_CPU, value);
            }
        }
        public string P_Nr
        {
            get { return m_P_Nr; }
            set
            {
                if (m_P_Nr != value)
                    SetField(ref m_P_Nr, value);
            }
        }
        public string HDD
        {
            get { return m_HDD; }
            set
            {
                if (m_HDD != value)
                    SetField(ref m_HDD, value);
            }
        }
        public string RAM
        {
            get { return m_RAM; }
            set
            {
                if (m_RAM != value)
                    SetField(ref m_RAM, value);
            }
        }


        public string Additional
        {
            get { return m_Additional; }
            set
            {
                if (m_Additional != value)
                    SetField(ref m_Additional, value);
            }
        }
        public string Graphics
        {
            get { return m_Graphics; }
            set
            {
                if (m_Graphics != value)
                    SetField(ref m_Graphics, value);
            }
        }

        public string Windows_Version
        {
            get { return m_Windows_Version; }
            set
            {
                if (m_Windows_Version != value)
                    SetField(ref m_Windows_Version, value);
            }
        }

        public string Computer_Name
        {
            get { return m_Computer_Name; }
            set
            {
                if (m_Computer_Name != value)
                    SetField(ref m_Computer_Name, value);
            }
        }

        public string Computer_Description
        {
            get { return m_Computer_Description; }
            set
            {
                if (m_Computer_Description != value)
                    SetField(ref m_Computer_Description, value);
            }
        }

        public string BIOS_Version
        {
            get { return m_BIOS_Version; }
            set
            {
                if (m_BIOS_Version != value)
                    SetField(ref m_BIOS_Version, value);
            }
        }
        public string BIOS_Settings
        {
            get { return m_BIOS_Settings; }
            set
            {
                if (m_BIOS_Settings != value)
                    SetField(ref m_BIOS_Settings, value);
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

        /// <summary>
        /// The setter compares references. Handing back the same list instance after changing its
        /// contents skips SetField; only a different list instance gets through.
        /// </summary>
        public List<HardwareAttachment> PC_Hardware_Attachments
        {
            get { return m_PC_Hardware_Attachments; }
            set
            {
                if (m_PC_Hardware_Attachments != value)
                    SetField(ref m_PC_Hardware_Attachments, value);
            }
        }
    }
}
