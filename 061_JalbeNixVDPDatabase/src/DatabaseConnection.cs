/*
 * Holds the editable settings of one VDP code database connection and raises PropertyChanged,
 * named after the calling property, whenever a setter actually changes a value. Some setters
 * normalise their input first: a null alias becomes empty, a null delimiter becomes a semicolon
 * and a longer delimiter is cut to its first character. MustExist is derived from DatabaseFile, so
 * a file change between blank and non-blank raises a second notification for MustExist.
 * GetRegisteredInstance offers the object to the VDP database service from the service registry
 * and returns either this object or the connection that service gives back for the same alias.
 */
using AuxiliaryFunctions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection.Features;
using TubeContracts.Infrastructure;

namespace JalbeNix.VDPDatabase
{
    public class DatabaseConnection : IDatabaseZoneSetting, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler so NotifyPropertyChange can raise the event without
        /// checking for null subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s,e)=>{};
        private bool m_EvaluatePerZone;
        private bool m_IgnoreIgnoreCode;

        public const string DEFAULT_ALIAS = "Alias";

        private string m_DataColumn =  string.Empty;
        private string m_DatabaseFile = string.Empty;
        private string m_DatabaseAlias = string.Empty;
        private string m_Delimiter = string.Empty;
        private int m_MaxOccurences = 1;
        /// <summary>
        /// Default escape is a double quote; RepeatDatabase.LoadFile uses only the first character
        /// of this string.
        /// </summary>
        private string m_Escape = "\"";
        private DatabaseLoad m_LoadOn = DatabaseLoad.ProductionStart;

        private string m_OutputDirectory = string.Empty;
        private string m_IgnoreCode = string.Empty;

        public DatabaseConnection()
        {
        }

        /// <summary>
        /// Returns null when no VDPDatabaseService is registered; when the service's Add rejects
        /// this object, the caller gets the connection the service returns for DatabaseAlias
        /// instead, so callers should use the return value rather than keep this instance.
        /// </summary>
        public IDatabaseZoneSetting GetRegisteredInstance()
        {
            if (DatabaseManager != null)
            {
                if (DatabaseManager.Add(this))
                {
                    return this;
                }
                else
                {
                    return DatabaseManager.GetConnection(DatabaseAlias);
                }
            }
            return null;
        }

        public string DatabaseAlias 
        { 
            get
            {
                return m_DatabaseAlias;
            }
            set
            {
                // Null is stored as an empty string, so the alias is never null.
                if(value == null)
                {
                    value = string.Empty;
                }
                if(value != m_DatabaseAlias)
                {
                    m_DatabaseAlias = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string DatabaseFile 
        { 
            get
            {
                return m_DatabaseFile;
            }
            set
            {
                if(value != m_DatabaseFile)
                {
                    // Computed before the field changes, because MustExist only flips between
                    // blank and non-blank: "" to "codes.csv" raises DatabaseFile and MustExist,
                    // while "a.csv" to "b.csv" raises only DatabaseFile.
                    bool notifyPropertyChangedMustExist = string.IsNullOrWhiteSpace(value) != string.IsNullOrWhiteSpace(m_DatabaseFile);
                    m_DatabaseFile = value;
                    NotifyPropertyChange();
                    if(notifyPropertyChangedMustExist)
                    {
                        NotifyPropertyChange(nameof(MustExist));
                    }
                }
            }
        }

        public string OutputDirectory
        {
            get
            {
                return m_OutputDirectory;
            }
            set
            {
                if(value != m_OutputDirectory)
                {
                    m_OutputDirectory = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string DataColumn
        {
            get
            {
                return m_DataColumn;
            }
            set
            {
                if(value != m_DataColumn)
                {
                    m_DataColumn = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string Escape
        {
            get
            {
                return m_Escape;
            }
            set
            {
                if(value != m_Escape)
                {
                    m_Escape = value;
                    NotifyPropertyChange();
                }
            }
        }

        public DatabaseLoad LoadOn
        {
            get
            {
                return m_LoadOn;
            }
            set
            {
                if(value != m_LoadOn)
                {
                    m_LoadOn = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string Delimiter
        {
            get
            {
                return m_Delimiter;
            }
            set
            {
                // Null falls back to a semicolon; an empty string is kept as it is.
                if (value == null)
                {
                    value = ";";
                }
                // Only one character is kept, e.g. ";," becomes ";", and the comparison below runs
                // after trimming, so setting a string with the same first character raises
                // nothing.
                if (value.Length > 1)
                {
                    value = value.Substring(0, 1);
                }
                if (value != m_Delimiter)
                {
                    m_Delimiter = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool IgnoreIgnoreCode 
        { 
            get
            {
                return m_IgnoreIgnoreCode;
            }
            set
            {
                if(value != m_IgnoreIgnoreCode)
                {
                    m_IgnoreIgnoreCode = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string IgnoreCode
        {
            get
            {
                return m_IgnoreCode;
            }
            set
            {
                if (value != m_IgnoreCode)
                {
                    m_IgnoreCode = value;
                    NotifyPropertyChange();
                }
            }
        }

        public int MaxOccurences
        {
            get
            {
                return m_MaxOccurences;
            }
            set
            {
                if (value != m_MaxOccurences)
                {
                    m_MaxOccurences = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool MustExist
        {
            get
            {
                return !string.IsNullOrWhiteSpace(m_DatabaseFile);
            }
        }

        /// <summary>
        /// Backed by m_EvaluatePerZone; RepeatDatabase mirrors this value and, when it is true,
        /// checks every zone's code against one shared value instead of per zone.
        /// </summary>
        public bool AllZonesEqual
        {
            get
            {
                return m_EvaluatePerZone;
            }
            set
            {
                if( value != m_EvaluatePerZone)
                {
                    m_EvaluatePerZone = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, which
        /// RepeatDatabase.OnSettingsChanged matches against nameof of the properties it mirrors.
        /// </summary>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares public instance properties through the reflection helper; an object of any
        /// other type is passed on as null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Reflection.PublicInstancePropertiesEqual(this, obj as DatabaseConnection);
        }

        /// <summary>
        /// Looked up on each access; the as-cast yields null when the registered service is not a
        /// VDPDatabaseService, which GetRegisteredInstance checks for.
        /// </summary>
        private static VDPDatabaseService DatabaseManager =>
            ServiceRegistry.ServiceExtensions.Services[ServiceType.VDPDatabase] as VDPDatabaseService;
    }
}
