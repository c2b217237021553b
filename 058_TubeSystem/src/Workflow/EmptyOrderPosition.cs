/*
 * A placeholder order position: every getter returns an empty string, zero, false or an empty
 * collection, and every setter and AddRoll discard their input.
 */
using System;
using System.Collections.ObjectModel;
using TubeContracts.QLink;
using TubeSystem.Workflow.NetCounters;

namespace TubeSystem.Workflow
{
    class EmptyOrderPosition : IOrderPosition
    {
        public EmptyOrderPosition() { }

        /// <summary>
        /// Initialised with an empty handler, so invoking the event never meets a null delegate.
        /// </summary>
        public event Action<IOrderPosition> PositionChanged = delegate { };

        public string ArticleDescription
        {
            get { return String.Empty; }
            set { }
        }

        public string ArticleID
        {
            get { return String.Empty; }
            set { }
        }

        public int CurrentRollCount { get { return 0; } }

        /// <summary>
        /// A new counter is built on each read, so changes made to it are not kept.
        /// </summary>
        public IRollNetCounter CurrentRollCounter { get { return new RollNetCounter(); } }

        public string Directory
        {
            get { return String.Empty; }
            set { }
        }

        public bool HasRoll { get { return false; } }

        public int Index { get { return 0; } }

        public string[] PdfReference
        {
            get { return new string[0]; }
            set { }
        }

        public string DieCut
        {
            get { return String.Empty; }
            set { }
        }

        public ObservableCollection<RollNetCounter> RollCounters
        {
            // A new empty collection is returned on each read, so items added to it are lost.
            get { return new ObservableCollection<RollNetCounter>(); }
        }

        public void AddRoll(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff)
        {
        }

        public string TemplateName { get; set; } = String.Empty;
    }
}
