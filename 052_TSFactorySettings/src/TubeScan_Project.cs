/*
 * Holds one project: header values such as order and serial number, plus one instance of each page
 * object, all built when the project is constructed. Export turns the whole object into indented
 * JSON through Newtonsoft.Json. It writes the result to a file named after Serial_Number in the
 * chosen folder and asks through a message box before replacing an existing file. Messages use WPF
 * on Win32NT platforms and WinForms elsewhere. Each property setter calls SetField from C_Std only
 * when the value changes.
 */
using Newtonsoft.Json;


using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.IO;
using Newtonsoft.Json.Converters;


namespace TS_Factory_Settings
{
    public class TubeScan_Project : C_Std
    {
        /// <summary>
        /// Each name becomes the file extension through ToString, so renaming a member changes the
        /// extension of exported files.
        /// </summary>
        public enum ExportType
        {
            json,
            csv,
            xml
        }
        private string JsonToCsv(string jsonContent, string delimiter)
        {
            string result = "";
            CsvHelper.Configuration.CsvConfiguration config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture);
            config.Delimiter = delimiter;
            
            return result;
        }
        /// <summary>
        /// Get the Settings as JSON object
        /// </summary>
        /// <returns></returns>
        private string ProjectToJSON()
        {
            // Public properties and public fields of this object and its pages are serialized,
            // which includes Creation_Date; private backing fields are not. TypeNameHandling.None
            // keeps type names out of the output. StringEnumConverter writes enums by member name
            // instead of number, so a reader must map names back.
            JsonSerializerSettings jsonsetttings = new JsonSerializerSettings();
            jsonsetttings.Formatting = Formatting.Indented;
            jsonsetttings.TypeNameHandling = TypeNameHandling.None;
            jsonsetttings.Converters.Add(new StringEnumConverter());
            // Serializing walks every nested page, including hardware attachment rows and camera
            // dictionaries, so the output grows with their contents.
            string json = JsonConvert.SerializeObject(this, jsonsetttings);

            if (json != null)
            {
                return json;
            }
            else
                return null;
        }

        /// <summary>
        /// A public field rather than a property, so it bypasses SetField. Within this class it is
        /// set only by the constructor and Change_CreationDate.
        /// </summary>
        public string Creation_Date = "";

        /// <summary>
        /// Backs Order_Number.
        /// </summary>
        private string m_Project_Number = "";
        private string m_ASO = "";
        private string m_APO = "";
        private string m_Customer = "";
        private string m_Serial_Number = "";
        private string m_Country = "";
        private string m_TubeScan_Type = "";
        private string m_Resolution = "";
        private string m_Project_Editor = "";
        private string m_Project_PDF_Order = "";
        /// <summary>
        /// Every page is created here, so a new project already has all pages. The hardware page
        /// also has its attachment rows from its own constructor.
        /// </summary>
        private Page_Hardware_Information m_Hardware_Information = new Page_Hardware_Information();
        private Page_Software_Information m_Software_Information = new Page_Software_Information();
        private Page_Licenses m_Licenses = new Page_Licenses();
        private Page_TubeScan_Calibration m_TubeScan_Calibration = new Page_TubeScan_Calibration();
        private Page_Attachments m_Attachments = new Page_Attachments();
        private Page_Comments m_Comments = new Page_Comments();
        private Page_System_Visual_Control m_System_Visual_Control = new Page_System_Visual_Control();
        private Page_Test_Data m_Test_Data = new Page_Test_Data();
        private Page_Final_Check m_Final_Check = new Page_Final_Check();

        /// <summary>
        /// Stamps the project with the local date at construction; Change_CreationDate can replace
        /// it later.
        /// </summary>
        public TubeScan_Project()
        {
            Change_CreationDate(DateTime.Now);
        }

        /// <summary>
        /// Only the date part is kept, formatted with the current culture's short date pattern. The
        /// time of day is lost, and the same day is written differently on machines with different
        /// culture settings.
        /// </summary>
        public void Change_CreationDate(DateTime dt)
        {
            Creation_Date = dt.ToShortDateString();
        }

        #region Project Properties

        public string Order_Number
        {
            get { return m_Project_Number; }
            set
            {
                if (m_Project_Number != value)
                    SetField(ref m_Project_Number, value);
            }
        }
        public string ASO
        {
            get { return m_ASO; }
            set
            {
                if (m_ASO != value)
                    SetField(ref m_ASO, value);
            }
        }
        public string APO
        {
            get { return m_APO; }
            set
            {
                if (m_APO != value)
                    SetField(ref m_APO, value);
            }
        }
        public string Customer
        {
            get
            {
                return m_Customer;
            }
            set
            {
                if (m_Customer != value)
                    SetField(ref m_Customer, value);
            }
        }

        public string Serial_Number
        {
            get
            {
                return m_Serial_Number;
            }
            set
            {
                if (m_Serial_Number != value)
                    SetField(ref m_Serial_Number, value);
            }
        }
        public string Country
        {
            get
            {
                return m_Country;
            }
            set
            {
                if (m_Country != value)
                    SetField(ref m_Country, value);
            }
        }
        public string TubeScan_Type
        {
            get
            {
                return m_TubeScan_Type;
            }
            set
            {
                if (m_TubeScan_Type != value)
                    SetField(ref m_TubeScan_Type, value);
            }
        }
        public string Resolution
        {
            get
            {
                return m_Resolution;
            }
            set
            {
                if (m_Resolution != value)
                    SetField(ref m_Resolution, value);
            }
        }
        public string Project_Editor
        {
            get
            {
                return m_Project_Editor;
            }
            set
            {
                if (m_Project_Editor != value)
                    SetField(ref m_Project_Editor, value);
            }
        }
        public string Project_PDF_Order
        {
            get
            {
                return m_Project_PDF_Order;
            }
            set
            {
                if (m_Project_PDF_Order != value)
                    SetField(ref m_Project_PDF_Order, value);
            }
        }

