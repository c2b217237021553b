/*
 * A dialog that turns a scanned or typed barcode into a PDF path and allows confirmation only when
 * that path resolves to an existing file. Setting Barcode rewrites it with the configured regex
 * substitution and joins it onto the configured PDF directory to set FileName. Setting FileName
 * raises change notices for FileName and CanConfirm. The window binds to itself, and its two
 * commands close it through DialogResult.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeWpfControls;
using TubeWpfControls.Commands;
using static TubeWpfControls.KeyboardTextbox;

namespace JalbeNix.PdfValidation.UI.Windows
{
    /// <summary>
    /// Interaction logic for LoadFromBarcodeWindow.xaml
    /// </summary>
    public partial class LoadFromBarcodeWindow : CleanWindow
    {
        private String m_barcode = String.Empty;
        public String Barcode 
        { 
            get => m_barcode; 
            set
            {
                m_barcode = value;

                var settings = ServiceExtensions.Services[ServiceType.Settings] as ISettingsService;
                var conf = settings[SettingsType.PdfComparison] as IPdfComparisonConfiguration;

                try
                {
                    // Regex.Replace returns the input unchanged when nothing matches, so an
                    // unmatched barcode is used as the file name. For example, format "^(\d+)$"
                    // with substitution "$1*.pdf" turns "123" into "123*.pdf". Any exception is
                    // swallowed, and FileName keeps its previous value.
                    var resolved = Regex.Replace(value, conf.BarcodeFormat, conf.BarcodeSubstitution);

                    if (!String.IsNullOrWhiteSpace(resolved))
                    {
                        FileName = Path.Combine(conf.PdfDirectory, resolved);
                    }
                }catch { };

                this.NotifyPropertyChange("Barcode");
            }
        }

        private String m_filename = String.Empty;
        public String FileName 
        {
            get => m_filename; 
            set
            {
                m_filename = value;

                this.NotifyPropertyChange("FileName");
                // CanConfirm is derived from FileName, so it is re-announced for bindings.
                this.NotifyPropertyChange("CanConfirm");
            }
        }

        /// <summary>
        /// Checks the resolved name, so a wildcard FileName with a single match can be confirmed.
        /// </summary>
        public bool CanConfirm => File.Exists(ResolvedFileName);

        public String ResolvedFileName
        {
            get
            {
                // An empty name or an existing file needs no search.
                if (String.IsNullOrWhiteSpace(FileName) || File.Exists(FileName))
                    return FileName;

                var directory = Path.GetDirectoryName(FileName);
                var pattern = Path.GetFileName(FileName);

                try
                {
                    var e = Directory.EnumerateFiles(directory, pattern).GetEnumerator();
                    e.MoveNext();
                    var first = e.Current;

                    // With a second match the name is ambiguous, so FileName is returned as typed
                    // instead of picking one.
                    return e.MoveNext() ? FileName : first;
                }
                catch { }

                // An invalid directory or pattern also falls back to FileName.
                return FileName;
            }
        }

        public KeyboardType KeyboardType
        {
            get
            {
                var settings = ServiceExtensions.Services[ServiceType.Settings] as ISettingsService;
                var conf = settings[SettingsType.PdfComparison] as IPdfComparisonConfiguration;

                // When a barcode reader is configured, no on-screen keyboard is shown.
                return conf.BarcodeReaderAvailable ? KeyboardType.None : KeyboardType.Default;
            }
        }

        public ActionCommand ConfirmCommand { get; private set; }
        public ActionCommand CancelCommand { get; private set; }


        public LoadFromBarcodeWindow()
        {
            if (!Debugger.IsAttached)
                Topmost = true;

            // Lets this WPF window receive keyboard input when opened from a Windows Forms host.
            ElementHost.EnableModelessKeyboardInterop(this);

            InitializeComponent();

            // Confirm stays disabled until CanConfirm is true.
            ConfirmCommand = new ActionCommand(p =>
            {
                DialogResult = true;
            },
            p => CanConfirm);

            CancelCommand = new ActionCommand(p =>
            {
                DialogResult = false;
            });

            DataContext = this;
        }
    }
}
