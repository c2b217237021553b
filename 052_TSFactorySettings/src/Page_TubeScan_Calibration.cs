/*
 * Holds a calibration page in three parts. Controller, optics and lighting values are stored as
 * text. Per-mode dictionaries keyed by Base_Data.ETubeScanMode hold offsets and factors. A list of
 * C_Camera entries gives each camera its own per-mode settings. Each setter calls SetField from
 * C_Std only when the incoming value differs: for strings that is a text comparison, and for the
 * lists and dictionaries a reference comparison. All collections start empty, so a mode has a
 * value only after its key is added.
 */
using System.Collections.Generic;
using TS_Factory_Settings;

namespace TS_Factory_Settings
{
   /// <summary>
   /// One camera: fixed text such as model, serial number, firmware, lens and extension ring, plus
   /// seven dictionaries that hold one text value per scan mode.
   /// </summary>
   public class C_Camera : C_Std
    {
        /// <summary>
        /// Starts empty; none of these values is parsed or validated here.
        /// </summary>
        private string m_Model = "";
        private string m_Serial_Number = "";
        private string m_Firmware = "";
        private string m_Lense = "";
        private string m_Extension_ring = "";
        /// <summary>
        /// Keys are unique per dictionary. Calling Add for a mode that is already present throws,
        /// while the indexer replaces the value. Reading a mode that was never added through the
        /// indexer throws KeyNotFoundException, so code reading a fresh camera needs TryGetValue or
        /// ContainsKey.
        /// </summary>
        private Dictionary<Base_Data.ETubeScanMode, string> m_Stipe_Offset = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Offset = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Padding_Left = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Padding_Right = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Analog_Gain = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Digital_Gain = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Timer_Delay = new Dictionary<Base_Data.ETubeScanMode, string>();

        /// <summary>
        /// Writing a value, for example Analog_Gain[mode] = "2", changes the dictionary in place
        /// and never goes through this setter. SetField is reached only when a different dictionary
        /// object is assigned.
        /// </summary>
        public Dictionary<Base_Data.ETubeScanMode, string> Analog_Gain
        {
            get { return m_Analog_Gain; }
            set
            {
                if (m_Analog_Gain != value)
                    SetField(ref m_Analog_Gain, value);
            }
        }

        public Dictionary<Base_Data.ETubeScanMode, string> Digital_Gain
        {
            get { return m_Digital_Gain; }
            set
            {
                if (m_Digital_Gain != value)
                    SetField(ref m_Digital_Gain, value);
            }
        }

        public Dictionary<Base_Data.ETubeScanMode, string> Timer_Delay
        {
            get { return m_Timer_Delay; }
            set
            {
                if (m_Timer_Delay != value)
                    SetField(ref m_Timer_Delay, value);
            }
        }

        /// <summary>
        /// Separate from Page_TubeScan_Calibration.Global_Stripe_Offset; nothing in these classes
        /// combines the two.
        /// </summary>
        public Dictionary<Base_Data.ETubeScanMode, string> Stipe_Offset
        {
            get { return m_Stipe_Offset; }
            set
            {
                if (m_Stipe_Offset != value)
                    SetField(ref m_Stipe_Offset, value);
            }
        }
        public Dictionary<Base_Data.ETubeScanMode, string> Padding_Left
        {
            get { return m_Padding_Left; }
            set
            {
                if (m_Padding_Left != value)
                    SetField(ref m_Padding_Left, value);
            }
        }
        public Dictionary<Base_Data.ETubeScanMode, string> Padding_Right
        {
            get { return m_Padding_Right; }
            set
            {
                if (m_Padding_Right != value)
                    SetField(ref m_Padding_Right, value);
            }
        }

        /// <summary>
        /// Offset and Stipe_Offset are separate dictionaries, so a mode may be present in one and
        /// absent from the other.
        /// </summary>
        public Dictionary<Base_Data.ETubeScanMode, string> Offset
        {
            get { return m_Offset; }
            set
            {
                if (m_Offset != value)
                    SetField(ref m_Offset, value);
            }
        }
        public string Extension_ring
        {
            get { return m_Extension_ring; }
            set
            {
                if (m_Extension_ring != value)
                    SetField(ref m_Extension_ring, value);
            }
        }
        public string Lense
        {
            get { return m_Lense; }
            set
            {
                if (m_Lense != value)
                    SetField(ref m_Lense, value);
            }
        }
        public string Firmware
        {
            get { return m_Firmware; }
            set
            {
                if (m_Firmware != value)
                    SetField(ref m_Firmware, value);
            }
        }
        public string Serial_Number
        {
            get { return m_Serial_Number; }
            set
            {
                if (m_Serial_Number != value)
                    SetField(ref m_Serial_Number, value);
            }
        }
        /// <summary>
        /// Setting Model to null stores null, because null differs from the initial empty string.
        /// </summary>
        public string Model
        {
            get { return m_Model; }
            set
            {
                if (m_Model != value)
                    SetField(ref m_Model, value);
            }
        }
    }