        /// <summary>
        /// Page setters compare with !=, so assigning the page that is already held does nothing.
        /// </summary>
        public Page_Hardware_Information Hardware_Information
        {
            get
            {
                return m_Hardware_Information;
            }
            set
            {
                if (m_Hardware_Information != value)
                    SetField(ref m_Hardware_Information, value);
            }
        }
        public Page_Software_Information Software_Information
        {
            get
            {
                return m_Software_Information;
            }
            set
            {
                if (m_Software_Information != value)
                    SetField(ref m_Software_Information, value);
            }
        }
        public Page_Licenses Licenses
        {
            get
            {
                return m_Licenses;
            }
            set
            {
                if (m_Licenses != value)
                    SetField(ref m_Licenses, value);
            }
        }
        public Page_Comments Comments
        {
            get
            {
                return m_Comments;
            }
            set
            {
                if (m_Comments != value)
                    SetField(ref m_Comments, value);
            }
        }
        public Page_Attachments Attachments
        {
            get
            {
                return m_Attachments;
            }
            set
            {
                if (m_Attachments != value)
                    SetField(ref m_Attachments, value);
            }
        }


        public Page_System_Visual_Control System_Visual_Control
        {
            get
            {
                return m_System_Visual_Control;
            }
            set
            {
                if (m_System_Visual_Control != value)
                    SetField(ref m_System_Visual_Control, value);
            }
        }
        public Page_Test_Data Test_Data
        {
            get
            {
                return m_Test_Data;
            }
            set
            {
                if (m_Test_Data != value)
                    SetField(ref m_Test_Data, value);
            }
        }
        public Page_Final_Check Final_Check
        {
            get
            {
                return m_Final_Check;
            }
            set
            {
                if (m_Final_Check != value)
                    SetField(ref m_Final_Check, value);
            }
        }
        public Page_TubeScan_Calibration TubeScan_Calibration
        {
            get
            {
                return m_TubeScan_Calibration;
            }
            set
            {
                if (m_TubeScan_Calibration != value)
                    SetField(ref m_TubeScan_Calibration, value);
            }
        }
        #endregion
        /// <summary>
        /// Export to currently to csv and json format
        /// </summary>
        /// <param name="saveLocation"></param>
        /// <param name="fileType"></param>
        public void Export(string saveLocation, ExportType fileType)
        {
            // Returns without any message when saveLocation is null or whitespace. Otherwise the
            // target is saveLocation joined with Serial_Number, a dot and the type name: a folder
            // "Export", serial "A1" and json give "Export\A1.json" on Windows.
            string data = string.Empty;
            if (!string.IsNullOrWhiteSpace(saveLocation))
            {

                // Checked before anything is serialized, so a project without a serial number
                // never produces a file.
                if (!string.IsNullOrWhiteSpace(Serial_Number))
                {
                    string sn = Serial_Number + "." + fileType.ToString();
                    saveLocation = Path.Combine(saveLocation, sn);
                }
                else
                {
                    ShowMessage("Enter Serial number first");
                    return;
                }
                //Überschreiben?
                if (System.IO.File.Exists(saveLocation))
                {
                    // The existing file is replaced below only when there is new content.
                    if (!ShowMessage("File already exists! Replace it?", true))
                    {
                        // Choosing No leaves the existing file untouched.
                        ShowMessage("Export canceled"); 
                        return;
                    }
                }

                // A type with no case here leaves data empty, so the write below is skipped
                // without a message.
                switch (fileType)
                {
                    case ExportType.json:
                        data = ProjectToJSON(); 
                        break;
                    case ExportType.csv:
                        data = JsonToCsv(ProjectToJSON(), ";");
                        break;
                    default:
                        break;
                }

                // Null or empty data skips both the delete and the write. Exceptions from Delete
                // or WriteAllText, such as a folder that does not exist or denied access, are not
                // caught here and reach the caller.
                if (!string.IsNullOrEmpty(data))
                {
                    // A confirmed old file is deleted only now; WriteAllText uses UTF-8 without a BOM.
                    System.IO.File.Delete(saveLocation);
                    System.IO.File.WriteAllText(saveLocation, data);
                    // The success message shows the full target path.
                    ShowMessage("Data was exported to:\n " + saveLocation);

                }

            }
        }//End of Export

        /// <summary>
        /// The WPF message box on Windows; Mono has no WPF, so there the WinForms one is shown.
        /// True when Yes was chosen.
        /// </summary>
        private static bool ShowMessage(string text, bool yesNo = false)
        {
            // Any Win32NT platform takes the WPF path; every other PlatformID uses WinForms.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return ShowWpfMessage(text, yesNo);
            // The result is compared with Yes, so an OK-only box always returns false. Calls that
            // pass no yesNo ignore the return value.
            return System.Windows.Forms.MessageBox.Show(text, "", yesNo ? System.Windows.Forms.MessageBoxButtons.YesNo : System.Windows.Forms.MessageBoxButtons.OK) == System.Windows.Forms.DialogResult.Yes;
        }

        private static bool ShowWpfMessage(string text, bool yesNo)
        {
            // The WPF MessageBox types are referenced only in this method, so the non-Windows path
            // in ShowMessage never calls into them. The Yes comparison matches the WinForms
            // branch.
            return MessageBox.Show(text, "", yesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK) == MessageBoxResult.Yes;
        }
    }//End of Project
}//End of NameSpace
