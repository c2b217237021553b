/*
 * Holds the article data for one order position and the roll counters recorded for it. AddRoll
 * appends a counter, and the current roll is always the last one added.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.QLink;
using TubeContracts.Configuration;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Workflow
{
    public class OrderPosition : IOrderPosition
    {
        public OrderPosition() { }
        /// <summary>
        /// The parameterless constructor leaves Index at 0 and Directory and TemplateName null.
        /// ArticleID starts as an empty string either way.
        /// </summary>
        public OrderPosition(string articleID, string directory, int index, string templateName)
        {
            ArticleID = articleID;
            Directory = directory;
            Index = index;
            TemplateName = templateName;
        }

        public string ArticleDescription { get; set; }
        public string ArticleID { get; set; } = String.Empty;
        public string[] PdfReference { get; set; }
        public string DieCut { get; set; }
        public string Directory { get; set; }
        public int Index { get; private set; }

        public int CurrentRollCount { get { return RollCounters.Count; } }

        public bool HasRoll { get { return CurrentRollCount > 0; } }

        /// <summary>
        /// Null while no roll has been added.
        /// </summary>
        public IRollNetCounter CurrentRollCounter { get { return RollCounters.LastOrDefault(); } }

        public string TemplateName { get; set; }

        public ObservableCollection<RollNetCounter> RollCounters { get; private set; } = new ObservableCollection<RollNetCounter>();

        /// <summary>
        /// Looked up once per instance, when the field initialisers run.
        /// </summary>
        private IRollManagementSettings m_RollManagementSettings = ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;
        public void AddRoll(IRollTicket rollDescription, bool countLabelsAsBadWhenInspectionIsOff)
        {
            RollNetCounter rollCounter;
            // With single-lane processing on, the roll is counted by a SlitterRollNetCounter;
            // otherwise by a RollNetCounter.
            if (m_RollManagementSettings.SingleLaneProcessing)
            {
                rollCounter = new SlitterRollNetCounter(rollDescription, countLabelsAsBadWhenInspectionIsOff);
            }
            else
            {
                rollCounter = new RollNetCounter(rollDescription, countLabelsAsBadWhenInspectionIsOff);
            }

            RollCounters.Add(rollCounter);
        }
    }
}