    /// <summary>
    /// Values here exist once per page, regardless of how many entries Cameras holds; per-camera
    /// values belong in each C_Camera.
    /// </summary>
    public class Page_TubeScan_Calibration : C_Std
    {
        private string m_Sharpness_controlled_by = "";
        private string m_Controller_Firmware = "";
        private string m_Controller_Version = "";
        private string m_Encoder_Resolution = "";
        private string m_Flash_Duration = "";
        private string m_Relais_Count = "";
        /// <summary>
        /// Camera_count is text and is not derived from Cameras.Count. The two can disagree, since
        /// nothing here keeps them in step.
        /// </summary>
        private string m_Camera_count = "";
        private string m_Field_of_View = "";
        /// <summary>
        /// AOI_X and AOI_Y are separate strings with no numeric check; a value such as "1024" stays
        /// text until someone parses it.
        /// </summary>
        private string m_AOI_X = "";
        private string m_AOI_Y = "";
        private string m_SubSampling_Horizontal = "";
        private string m_SubSampling_Vertical = "";
        private string m_TubeScan_Width = "";
        /// <summary>
        /// Has_Mirror and the light fields are strings rather than booleans, so any text, including
        /// "", is accepted.
        /// </summary>
        private string m_Has_Mirror = "";
        private string m_Back_Light = "";
        private string m_Contour_Light = "";
        private string m_UV_Light = "";
        private string m_ISO_Ground = "";
        private string m_ISO_V24 = "";
        private string m_Edge_Tolerant = "";
        /// <summary>
        /// Starts with no cameras. Adding or removing cameras edits this list in place and does not
        /// pass through the Cameras setter.
        /// </summary>
        private List<C_Camera> m_Cameras = new List<C_Camera>();
        /// <summary>
        /// Each dictionary maps a scan mode to its text and starts without keys; a mode has no
        /// entry until something adds it.
        /// </summary>
        private Dictionary<Base_Data.ETubeScanMode, string> m_Global_Stripe_Offset = new Dictionary<Base_Data.ETubeScanMode, string>(); 
        /// <summary>
        /// Backs the High_Compensation_Factor property.
        /// </summary>
        private Dictionary<Base_Data.ETubeScanMode, string> m_igh_Compensation_Factor = new Dictionary<Base_Data.ETubeScanMode, string>();
        private Dictionary<Base_Data.ETubeScanMode, string> m_Encoder_Offset = new Dictionary<Base_Data.ETubeScanMode, string>();

        private C_CheckList m_CheckList = new C_CheckList();

        /// <summary>
        /// Compared by reference: the same List instance is ignored, while a new one goes to
        /// SetField even if it holds equal cameras.
        /// </summary>
        public List<C_Camera> Cameras
        {
            get { return m_Cameras; }
            set
            {
                if (m_Cameras != value)
                    SetField(ref m_Cameras, value);
            }
        }
        public Dictionary<Base_Data.ETubeScanMode, string> Global_Stripe_Offset
        {
            get { return m_Global_Stripe_Offset; }
            set
            {
                if (m_Global_Stripe_Offset != value)
                    SetField(ref m_Global_Stripe_Offset, value);
            }
        }
        public Dictionary<Base_Data.ETubeScanMode, string> Encoder_Offset
        {
            get { return m_Encoder_Offset; }
            set
            {
                if (m_Encoder_Offset != value)
                    SetField(ref m_Encoder_Offset, value);
            }
        }
        /// <summary>
        /// The getter returns the live dictionary, not a copy, so changing it alters this page
        /// directly.
        /// </summary>
        public Dictionary<Base_Data.ETubeScanMode, string> High_Compensation_Factor
        {
            get { return m_igh_Compensation_Factor; }
            set
            {
                if (m_igh_Compensation_Factor != value)
                    SetField(ref m_igh_Compensation_Factor, value);
            }
        }

