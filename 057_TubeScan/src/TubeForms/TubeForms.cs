/*
 * These are the operator's WinForms windows and controls. Most of them only raise events, or call
 * back the owner through delegates, and leave the work to the owner. Event fields start as empty
 * delegates, so they can be raised without a null check; the ResetEvent fields have no default and
 * are raised with ?.Invoke. The settings window hides instead of closing unless ExternalClose is
 * used. nqShapeManager hooks a container's Paint event to draw zone outlines over it. ExitWindow
 * calls the registered application service directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace TubeForms
{
    /// <summary>
    /// Shows forms modally above the main window.
    /// </summary>
    public static class nqWindowManager
    {
        public static DialogResult ShowModal(Form form)
        {
            // The using disposes the form once ShowDialog returns, so each call needs a fresh
            // form, and the form can't be shown again afterwards.
            using (form)
            {
                return form.ShowDialog();
            }
        }
    }

    /// <summary>
    /// The diagnosis page of the settings window: timing and line counts of the repeat
    /// processing, and a log box (tbxBestMatch).
    /// </summary>
    public class nqUCDebug : UserControl
    {
        private readonly Label m_Values = new Label { Dock = DockStyle.Top, Height = 80 };

        public nqUCDebug()
        {
            tbxBestMatch = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            // WinForms docks the controls added later first, so the top label claims its strip
            // before the multiline box fills what is left; swapping these two lines changes the
            // layout.
            Controls.Add(tbxBestMatch);
            Controls.Add(m_Values);
        }

        public TextBox tbxBestMatch { get; }

        /// <summary>
        /// One line per name: a later value for the same name replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, string> m_Lines = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilds the whole label text on every update, so each call shows every known value.
        /// </summary>
        private void Set(string name, object value)
        {
            m_Lines[name] = value.ToString();
            m_Values.Text = string.Join(Environment.NewLine, m_Lines.Select(l => l.Key + ": " + l.Value));
        }

        public void DebugAPDiff(long lineLag) => Set("Line lag", lineLag);

        public void DebugEventTimeSpan(int milliseconds) => Set("Event time span ms", milliseconds);

        public void DebugInspPerEvent(int repeats) => Set("Repeats per event", repeats);

        public void DebugLineDiff(long topLine, int ringBufferHeight) => Set("Top line in ring buffer", topLine % Math.Max(1, ringBufferHeight));

        public void DebugShadowEvent(bool shadow) => Set("Shadow min/max buffer", shadow);
    }

    /// <summary>
    /// The settings window of the operator: registration diagnosis, live average and the debug
    /// page. Closing hides it; ExternalClose really closes it.
    /// </summary>
    public class nqSettingsWindow : Form
    {
        /// <summary>
        /// The member names become the names and titles of the tab pages, and SelectTab finds a
        /// page by that name.
        /// </summary>
        public enum PreSelectableTab
        {
            DEBUGGING,
            TIMING,
            CAMERA
        }

        private readonly TabControl m_Tabs = new TabControl { Dock = DockStyle.Fill };
        private bool m_ExternalClose;

        public nqSettingsWindow()
        {
            Text = "Settings";
            var diagnosis = new TabPage("Diagnosis");
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill };
            // The field initializers have already run here, so these text boxes and buttons, and
            // UCDebug, already exist.
            layout.Controls.AddRange(new Control[] { tbxRegistrationX, tbxRegistrationY, textBox_RegistrationFineTuningX, textBox_RegistrationFineTuningY, textBox_FineRegistrationPrecision, butLiveAverageImage, butCatchLiveAverageImage });
            diagnosis.Controls.Add(layout);
            foreach (var tab in Enum.GetNames(typeof(PreSelectableTab)))
            {
                var page = new TabPage(tab) { Name = tab };
                // Only the DEBUGGING page gets content; TIMING and CAMERA stay empty.
                if (tab == nameof(PreSelectableTab.DEBUGGING))
                {
                    page.Controls.Add(UCDebug);
                }
                m_Tabs.TabPages.Add(page);
            }
            // Inserted at index 0 so the diagnosis page comes first. It has no Name, so SelectTab
            // can't pick it.
            m_Tabs.TabPages.Insert(0, diagnosis);
            Controls.Add(m_Tabs);
            // The lambdas read the event at click time, so handlers added after construction are
            // still called.
            butLiveAverageImage.Click += (s, e) => EventLiveAverageImage();
            butCatchLiveAverageImage.Click += (s, e) => EventCatchLiveAverageImage();
        }

        /// <summary>
        /// The button to show or hide the live average image was pressed.
        /// </summary>
        public event Action EventLiveAverageImage = delegate { };

        /// <summary>
        /// The next live average image is to be saved to the debug folder.
        /// </summary>
        public event Action EventCatchLiveAverageImage = delegate { };

        public nqUCDebug UCDebug { get; } = new nqUCDebug { Dock = DockStyle.Fill };

        public TextBox tbxRegistrationX = new TextBox { ReadOnly = true };
        public TextBox tbxRegistrationY = new TextBox { ReadOnly = true };
        public TextBox textBox_RegistrationFineTuningX = new TextBox { ReadOnly = true };
        public TextBox textBox_RegistrationFineTuningY = new TextBox { ReadOnly = true };
        public TextBox textBox_FineRegistrationPrecision = new TextBox { ReadOnly = true };
        public Button butLiveAverageImage = new Button { Text = "Show Average Image", AutoSize = true };
        public Button butCatchLiveAverageImage = new Button { Text = "Catch Average Image", AutoSize = true };

        /// <summary>
        /// The registration values are shown while the window is open.
        /// </summary>
        public bool DiagnosisUpdateable => Visible;

        public void SelectTab(PreSelectableTab tab)
        {
            m_Tabs.SelectedTab = m_Tabs.TabPages[tab.ToString()];
        }

        /// <summary>
        /// The job or system settings were reloaded: the shown values are read again.
        /// </summary>
        public void ReloadData(bool job, bool system)
        {
            // Both kinds of reload lead to the same repaint.
            Refresh();
        }

        public void UpdateInfos()
        {
            Refresh();
        }

        public void ChangeControlsAfterInspectionStateChanged()
        {
            Refresh();
        }

        public void ExternalClose()
        {
            // Set before Close so that OnFormClosing lets this close through.
            m_ExternalClose = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Close() called from code also reports UserClosing, which is why the flag is needed
            // to tell it apart from the operator closing the window. Other close reasons, such as
            // the application exiting, are never cancelled.
            if (!m_ExternalClose && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// Shows the reference image the visual settings apply to.
    /// </summary>
    public class nqVisualSettingsWindow : Form
    {
        private readonly PictureBox m_Reference = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public nqVisualSettingsWindow()
        {
            Text = "Visual Settings";
            Controls.Add(m_Reference);
        }

        public void UpdateReferenceImage(Image image)
        {
            // Zoom mode scales the image to the window and keeps its aspect ratio.
            m_Reference.Image = image;
        }

        public void Reload()
        {
            m_Reference.Refresh();
        }
    }

    /// <summary>
    /// Opens the feature editors and the PDF comparison of the inspection.
    /// </summary>
    public class nqInspectionSettingsWindow : Form
    {
        public event Action PdfComparisonRequested = delegate { };
        public event Action OpenDeltaEEditorRequested = delegate { };
        public event Action OpenBarcodeEditorRequested = delegate { };
        public event Action OpenNumberRecognitionEditorRequested = delegate { };

        public nqInspectionSettingsWindow()
        {
            Text = "Inspection Settings";
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill };
            // Each lambda reads its event only when the button is clicked, so handlers subscribed
            // later are reached too.
            layout.Controls.Add(Button("PDF Comparison", () => PdfComparisonRequested()));
            layout.Controls.Add(Button("Delta E", () => OpenDeltaEEditorRequested()));
            layout.Controls.Add(Button("Barcode", () => OpenBarcodeEditorRequested()));
            layout.Controls.Add(Button("Number Recognition", () => OpenNumberRecognitionEditorRequested()));
            Controls.Add(layout);
        }

        private static Button Button(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }
    }

    /// <summary>
    /// Lists the reports of the report folder.
    /// </summary>
    public class nqReportManagementWindow : Form
    {
        public nqReportManagementWindow()
        {
            Text = "Reports";
            var list = new ListBox { Dock = DockStyle.Fill };
            // A missing report folder gives an empty list instead of an exception. Only file names
            // are shown, not full paths.
            if (Directory.Exists(Directories.PathReports))
            {
                list.Items.AddRange(Directory.GetFiles(Directories.PathReports).Select(Path.GetFileName).ToArray<object>());
            }
            Controls.Add(list);
        }
    }

    /// <summary>
    /// Lists the jobs; ResetJob asks for the current job to be reset.
    /// </summary>
    public class nqJobManagementWindow : Form
    {
        public event Action ResetJob = delegate { };

        public nqJobManagementWindow(bool operatorPresenceRecorded)
        {
            Text = "Jobs";
            var list = new ListBox { Dock = DockStyle.Fill };
            // The job list is read once, when the window is built; jobs added later appear only in
            // a new window.
            list.Items.AddRange(GetJobsWithDefault().ToArray<object>());
            // Whether reset is possible is fixed when the window is built.
            var reset = new Button { Text = "Reset Job", Dock = DockStyle.Bottom, Enabled = operatorPresenceRecorded };
            reset.Click += (s, e) => ResetJob();
            Controls.Add(list);
            Controls.Add(reset);
        }

        /// <summary>
        /// The names of the jobs in the jobs folder, the default job first.
        /// </summary>
        public static IEnumerable<string> GetJobsWithDefault()
        {
            // The default job always comes first, even when the jobs folder is missing; the job
            // directories are listed only when that folder exists.
            yield return Directories.NO_JOB_SUBDIR;
            if (Directory.Exists(Directories.PathJobs))
            {
                foreach (var job in Directories.JobDirectories)
                {
                    yield return Path.GetFileName(job);
                }
            }
        }
    }

    /// <summary>
    /// Repeat counter window: resets the count (ResetEvent, which tells whether a report is to
    /// be made) or asks for the PDF report.
    /// </summary>
    public class nqTotalCountWindow : Form
    {
        public delegate bool ResetEventDelegate(bool isStateChangeRequested, bool askForConfirmation);

        public event ResetEventDelegate ResetEvent;
        public event Action CreateAndShowPdfReportEvent = delegate { };

        public nqTotalCountWindow(bool withRollMap)
        {
            Text = "Total Count";
            var reset = new Button { Text = "Reset", Dock = DockStyle.Top };
            // The arguments mean no state change requested, and ask for confirmation. The returned
            // bool is ignored here.
            reset.Click += (s, e) => ResetEvent?.Invoke(false, true);
            // The report button is shown only when there is a roll map.
            var report = new Button { Text = "PDF Report", Dock = DockStyle.Top, Visible = withRollMap };
            report.Click += (s, e) => CreateAndShowPdfReportEvent();
            Controls.Add(report);
            Controls.Add(reset);
        }
    }

    /// <summary>
    /// Shown when the repeat counter overflows; resets the count itself after the given seconds.
    /// </summary>
    public class nqRepeatOverflowWindow : Form
    {
        public delegate bool ResetEventDelegate(bool isStateChangeRequested, bool askForConfirmation);

        public event ResetEventDelegate ResetEvent;
        public event Action CreateAndShowPdfReportEvent = delegate { };

        public nqRepeatOverflowWindow(int autoResetSeconds)
        {
            Text = "Repeat Counter Overflow";
            var reset = new Button { Text = "Reset", Dock = DockStyle.Top };
            reset.Click += (s, e) => Reset();
            var report = new Button { Text = "PDF Report", Dock = DockStyle.Top };
            report.Click += (s, e) => CreateAndShowPdfReportEvent();
            Controls.Add(report);
            Controls.Add(reset);
            // A value of 0 or less means no automatic reset. For example, 30 seconds gives an
            // interval of 30000 ms. The timer stops on its first tick, so Reset runs once, on the
            // UI thread.
            if (autoResetSeconds > 0)
            {
                var timer = new Timer { Interval = autoResetSeconds * 1000 };
                timer.Tick += (s, e) => { timer.Stop(); Reset(); };
                timer.Start();
            }
        }

        private void Reset()
        {
            // Unlike the counter window, this reset asks for no confirmation, because the overflow
            // already requires the reset. The window then closes itself.
            ResetEvent?.Invoke(false, false);
            Close();
        }
    }

    /// <summary>
    /// The defect counts of the lanes.
    /// </summary>
    public class nqDefectCountWindow : Form
    {
        public nqDefectCountWindow()
        {
            Text = "Defect Count";
        }
    }

    /// <summary>
    /// The error counters of the cameras (and of the controller's I2C bus).
    /// </summary>
    public class nqCameraErrorsForm : Form
    {
        public nqCameraErrorsForm(object cameraErrors, object i2cErrors)
        {
            var text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            text.Text = Describe(cameraErrors) + Environment.NewLine + "I2C: " + Describe(i2cErrors);
            Controls.Add(text);
        }

        /// <summary>
        /// Lists the public properties of any counter object by reflection, so this form needs no
        /// knowledge of the counter types; a null object shows as "-".
        /// </summary>
        private static string Describe(object counters)
        {
            if (counters == null)
            {
                return "-";
            }
            // Indexers are left out, because GetValue without index arguments would fail on them.
            return string.Join(Environment.NewLine, counters.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + ": " + p.GetValue(counters)));
        }
    }

    /// <summary>
    /// The exit dialog of the main window: exit TubeScan, shut the PC down, or cancel. The main
    /// panel stays disabled while it is shown.
    /// </summary>
    public class ExitWindow : Form
    {
        public ExitWindow()
        {
            Text = "Exit";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Top };
            // Cancel only hides the dialog, so the same instance can be shown again.
            cancel.Click += (s, e) => Hide();
            var shutdown = new Button { Text = "Shut down PC", Dock = DockStyle.Top };
            shutdown.Click += (s, e) => Exit(true);
            var exit = new Button { Text = "Exit TubeScan", Dock = DockStyle.Top };
            exit.Click += (s, e) => Exit(false);
            Controls.Add(cancel);
            Controls.Add(shutdown);
            Controls.Add(exit);
        }

        private void Exit(bool exitWindows)
        {
            // The dialog is hidden before the application service is asked to exit the program, or
            // to shut Windows down when exitWindows is true.
            Hide();
            (ServiceExtensions.Services[ServiceType.Application] as IApplicationService).Exit(exitWindows);
        }
    }

    /// <summary>
    /// The results of the distance measurement zones, shown as a small window at a position at
    /// the top of the screen. Offline it shows stored results of a selected repeat.
    /// </summary>
    public class nqMeasurementResults : Form
    {
        private readonly ListBox m_Results = new ListBox { Dock = DockStyle.Fill };
        private readonly Dictionary<int, string> m_OfflineEntries = new Dictionary<int, string>();

        public nqMeasurementResults(int left, int top, int iconSize)
        {
            Text = "Measurement Results";
            // Without Manual, the Location set below would be ignored when the window first opens.
            StartPosition = FormStartPosition.Manual;
            Location = new Point(left, top);
            // The window can't be made smaller than a square of one icon.
            MinimumSize = new Size(iconSize, iconSize);
            Controls.Add(m_Results);
        }

        public int CurrentRepeat { get; set; }

        public bool HideDefects { get; set; }

        public int MeasurementDefectCount { get; set; }

        public bool Offline { get; set; }

        public void ClearHistory()
        {
            // Clears both the shown list and the stored offline entries.
            m_Results.Items.Clear();
            m_OfflineEntries.Clear();
        }

        /// <summary>
        /// Keeps one entry per zone: a later call for the same zone replaces it, and the list is
        /// rebuilt from all entries. For example, zone 2, count 7, value 3.14159 and repeat 12 show
        /// as "Repeat 12, zone 2: 3.14 (7)".
        /// </summary>
        public void SetOfflineResultEntry(int zone, int count, double value, int repeat)
        {
            m_OfflineEntries[zone] = $"Repeat {repeat}, zone {zone}: {value:0.00} ({count})";
            m_Results.Items.Clear();
            m_Results.Items.AddRange(m_OfflineEntries.Values.ToArray<object>());
        }

        public void Enable(Form owner)
        {
            // As an owned form, it stays above its owner and is minimized with it.
            Owner = owner;
            Show();
        }

        public void Disable()
        {
            // Hiding keeps the window and its entries, so Enable can show it again.
            Hide();
        }
    }

    /// <summary>
    /// Lets the operator pick the cylinder the repeat length is taken from.
    /// </summary>
    public class nqSelectCylinderWindow : Form
    {
        private readonly ListBox m_Cylinders = new ListBox { Dock = DockStyle.Fill };

        public nqSelectCylinderWindow()
        {
            Text = "Select Cylinder";
            // Without cylinder settings the list is empty.
            var settings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Cylinders] as CylindersSettings;
            m_Cylinders.Items.AddRange((settings?.ToSortedList() ?? new List<nqCylinderSetting>()).Select(c => c.Name).ToArray<object>());
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // The OK button's DialogResult closes the modal dialog only after this Click handler
            // has run, so SelectedCylinder is set before ShowDialog returns. With nothing
            // selected, null is passed to ElementFromName.
            ok.Click += (s, e) => SelectedCylinder = settings?.ElementFromName(m_Cylinders.SelectedItem as string);
            Controls.Add(m_Cylinders);
            Controls.Add(ok);
            // Enter clicks OK, which raises the same Click handler.
            AcceptButton = ok;
        }

        public nqCylinderSetting SelectedCylinder { get; private set; }
    }

    /// <summary>
    /// Zoom and rotation of the traversing camera image.
    /// </summary>
    public class nqTraverseImageAdjust : Form
    {
        public Action OnTraversingCameraZoomChanged { get; set; }

        public Action OnToggleRotation { get; set; }

        public TubeContracts.Configuration.ITraversingCameraConfiguration TraverseSettings { get; set; }

        public ImageUI.WpfControls.ZoomPanel ZoomPanel { get; } = new ImageUI.WpfControls.ZoomPanel { Dock = DockStyle.Fill };

        public Label label_RotationDegrees = new Label { Dock = DockStyle.Bottom };

        /// <summary>
        /// The controls are built here, not in the constructor, so TraverseSettings and the
        /// callbacks should be set before this call; it ends with UpdateControls.
        /// </summary>
        public void Initialize()
        {
            Text = "Traversing Camera Image";
            var rotate = new Button { Text = "Rotate", Dock = DockStyle.Bottom };
            rotate.Click += (s, e) => OnToggleRotation?.Invoke();
            // The panel is added first, so the docked bottom controls are laid out before it fills
            // the rest.
            Controls.Add(ZoomPanel);
            Controls.Add(label_RotationDegrees);
            Controls.Add(rotate);
            UpdateControls();
        }

        /// <summary>
        /// Without settings the rotation label is left as it is; the zoom callback is invoked
        /// either way.
        /// </summary>
        public void UpdateControls()
        {
            if (TraverseSettings != null)
            {
                label_RotationDegrees.Text = TraverseSettings.DefaultImageRotation.ToString();
            }
            OnTraversingCameraZoomChanged?.Invoke();
        }
    }

    /// <summary>
    /// Shows a PDF report with the program the system opens PDF files with.
    /// </summary>
    public class nqPdfViewerControlWindow : Form
    {
        public nqPdfViewerControlWindow(string pdfFileName)
        {
            Text = Path.GetFileName(pdfFileName);
            var open = new LinkLabel { Text = pdfFileName, Dock = DockStyle.Fill };
            // Each click starts the file again, which may open another viewer.
            open.Click += (s, e) => System.Diagnostics.Process.Start(pdfFileName);
            Controls.Add(open);
        }
    }

    /// <summary>
    /// Draws zone shapes (outlines in their colours) over a control, e.g. the reference image.
    /// </summary>
    public class nqShapeManager : Component
    {
        /// <summary>
        /// Each shape is stored already transformed, together with the colour it is drawn in.
        /// </summary>
        private readonly List<(nqShape shape, Color color)> m_Shapes = new List<(nqShape, Color)>();
        private Control m_Container;
        private bool m_Visible = true;
        private int m_VerticalShift;

        public Color PanelForeColor { get; set; }

        /// <summary>
        /// The Paint handler moves from the old container to the new one, so the shapes are drawn
        /// on only one control and the old one no longer calls back here.
        /// </summary>
        public Control ContainerControl
        {
            get { return m_Container; }
            set
            {
                if (m_Container != null)
                {
                    m_Container.Paint -= OnPaint;
                }
                m_Container = value;
                if (m_Container != null)
                {
                    m_Container.Paint += OnPaint;
                }
            }
        }

        /// <summary>
        /// List i is drawn in penColors[i]; lists without a colour use PanelForeColor as it is at
        /// this moment. For example, 3 lists with 2 colours draw the third list in PanelForeColor.
        /// The transformation is applied once here, not on every paint.
        /// </summary>
        public void FromShapeList(List<List<nqShape>> shapeLists, List<Color> penColors, Func<nqShape, nqShape> transformation)
        {
            m_Shapes.Clear();
            for (var i = 0; i < shapeLists.Count; i++)
            {
                // The for loop shares a single i across the lambdas, but AddRange enumerates the
                // Select at once, so each shape gets its own list's colour.
                m_Shapes.AddRange(shapeLists[i].Select(s => (transformation(s), i < penColors.Count ? penColors[i] : PanelForeColor)));
            }
            m_Container?.Invalidate();
        }

        public void DeleteAllShapePanels()
        {
            m_Shapes.Clear();
            m_Container?.Invalidate();
        }

        public void ShapesSetVisibleState(bool visible)
        {
            m_Visible = visible;
            m_Container?.Invalidate();
        }

        /// <summary>
        /// The shift is applied at paint time, to Y only, so changing it doesn't touch the stored
        /// shapes.
        /// </summary>
        public void RecalculateVerticalShapePosition(int shift)
        {
            m_VerticalShift = shift;
            m_Container?.Invalidate();
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (!m_Visible)
            {
                return;
            }
            foreach (var (shape, color) in m_Shapes)
            {
                // A pen is made and disposed for every shape on every paint.
                using (var pen = new Pen(color))
                {
                    // Each shape is drawn as the outline of its bounds. For example, a shape at
                    // (10, 20) of size 30 x 40 with a shift of 5 is drawn at (10, 25) with the
                    // same size.
                    e.Graphics.DrawRectangle(pen, new Rectangle(new Point(shape.Location.X, shape.Location.Y + m_VerticalShift), shape.Size));
                }
            }
        }
    }
}
