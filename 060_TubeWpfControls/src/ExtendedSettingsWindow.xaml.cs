/*
 * Hosts one reusable settings grid window that shows the registry's initialized settings objects.
 * ShowWindow creates the window once and afterwards only refreshes the grid's objects and shows it
 * again. The OK command clears and hides the window, then runs the stored callback.
 * Double-clicking a property stored per job offers to copy its current value into the matching
 * file of every job directory. The XML text is edited in place and the results for each directory
 * are reported in a popup.
 */
namespace TubeWpfControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;
    using System.Xml;

    using AuxiliaryFunctions.IO;

    using Microsoft.Xaml.Behaviors.Core;

    using JalbeNix.Serialization.Xml;
    using JalbeNix.ServiceRegistry;

    using TubeContracts.Configuration;
    using TubeContracts.Enums;
    using TubeContracts.Infrastructure;
    using TubeContracts.IO;

    /// <summary>
    ///     Interaction logic for ExtendedSettingsWindow.xaml
    /// </summary>
    public partial class ExtendedSettingsWindow : Window
    {
        #region Static Fields

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Kept after hiding, since nothing here sets it back to null.
        /// </summary>
        private static ExtendedSettingsWindow s_instance = null;

        /// <summary>
        /// Set only when the instance is created, so Done always invokes the callback from the
        /// first ShowWindow call.
        /// </summary>
        private Action OnAfterHideWindow;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExtendedSettingsWindow" /> class.
        /// </summary>
        private ExtendedSettingsWindow()
        {
            this.DataContext = this;
            this.CommandOK = new ActionCommand(this.Done);

            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        public ActionCommand CommandOK { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// /// Shows window with settings and makes sure that only one instance is shown at once
        /// </summary>
        public static void ShowWindow(Action afterHideWindow)
        {
            // filter for only browsable settings or job service settings while debugging
            var settingsToShow = ServiceExtensions.Settings.InitializedSettings.Where(
                    x => !x.GetType().GetCustomAttributes(typeof(BrowsableAttribute), false).Any(d => !((BrowsableAttribute)d).Browsable) || (x.Types.Contains(SettingsType.JobService) && Debugger.IsAttached)).ToArray();

            // A settings object is kept unless its type carries a Browsable(false) attribute; job
            // service settings still show while a debugger is attached. On reuse, the grid gets
            // the freshly filtered list and the window is brought to the front.
            if (s_instance != null)
            {
                s_instance.SettingsGrid.SelectedObjects = settingsToShow;
                s_instance.Show();
                s_instance.Activate();
                return;
            }

            s_instance = new ExtendedSettingsWindow();
            // The handler is attached only here, because later calls reuse this instance.
            s_instance.SettingsGrid.PreviewMouseDoubleClick += SettingsGrid_PreviewMouseDoubleClick;

            s_instance.OnAfterHideWindow = afterHideWindow;

            s_instance.SettingsGrid.SelectedObjects = settingsToShow;
            // Lets this modeless WPF window receive keyboard input correctly when it is opened
            // from a Windows Forms message loop.
            ElementHost.EnableModelessKeyboardInterop(s_instance);

            s_instance.Show();
        }

        private static void SettingsGrid_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Acts on whichever property is selected when the double-click arrives; only
            // properties whose store type is Job are synced, and everything else is ignored.
            var prop = s_instance.SettingsGrid.SelectedProperty;
            if (prop != null)
            {
                PropertyInfo info = prop.Info;
                if (prop.Component is object obj && info is object && info.GetStoreType(obj) == StoreIn.Job)
                {
                    var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                    if (statusService is object)
                    {
                        // With a status service, the update runs only after the user confirms with
                        // OK; without one, it runs straight away.
                        statusService.PopupMessage(
                            $"Do you really want to update all jobs with {info.GetFileNameWithoutExt(obj)}.{info.Name}=\"{info.GetValue(obj)}\"?",
                            () =>
                                {
                                    UpdateAllJobs(info, obj);
                                },
                            null,
                            null,
                            MessageButtons.OkCancel);
                    }
                    else
                    {
                        UpdateAllJobs(info, obj);
                    }
                }
            }
        }

        private static void UpdateAllJobs(PropertyInfo info, object obj)
        {
            var fileName = info.GetFileName(obj);
            var valObj = info.GetValue(obj);
            // Turns the value into the text form the XML files hold; a null result skips every
            // file edit and reports the failure instead.
            string valueString = CustomXmlSerializer.GetSimpleObjectAsString(info.PropertyType, valObj);

            var errorFiles = new List<string>();
            var missingFiles = new List<string>();
            var completeFiles = new List<string>();
            var unchangeableFiles = new List<string>();
            if (valueString is string)
            {
                // Visits every job directory, plus the config directory when the storage service
                // is not using the default job.
                IEnumerable<string> directories = Directories.JobDirectories;
                if (ServiceExtensions.Services[ServiceType.Storage] is IStorageService storageService
                    && !storageService.UsingDefaultJob)
                {
                    directories = directories.Append(Directories.PathConfig);
                }

                foreach (var directory in directories)
                {
                    var dirName = Path.GetFileName(directory);
                    string fullPath;
                    // Directories without the file are listed as missing instead of being treated
                    // as errors.
                    if (File.Exists(fullPath = Path.Combine(directory, fileName)))
                    {
                        try
                        {
                            string text = File.ReadAllText(fullPath);

                            int replaceCounter = 0;
                            // Replaces the value attribute text of each element named after the
                            // property and keeps everything before and after it. Example: for
                            // property Speed and value 7, <Speed type="x" value="5" /> becomes
                            // <Speed type="x" value="7" />.
                            string newText = Regex.Replace(
                                text,
                                $@"(<{info.Name}\s.*?value="")(.*?)("".*?>)",
                                (match) =>
                                    {
                                        replaceCounter++;
                                        return $"{match.Groups[1]?.ToString()}{valueString}{match.Groups[3]?.ToString()}";
                                    });

                            // More than one match makes the edit ambiguous, so the throw sends
                            // this file to the error list without writing it.
                            if (replaceCounter > 1)
                            {
                                throw new Exception($"Value {info.Name} found multiple times");
                            }

                            // test if text remains valid xml
                            XmlDocument d = new XmlDocument();
                            // A parse failure lands in the catch before anything is written.
                            d.LoadXml(newText);

                            // No match, or a value equal to the current one, leaves the text the
                            // same, so the file is reported as unchanged and not rewritten.
                            if (text != newText)
                            {
                                File.WriteAllText(fullPath, newText);
                                completeFiles.Add(dirName);
                            }
                            else
                            {
                                unchangeableFiles.Add(dirName);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any read, match, parse or write failure is logged, and the loop
                            // continues with the next directory.
                            log.Warn(e, "Couldn't update file {0} with {1}={2}", fullPath, info.Name, valObj);
                            errorFiles.Add(dirName);
                        }
                    }
                    else
                    {
                        missingFiles.Add(dirName);
                    }
                }

                // Adds one line for each result group that is not empty; TrimEnd drops the
                // trailing newline when the error group is absent.
                var message = $"Update results for {fileName}: {info.Name} = \"{valueString}\""
                                   + Environment.NewLine;
                if (completeFiles.Count > 0)
                {
                    message += $"Successfully updated: {string.Join(", ", completeFiles)}"
                               + Environment.NewLine;
                }

                if (unchangeableFiles.Count > 0)
                {
                    message += $"File wasn't changed for: {string.Join(", ", unchangeableFiles)}"
                               + Environment.NewLine;
                }

                if (missingFiles.Count > 0)
                {
                    message += $"File was missing in: {string.Join(", ", missingFiles)}"
                               + Environment.NewLine;
                }

                if (errorFiles.Count > 0)
                {
                    message += $"Update failed for: {string.Join(", ", errorFiles)}";
                }

                message = message.TrimEnd();
                log.Info(message);
                var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                statusService?.PopupMessage(
                    message,
                    null,
                    null);
            }
            else
            {
                var statusService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
                statusService?.PopupMessage(
                    $"Can't synchronize setting {info.Name} in {fileName}, because serialization of {valObj} wasn't possible.",
                    null,
                    null);
            }
        }

        #endregion

        #region Methods

        private void Done()
        {
            // Clearing the objects and the description leaves the hidden window holding no
            // settings until ShowWindow assigns them again.
            this.SettingsGrid.SelectedObjects = null;
            this.TextBlockDescription.Text = "";
            this.Hide();
            this.OnAfterHideWindow?.Invoke();
        }

        /// <summary>
        /// /// Necessary to suppress window closing, since Settings Window should always stay alive, but hidden
        /// </summary>
        /// <param name="sender">Param is not used</param>
        /// <param name="e">Param is not used</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing from the title bar therefore does nothing visible; unlike Done, it neither
            // hides the window nor runs the callback.
            e.Cancel = true;
        }

        /// <summary>
        /// Shows the text passed by the grid's selected-property notification in the description
        /// block.
        /// </summary>
        private void OnSettingsGridSelectedPropertyChanged(string obj)
        {
            TextBlockDescription.Text = obj;
        }
        #endregion
    }
}
