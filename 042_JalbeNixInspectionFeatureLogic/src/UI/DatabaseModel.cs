using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CsvHelper;
using CsvHelper.Configuration;
using JalbeNix.VDPDatabase;
using TubeContracts.Inspection.Features;
using JalbeNix.ServiceRegistry;
using System;
using System.IO;
using TubeContracts.Infrastructure;
using TubeWpfControls.Commands;
using System.Windows.Forms;
using System.Globalization;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Model class that wraps a variable data zone with its database connection
    /// </summary>
    internal class DatabaseModel : IDatabaseZoneSetting, INotifyPropertyChanged
    {
        /// <summary>
        /// default alias
        /// </summary>
        public const string DEFAULT_ALIAS = "Alias";

        /// <summary>
        /// Possible targets paths that can be selected
        /// </summary>
        private ObservableCollection<string> m_DatabaseAliases = new ObservableCollection<string>();

        /// <summary>
        /// Possible headers to select from
        /// </summary>
        private ObservableCollection<string> m_DataColumns = new ObservableCollection<string>();

        /// <summary>
        /// instance of the zone data
        /// </summary>
        private System.WeakReference<IVariableDataZoneData> m_Zone;

        /// <summary>
        /// weak reference memory still get's corrupted without it
        /// </summary>
        private System.WeakReference<IDatabaseZoneSetting> m_Model;

        /// <summary>
        /// Command for opening a CSV.
        /// </summary>
        public ActionCommand OpenCSVCommand { get; private set; }

        /// <summary>
        /// Command for opening an output folder.
        /// </summary>
        public ActionCommand OpenOutputFolderCommand { get; private set; }

        /// <summary>
        /// provide the property change implementation so that changes also can be forwarded to cpp
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Holds the zone and its setting only through weak references, so every accessor below
        /// falls back to a default once the setting has been collected. The blank ignore code is
        /// seeded from the detected data before the wrappers and handlers are set up.
        /// </summary>
        public DatabaseModel(IVariableDataZoneData model)
        {
            IDatabaseZoneSetting settings = model.DatabaseConnection;
            string code = model.DetectedData;

            // workaround for older postgres which did not allow it to be empty
            if (string.IsNullOrWhiteSpace(settings.IgnoreCode))
            {
                // The detected code becomes the ignore code only when none is set, so a configured
                // value is never overwritten here.
                settings.IgnoreCode = code;
            }

            m_Zone = new WeakReference<IVariableDataZoneData>(model);
            m_Model = new WeakReference<IDatabaseZoneSetting>(settings);
            // A weak event subscription keeps the setting from holding this model alive; it must
            // be moved along with m_Model whenever the alias switches to another setting.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(settings, nameof(INotifyPropertyChanged.PropertyChanged), OnModelChanged);

            OpenCSVCommand = new ActionCommand(p => ShowBrowser());
            OpenOutputFolderCommand = new ActionCommand(p => ShowDirectoryBrowser());

            // Headers are read before aliases, and both run before any UI binding sees the lists.
            UpdateFileHeaders();
            UpdateAliases();
        }

        /// <summary>
        /// forwards events from the setting to own property change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // Aliases or headers are refreshed before the change is forwarded, so listeners read
            // updated lists when the event arrives.
            switch (e.PropertyName)
            {
                case nameof(DatabaseAlias):
                    this.UpdateAliases();
                    break;
                case nameof(DatabaseFile):
                    this.UpdateFileHeaders();
                    break;
            }

            // Every setting change is forwarded under the same name, including ones this switch
            // ignores.
            this.NotifyPropertyChange(e.PropertyName);
        }

        /// <summary>
        /// Returns list of existing databases for UI
        /// </summary>
        private void UpdateAliases()
        {
            DatabaseAliases.Clear();
            // Blank or whitespace aliases from the service are dropped, so the list holds only
            // usable names.
            foreach (string alias in DatabaseManager.ListRegisteredAliases())
            {
                if (!string.IsNullOrWhiteSpace(alias))
                {
                    DatabaseAliases.Add(alias);
                }
            }
        }

        private void UpdateFileHeaders()
        {
            try
            {
                // A missing file leaves the previous headers in place, because the list is only
                // cleared after this check.
                if(File.Exists(DatabaseFile))
                {
                    m_DataColumns.Clear();
                    string delim = this.Delimiter;

                    // Only an empty delimiter triggers detection; a configured one is used as is.
                    if(delim == string.Empty)
                    {
                        delim = @";";

                        // try to find delimiter by counting
                        using(StreamReader sr = new StreamReader(DatabaseFile))
                        {
                            // Only the first line is counted. A strict majority is needed to pick
                            // comma or tab, so ties and a line with none of them keep the
                            // semicolon. For example, "a,b;c,d" has 2 commas and 1 semicolon and
                            // picks comma.
                            string l1 = sr.ReadLine();
                            int semis = l1.Count(x => x == ';');
                            int commas = l1.Count(x => x == ',');
                            int tabs = l1.Count(x => x == '\t');

                            if(commas > tabs && commas > semis)
                            {
                                delim = ",";
                            }
                            else if(tabs > commas && tabs > semis)
                            {
                                delim = "\t";
                            }
                        }

                        // The guessed delimiter is written back to the setting, so detection runs
                        // once per empty delimiter.
                        Delimiter = delim;
                    }

                    CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = delim,
                        HasHeaderRecord = true,
                    };

                    using(StreamReader sr = new StreamReader(DatabaseFile))
                    {
                        using(CsvReader csv = new CsvReader(sr, config))
                        {
                            // The first line is read and parsed as the header record, so a file
                            // with headers but no data rows still yields its columns.
                            csv.Read();
                            csv.ReadHeader();
                            // Headers are added in alphabetical order, not in file order.
                            foreach (string header in csv.Context.Reader.HeaderRecord.OrderBy(x => x))
                            {
                                m_DataColumns.Add(header);
                            }
                        }
                    }
                }
            }
            // should never happen
            catch { }
        }

        /// <summary>
        /// Helper for handling proper informations regarding property changes.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Implementations of IDatabaseZoneSetting

        /// <summary>
        /// The path for the database to write to. Note that file and directory path need to exist beforehand.
        /// </summary>
        public string DatabaseFile
        {
            get
            {
                IDatabaseZoneSetting model;
                if(!m_Model.TryGetTarget(out model))
                {
                    return string.Empty;
                }

                // The stored path is passed through MakeSafePath on read as well as on write, so
                // comparisons use the same form.
                return AuxiliaryFunctions.IO.Files.MakeSafePath(model.DatabaseFile);
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    value = AuxiliaryFunctions.IO.Files.MakeSafePath(value);
                    // Comparing the normalized path against the raw stored path means a path that
                    // differs only before normalization still counts as a change.
                    if(value != model.DatabaseFile)
                    {
                        // set model alias if pointing to a new alias (even within preconfig, feature designer has some bugs...)
                        string oldFile = Path.GetFileNameWithoutExtension(model.DatabaseFile);
                        // The alias follows the file name only when it is blank, still the
                        // default, or still equal to the old file's base name. A name the user
                        // chose by hand is kept. For example, changing data.csv to lots.csv while
                        // the alias is "data" renames it to "lots".
                        bool newFile = string.IsNullOrWhiteSpace(this.DatabaseAlias) || oldFile == this.DatabaseAlias || this.DatabaseAlias == DEFAULT_ALIAS;
                        model.DatabaseFile = value;
                        if(newFile && string.IsNullOrWhiteSpace(model.DatabaseFile) == false)
                        {
                            // Setting the alias may replace m_Model with an already registered
                            // connection, see the DatabaseAlias setter.
                            this.DatabaseAlias = Path.GetFileNameWithoutExtension(model.DatabaseFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unique Name of Database
        /// </summary>
        public string DatabaseAlias
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return string.Empty;
                }

                return model.DatabaseAlias;
            }

            set
            {
                IDatabaseZoneSetting model;
                // Blank values and values equal to the current alias are ignored.
                if (this.m_Model.TryGetTarget(out model) && model.DatabaseAlias != value && !string.IsNullOrWhiteSpace(value))
                {
                    // An alias the service does not know just renames the current setting.
                    IDatabaseZoneSetting foundSetting = DatabaseManager.GetConnection(value);
                    if (foundSetting == null)
                    {
                        // set alias/safename
                        model.DatabaseAlias = value;
                        return;
                    }

                    // remove old handler
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(model, nameof(INotifyPropertyChanged.PropertyChanged), OnModelChanged);
                    // A known alias switches this wrapper, and the zone, over to the shared
                    // registered setting. The handler is removed from the old setting and added to
                    // the new one, so exactly one source raises events.
                    this.m_Model = new WeakReference<IDatabaseZoneSetting>(foundSetting);
                    WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(foundSetting, nameof(INotifyPropertyChanged.PropertyChanged), OnModelChanged);

                    IVariableDataZoneData zoneData;
                    if(this.m_Zone.TryGetTarget(out zoneData))
                    {
                        zoneData.DatabaseConnection = foundSetting;
                    }

                    // An empty property name tells WPF bindings that every property may have
                    // changed, since all values now come from another setting.
                    NotifyPropertyChange(string.Empty);
                }
            }

        }

        /// <summary>
        /// decides whether we overwrite given value if exists
        /// </summary>
        public bool IgnoreIgnoreCode
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return false;
                }

                return model.IgnoreIgnoreCode;
            }

            set
            {

                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.IgnoreIgnoreCode = value;
                }
            }
        }

        /// <summary>
        /// value to check if code should not be saved
        /// </summary>
        public string IgnoreCode
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return string.Empty;
                }

                return model.IgnoreCode;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.IgnoreCode = value;
                }
            }
        }

        /// <summary>
        /// Directory where CSV will be saved to
        /// </summary>
        public string OutputDirectory
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return string.Empty;
                }

                return model.OutputDirectory;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.OutputDirectory = value;
                }
            }
        }

        /// <summary>
        /// Possible database aliases to use.
        /// </summary>
        public ObservableCollection<String> DatabaseAliases
        {
            get
            {
                return m_DatabaseAliases;
            }
            set
            {
                if (value != m_DatabaseAliases)
                {
                    m_DatabaseAliases = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Setting the delimiter for csv separation.
        /// </summary>
        public string Delimiter
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    // These fallback values apply only when the setting has been collected:
                    // semicolon, double quote, one occurrence, load at inspection start.
                    return ";";
                }

                return model.Delimiter;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.Delimiter = value;
                }
            }
        }

        /// <summary>
        /// Setting the escape for csv separation.
        /// </summary>
        public string Escape
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return "\"";
                }

                return model.Escape;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.Escape = value;
                }
            }
        }

        /// <summary>
        /// Determines allowed occurences of data inside a csv
        /// </summary>
        public int MaxOccurences
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return 1;
                }

                return model.MaxOccurences;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.MaxOccurences = value;
                }
            }
        }

        /// <summary>
        /// When to load the database file
        /// </summary>
        public DatabaseLoad LoadOn
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return DatabaseLoad.ProductionStart;
                }

                return model.LoadOn;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.LoadOn = value;
                }
            }
        }

        /// <summary>
        /// Defines header column of CSV file to check for existence.
        /// </summary>
        public string DataColumn
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return string.Empty;
                }

                return model.DataColumn;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.DataColumn = value;
                }
            }
        }

        /// <summary>
        /// Defines if the entries must exist or not.
        /// </summary>
        public bool MustExist
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return false;
                }

                return model.MustExist;
            }
        }

        /// <summary>
        /// Defines if all zones must comply to the result. If false, this zone must comply even if others do not..
        /// </summary>
        public bool AllZonesEqual
        {
            get
            {
                IDatabaseZoneSetting model;
                if (!m_Model.TryGetTarget(out model))
                {
                    return true;
                }

                return model.AllZonesEqual;
            }

            set
            {
                IDatabaseZoneSetting model;
                if (m_Model.TryGetTarget(out model))
                {
                    model.AllZonesEqual = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Possible CSV headers.
        /// </summary>
        public ObservableCollection<String> DataColumns
        {
            get
            {
                return m_DataColumns;
            }
            set
            {
                if (value != this.m_DataColumns)
                {
                    m_DataColumns = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Helper for creating a modal csv file open dialog.
        /// </summary>
        private void ShowBrowser()
        {
            // The dialog is modal and only an OK result changes the file; cancelling keeps the
            // current path.
            using (var dlg = new OpenFileDialog())
            {
                dlg.FileName = DatabaseFile;
                dlg.InitialDirectory = string.IsNullOrWhiteSpace(DatabaseFile) 
                    ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop)
                    : System.IO.Path.GetDirectoryName(DatabaseFile);
                dlg.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                dlg.CheckFileExists = true;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DatabaseFile = dlg.FileName;
                }
            }
        }

        private void ShowDirectoryBrowser()
        {
            using (var dlg = new FolderBrowserDialog())
            {
                // The desktop is the root, so a stored path outside it may not be preselected.
                dlg.RootFolder = System.Environment.SpecialFolder.Desktop;
                dlg.SelectedPath = this.OutputDirectory;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.OutputDirectory = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Helper accessor for the VDPDatabaseService.
        /// </summary>
        private static VDPDatabaseService DatabaseManager
        {
            get
            {
                // Looked up on every access; the result is null if the registered service is of
                // another type.
                return ServiceExtensions.Services[ServiceType.VDPDatabase] as VDPDatabaseService;
            }
        }

        /// <summary>
        /// Returns the wrapped setting instance.
        /// </summary>
        public IDatabaseZoneSetting GetRegisteredInstance()
        {
            IDatabaseZoneSetting model;
            if (!m_Model.TryGetTarget(out model))
            {
                return null;
            }

            return model;
        }
    }
}
