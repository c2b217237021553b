/*
 * Provides the order-level row of the slitter net counter view. The order's OrderCounter becomes
 * the base counter, a text description is built from the order and article IDs, and one roll view
 * model is created for each of the order's roll counters at construction. EvaluateCounters turns
 * lane states and repeat counts of a given roll set into OK, Doctor, Waste and Net lengths, scaled
 * by the repeat length divided by 1000. It raises a notification for each length and, on request,
 * the base NotifyChanges.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JalbeNix.QLink.UI.NetCounter.Slitter;

using TubeContracts;
using TubeContracts.QLink;

using TubeSystem.Objects;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

namespace JalbeNix.QLink.UI.NetCounter
{
    public class SlitterOrderNetCounterViewModel : NetCounterBaseViewModel
    {
        private string m_Description;
        /// <summary>
        /// Filled once in the constructor; nothing in this class adds or removes entries later.
        /// </summary>
        public ObservableCollection<SlitterRollNetCounterViewModel> Rolls { get; } = new ObservableCollection<SlitterRollNetCounterViewModel>();

        public SlitterOrderNetCounterViewModel(IOrder order)
        {
            this.m_NetCounter = order.OrderCounter;
            SetDescription(order);
            foreach (var rollNetCounter in order.RollCounters)
            {
                this.Rolls.Add(new SlitterRollNetCounterViewModel(rollNetCounter));
            }
        }

        public override string Description
        {
            get
            {
                return this.m_Description;
            }
        }

        public double LengthOK
        {
            get;
            set;
        }

        public double LengthDoctor
        {
            get;
            set;
        }

        public double LengthWaste
        {
            get;
            set;
        }

        public double LengthNetTotal
        {
            get;
            set;
        }

        public double LengthNet
        {
            get;
            set;
        }

        internal void EvaluateCounters(IEnumerable<SlitterRollNetCounterViewModel> counter, double repeatLength, bool notify = true)
        {
            // Converts repeat counts to lengths, e.g. a repeat length of 250 gives 0.25, so 200 OK
            // repeats become LengthOK 50.
            double multiplicator = repeatLength / 1000d;

            long ok = 0;
            long bad = 0;
            long invalid = 0;
            long netKg = 0;
            foreach (var rollCounter in counter)
            {
                long lengthOkKg = 0;
                long lengthDocKg = 0;

                var repeatCount = rollCounter.TotalRepeatCounter;
                // Every lane adds the roll's whole repeat count to the bucket its state selects,
                // so a roll's totals scale with its lane count.
                foreach (var lane in rollCounter.Details.Lanes)
                {
                    if (lane.State.IsOK())
                    {
                        lengthOkKg += repeatCount;
                    }

                    if (lane.State.IsDevective())
                    {
                        lengthDocKg += repeatCount;
                    }

                    // Each lane first adds its repeats to invalid, and the OK and defective
                    // repeats are taken back out after the lane loop. For example, 100 repeats on
                    // 4 lanes with 2 OK and 1 defective give ok 200, bad 100 and invalid 400 − 300
                    // = 100.
                    invalid += repeatCount;
                }

                ok += lengthOkKg;
                bad += lengthDocKg;
                var total = lengthOkKg + lengthDocKg;
                netKg += total;
                invalid -= total;
            }

            this.LengthOK = ok * multiplicator;
            this.LengthDoctor = bad * multiplicator;
            this.LengthWaste = invalid * multiplicator;
            this.LengthNet = netKg * multiplicator;
            NotifyPropertyChange("LengthDoctor");
            NotifyPropertyChange("LengthWaste");
            NotifyPropertyChange("LengthOK");
            NotifyPropertyChange("LengthNet");

            // With notify false the four length notifications are still raised; only the base
            // NotifyChanges is skipped.
            if (notify)
            {
                NotifyChanges();
            }
        }

         internal void SetDescription(IOrder order)
        {
            // When there is no order the description is empty, whatever IDs the order carries.
            if (order.IsNoOrder)
            {
                m_Description = string.Empty;
                return;
            }

            string orderDescription = order.OrderID;
            // With a current position the article ID is appended after a dot, e.g. order "A1" with
            // article "B2" gives "A1.B2"; otherwise the order ID stands alone.
            if (order.CurrentPosition != null)
            {
                orderDescription = $"{order.OrderID}.{order.CurrentPosition.ArticleID}";
            }

            m_Description = orderDescription;
        }
    }
}
