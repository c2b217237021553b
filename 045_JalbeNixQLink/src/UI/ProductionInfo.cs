/*
 * Holds the production details shown for a roll (operator, article, roll numbers, machine serial
 * and production state) as bindable properties. Each setter stores the value and raises a change
 * notification only when the new value differs from the stored one, so rebinding the same data
 * stays quiet. Production state also drives the derived read-only flag IsTubeScanInProduction,
 * which gets its own notification whenever the state changes.
 */
using TubeContracts.Enums.QLink;
using TubeContracts.Pattern;

namespace JalbeNix.QLink.UI
{
    /// <summary>
    /// QLink Production Information
    /// </summary>
    public class ProductionInfo : NotifyPropertyChanged
    {
        /// <summary>
        /// String fields start as string.Empty rather than null, so ToString and any bound view
        /// show empty text before the first assignment.
        /// </summary>
        private string _operator = string.Empty;
        private string articleID = string.Empty;
        private int rollNumer;
        private string machineSerialNumber = string.Empty;
        private ProductionStateID m_ProductionState;
        private string m_RollID = string.Empty;
        private string m_UniqueRollID = string.Empty;

        public string Operator
        {
            get
            {
                return _operator;
            }

            set
            {
                // Uses string inequality, so assigning an equal string, such as a second empty
                // value, raises no PropertyChanged event.
                if (value != _operator)
                {
                    _operator = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string ArticleID
        {
            get
            {
                return articleID;
            }

            set
            {
                if (value != articleID)
                {
                    articleID = value;
                    NotifyPropertyChange();
                }
            }
        }

        public int RollNumber
        {
            get
            {
                return rollNumer;
            }

            set
            {
                if (value != rollNumer)
                {
                    rollNumer = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string MachineSerialNumber
        {
            get
            {
                return machineSerialNumber;
            }

            set
            {
                if (value != machineSerialNumber)
                {
                    machineSerialNumber = value;
                    NotifyPropertyChange();
                }
            }
        }

        public ProductionStateID ProductionState
        {
            get
            {
                return m_ProductionState;
            }

            set
            {
                if (m_ProductionState != value)
                {
                    m_ProductionState = value;
                    NotifyPropertyChange();
                    // IsTubeScanInProduction has no setter and no field of its own, so this is the
                    // only place its change is announced; without it, bindings to the flag would
                    // keep the old value after a state change.
                    NotifyPropertyChange(nameof(IsTubeScanInProduction));
                }
            }
        }

        public bool IsTubeScanInProduction
        {
            get
            {
                // True only for ProductionStateID.InProduction; every other state yields false.
                return m_ProductionState == ProductionStateID.InProduction;
            }
        }

        public string RollID
        {
            get
            {
                return m_RollID;
            }

            set
            {
                if (m_RollID != value)
                {
                    m_RollID = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string UniqueRollID
        {
            get
            {
                return m_UniqueRollID;
            }

            set
            {
                if (m_UniqueRollID != value)
                {
                    m_UniqueRollID = value;
                    NotifyPropertyChange();
                }
            }
        }

        public override string ToString()
        {
            // Reports the derived production flag instead of the raw ProductionState, and leaves
            // out RollID and UniqueRollID.
            return string.Format(
                "Operator: {0}, ArticleID: {1}, RollNumber: {2}, MachineSerialNumber: {3}, IsTubeScanInProduction: {4}",
                Operator,
                ArticleID,
                RollNumber,
                MachineSerialNumber,
                IsTubeScanInProduction);
        }
    }
}