        /// <summary>
        /// Plain text; the unit and format are whatever was assigned.
        /// </summary>
        public string Encoder_Resolution
        {
            get { return m_Encoder_Resolution; }
            set
            {
                if (m_Encoder_Resolution != value)
                    SetField(ref m_Encoder_Resolution, value);
            }
        }
        public string Flash_Duration
        {
            get { return m_Flash_Duration; }
            set
            {
                if (m_Flash_Duration != value)
                    SetField(ref m_Flash_Duration, value);
            }
        }
        public string Sharpness_controlled_by
        {
            // Free text like the other fields; an empty string means it was never set.
            get { return m_Sharpness_controlled_by; }
            set
            {
                if (m_Sharpness_controlled_by != value)
                    SetField(ref m_Sharpness_controlled_by, value);
            }
        }
        public string Controller_Version
        {
            get { return m_Controller_Version; }
            set
            {
                if (m_Controller_Version != value)
                    SetField(ref m_Controller_Version, value);
            }
        }
        public string Controller_Firmware
        {
            get { return m_Controller_Firmware; }
            set
            {
                if (m_Controller_Firmware != value)
                    SetField(ref m_Controller_Firmware, value);
            }
        }
        public string Relais_Count
        {
            get { return m_Relais_Count; }
            set
            {
                if (m_Relais_Count != value)
                    SetField(ref m_Relais_Count, value);
            }
        }
        /// <summary>
        /// Compared as text, so "5" and "5.0" count as different values and both would be stored.
        /// </summary>
        public string ISO_V24
        {
            get { return m_ISO_V24; }
            set
            {
                if (m_ISO_V24 != value)
                    SetField(ref m_ISO_V24, value);
            }
        }
        public string ISO_Ground
        {
            get { return m_ISO_Ground; }
            set
            {
                if (m_ISO_Ground != value)
                    SetField(ref m_ISO_Ground, value);
            }
        }


        public string Field_of_View
        {
            get { return m_Field_of_View; }
            set
            {
                if (m_Field_of_View != value)
                    SetField(ref m_Field_of_View, value);
            }
        }
        public string Edge_Tolerant
        {
            get { return m_Edge_Tolerant; }
            set
            {
                if (m_Edge_Tolerant != value)
                    SetField(ref m_Edge_Tolerant, value);
            }
        }
        /// <summary>
        /// Horizontal and vertical subsampling are independent; setting one never touches the
        /// other.
        /// </summary>
        public string SubSampling_Horizontal
        {
            get { return m_SubSampling_Horizontal; }
            set
            {
                if (m_SubSampling_Horizontal != value)
                    SetField(ref m_SubSampling_Horizontal, value);
            }
        }
        public string SubSampling_Vertical
        {
            get { return m_SubSampling_Vertical; }
            set
            {
                if (m_SubSampling_Vertical != value)
                    SetField(ref m_SubSampling_Vertical, value);
            }
        }
        public string TubeScan_Width
        {
            get { return m_TubeScan_Width; }
            set
            {
                if (m_TubeScan_Width != value)
                    SetField(ref m_TubeScan_Width, value);
            }
        }
        public string Has_Mirror
        {
            get { return m_Has_Mirror; }
            set
            {
                if (m_Has_Mirror != value)
                    SetField(ref m_Has_Mirror, value);
            }
        }
        public string Back_Light
        {
            get { return m_Back_Light; }
            set
            {
                if (m_Back_Light != value)
                    SetField(ref m_Back_Light, value);
            }
        }
        public string Contour_Light
        {
            get { return m_Contour_Light; }
            set
            {
                if (m_Contour_Light != value)
                    SetField(ref m_Contour_Light, value);
            }
        }
        public string UV_Light
        {
            get { return m_UV_Light; }
            set
            {
                if (m_UV_Light != value)
                    SetField(ref m_UV_Light, value);
            }
        }
        public string Camera_count
        {
            get { return m_Camera_count; }
            set
            {
                if (m_Camera_count != value)
                    SetField(ref m_Camera_count, value);
            }
        }
        public string AOI_X
        {
            get { return m_AOI_X; }
            set
            {
                if (m_AOI_X != value)
                    SetField(ref m_AOI_X, value);
            }
        }
        public string AOI_Y
        {
            get { return m_AOI_Y; }
            set
            {
                if (m_AOI_Y != value)
                    SetField(ref m_AOI_Y, value);
            }
        }

        /// <summary>
        /// Each calibration page creates its own check list. Assigning one taken from another page
        /// makes both pages refer to the same instance.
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
