/*
 * Shows the defects that are in the ring buffer in a pop-up list, each labelled with its signed
 * distance from the target, and reports the defect the user picks. The list of defects is passed
 * in at construction and kept by reference, so each call to ShowQueue reads whatever it holds at
 * that moment. ShowQueue rebuilds the rows, selects and centres the closest defect, updates the
 * count button and shows the window, or hides the window when the list is empty. Closing the
 * window only hides it, so the same instance is reused. The count button raises an event to clear
 * the queues.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeControls;
using TubeWpfControls;

namespace JalbeNix.DefectQueue
{
    /// <summary>
    /// Pairs a defect with its display text; the list box shows ToString, and the selection handler
    /// reads Error.
    /// </summary>
    public struct nqLbErrorEntry
    {  // struct for displaying the content in list box
        private string _Text;
        private Defect _Error;

        public Defect Error
        {
            get { return _Error; }
        }

        public nqLbErrorEntry(string aText, Defect aError)
        {
            _Text = aText;
            _Error = aError;
        }

        public override string ToString()
        {
            return _Text;
        }
    }

    public class DefectQueueWindow : nqForm
    {
        private List<IDefect> errorQueue;

        private System.ComponentModel.IContainer components = null;
        private TubeControls.nqCustomListBox listBox_DefectQueue;
        private System.Windows.Forms.Label label_Distance;
        private System.Windows.Forms.Button button_NumberOfDefects;

        public event Action<IDefect, DefectSelectionAction> EvtPositionSelected = delegate { };
        public event Action ClearDefectAndRewinderControlQueuesEvent = delegate { };

        /// <summary>
        /// These are resolved once for each instance when it is constructed; "as" gives null if the
        /// registry returns a different type.
        /// </summary>
        private IUserIOSettings m_UserIOSettings = ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;
        private ICameraInfoService m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
        private IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
        private IDefectQueueSettings m_DefectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
        private IHardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

        public DefectQueueWindow(List<IDefect> aErrorQueue)
        {
            errorQueue = aErrorQueue;
            InitializeComponent();
            btnCancelClose.Visible = false;    // Remove cancel button
            listBox_DefectQueue.Font = nqVisualConst.OpenFont;
            listBox_DefectQueue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(nqDefectQueueWindow_FormClosing);
        }

        /// <summary>
        /// For example, a height of 460 divided by an ItemHeight of 46 gives 10 rows.
        /// </summary>
        private int listBox_DefectQueue_VisibleItems
        {
            get
            {
                return listBox_DefectQueue.Height / listBox_DefectQueue.ItemHeight;
            }
        }

        public void ShowQueue()
        {
            try
            {
                listBox_DefectQueue.Items.Clear();

                // if queue is empty hide window
                if (errorQueue.Count <= 0)
                {
                    Hide();
                    return;
                }

                // Index i counts only the defects in the ring buffer, so it matches the row index
                // in the list box.
                int indexOfClosestDefect = -1;
                double distanceOfClosestDefect = double.MaxValue;
                int i = 0;

                // copy to an array to prevent concurrent enumeration issues
                foreach (Defect defect in errorQueue.ToArray())
                {
                    if (defect.InRingbuffer)
                    {
                        // The distance in lines is converted to metres. For example, (1200 - 1000
                        // + 300) lines at 2 mm per line is 1000 mm, or +1.00 m; a negative value
                        // means the defect has not yet reached the target.
                        double locationRelativeToTarget_m = ((defect.ProcessedLines) - m_CameraInfoService.LastCameraStripe.StopCameraLine + m_PlacementSettings.CameraToTarget_lines) * m_HardwareSettings.StripeCameraResolutionMM / 1000.0;

                        // Because the test is strict, on a tie the earlier entry stays selected.
                        if (distanceOfClosestDefect > Math.Abs(locationRelativeToTarget_m))
                        {
                            distanceOfClosestDefect = Math.Abs(locationRelativeToTarget_m);
                            indexOfClosestDefect = i;
                        }

                        i++;

                        string locationRelativeToActuator;
                        if (m_UserIOSettings.Metric)
                        {
                            // The three-part format always shows the sign, for example "+1.00" or
                            // "-0.25", and shows zero as "0.00".
                            locationRelativeToActuator = locationRelativeToTarget_m.ToString("+0.00;-0.00;0.00") + " m";
                        }
                        else
                        {
                            locationRelativeToActuator = GetFeetAndInchStringFromLenghInMeter(locationRelativeToTarget_m);
                        }

                        // show it in the listbox
                        nqLbErrorEntry ErrListBoxElement = new nqLbErrorEntry(locationRelativeToActuator, defect);
                        listBox_DefectQueue.Items.Add(ErrListBoxElement);

                    }
                }

                if (indexOfClosestDefect >= 0)
                {
                    // select the closest item and scroll the list to place it at the center.
                    listBox_DefectQueue.SelectedIndices.Add(indexOfClosestDefect);
                    listBox_DefectQueue.Select();   // needed to scroll to and position the item in the centre of the visible list
                    // With 10 visible rows and the selection at row 12, TopIndex becomes 7, which
                    // puts the selection in the middle of the view; Math.Max keeps it at 0 or
                    // above near the top.
                    listBox_DefectQueue.TopIndex = Math.Max(0, listBox_DefectQueue.SelectedIndex - listBox_DefectQueue_VisibleItems / 2);
                }

                // This counts every queued defect, so it can be more than the number of rows
                // shown, which excludes defects outside the ring buffer.
                button_NumberOfDefects.Text = "" + errorQueue.Count;
                BringToFront();
                TopMost = true;
                Show();
            }
            catch (Exception e)
            {
                // An item that is not a Defect makes the foreach cast throw. In that case the list
                // is left partly filled and the window's visibility is not changed.
                log.Warn(e, "Could not show defect queue list.");
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private new void Show() { base.Show(); }

        /// <summary>
        /// The sign comes from the original value. The absolute value is split into whole feet and
        /// a remainder that is converted to inches and truncated.
        /// </summary>
        private string GetFeetAndInchStringFromLenghInMeter(double length_m)
        {
            double length_ft = Math.Abs(AuxiliaryFunctions.Convert.Length.From_m_To_ft(length_m));
            int feet = (int)(length_ft);
            int inch = (int)AuxiliaryFunctions.Convert.Length.From_ft_To_inch(length_ft - feet);
            string plusOrMinus = length_m >= 0 ? "+" : "-";
            return plusOrMinus + feet.ToString() + "'" + inch.ToString() + "\"";
        }

        // When the user selects an item in the list, broadcast the selected defect
        private void listBox_DefectQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard ignores the event when there is no selection (index -1).
            if (listBox_DefectQueue.SelectedItems.Count > 0 && listBox_DefectQueue.SelectedIndex >= 0)
            {
                nqLbErrorEntry element = (nqLbErrorEntry)listBox_DefectQueue.SelectedItems[0];
                Defect error = element.Error;

                // broadcast selected defect - is used to focus the actuator on this defect
                if (EvtPositionSelected != null)
                {
                    // ForceAndVisualize is passed for every pick the user makes in this list.
                    EvtPositionSelected(error, DefectSelectionAction.ForceAndVisualize);
                }
            }
        }

        private void button_NumberOfDefects_Click(object sender, EventArgs e)
        {
            // Subscribers clear the queues, and the rows and count are reset here; the window
            // stays open.
            ClearDefectAndRewinderControlQueuesEvent();
            listBox_DefectQueue.Items.Clear();
            button_NumberOfDefects.Text = "0";
        }

        private void nqDefectQueueWindow_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form and its controls alive, so later ShowQueue calls
            // can show it again.
            e.Cancel = true;
            Hide(); // just hide the dialog window
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ItemHeight 46 sets the row size used by listBox_DefectQueue_VisibleItems, and
        /// IntegralHeight keeps the height at a whole number of rows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefectQueueWindow));
            this.listBox_DefectQueue = new TubeControls.nqCustomListBox();
            this.button_NumberOfDefects = new System.Windows.Forms.Button();
            this.label_Distance = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOkClose
            // 
            resources.ApplyResources(this.btnOkClose, "btnOkClose");
            this.btnOkClose.FlatAppearance.BorderSize = 0;
            // 
            // btnCancelClose
            // 
            resources.ApplyResources(this.btnCancelClose, "btnCancelClose");
            this.btnCancelClose.FlatAppearance.BorderSize = 0;
            // 
            // listBox_DefectQueue
            // 
            resources.ApplyResources(this.listBox_DefectQueue, "listBox_DefectQueue");
            this.listBox_DefectQueue.FormattingEnabled = true;
            this.listBox_DefectQueue.HorizontalExtent = 0;
            this.listBox_DefectQueue.IntegralHeight = true;
            this.listBox_DefectQueue.ItemHeight = 46;
            this.listBox_DefectQueue.Name = "listBox_DefectQueue";
            this.listBox_DefectQueue.SelectedIndex = -1;
            this.listBox_DefectQueue.SelectedItem = null;
            this.listBox_DefectQueue.TopIndex = 0;
            this.listBox_DefectQueue.SelectedIndexChanged += new System.EventHandler(this.listBox_DefectQueue_SelectedIndexChanged);
            // 
            // button_NumberOfDefects
            // 
            resources.ApplyResources(this.button_NumberOfDefects, "button_NumberOfDefects");
            this.button_NumberOfDefects.BackColor = System.Drawing.Color.Transparent;
            this.button_NumberOfDefects.Cursor = System.Windows.Forms.Cursors.Hand;
            this.button_NumberOfDefects.FlatAppearance.BorderSize = 0;
            this.button_NumberOfDefects.ForeColor = System.Drawing.Color.FromArgb(90, 90, 90);
            this.button_NumberOfDefects.Name = "button_NumberOfDefects";
            this.button_NumberOfDefects.UseVisualStyleBackColor = false;
            this.button_NumberOfDefects.Click += new System.EventHandler(this.button_NumberOfDefects_Click);
            // 
            // label_Distance
            // 
            resources.ApplyResources(this.label_Distance, "label_Distance");
            this.label_Distance.BackColor = System.Drawing.Color.Transparent;
            this.label_Distance.ForeColor = System.Drawing.Color.FromArgb(36, 109, 183);
            this.label_Distance.Name = "label_Distance";
            // 
            // DefectQueueWindow
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label_Distance);
            this.Controls.Add(this.button_NumberOfDefects);
            this.Controls.Add(this.listBox_DefectQueue);
            this.Name = "DefectQueueWindow";
            this.TopMost = true;
            this.Controls.SetChildIndex(this.btnOkClose, 0);
            this.Controls.SetChildIndex(this.btnCancelClose, 0);
            this.Controls.SetChildIndex(this.listBox_DefectQueue, 0);
            this.Controls.SetChildIndex(this.button_NumberOfDefects, 0);
            this.Controls.SetChildIndex(this.label_Distance, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
    }
}
