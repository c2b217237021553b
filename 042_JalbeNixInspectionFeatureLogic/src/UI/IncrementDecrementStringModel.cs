using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TubeContracts.Inspection.Features;
using TubeContracts.Enums;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Model class that wraps an increment/decrement variable data zone model for string logic.
    /// </summary>
    internal class IncrementDecrementStringModel
        : INotifyPropertyChanged
    {
        /// <summary>
        /// Zone Data Model
        /// </summary>
        private IVariableDataZoneData m_ZoneData;

        /// <summary>
        /// provide the property change implementation so that changes also can be forwarded to cpp
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public IncrementDecrementStringModel(IVariableDataZoneData data)
        {
            this.m_ZoneData = data;
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_ZoneData, nameof(INotifyPropertyChanged.PropertyChanged), this.OnZoneDataChanged);
        }

        /// <summary>
        /// Hanlder is called when the referenced zone data has changed.
        /// Forwards events to UI and possibly updates field values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnZoneDataChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to either step or to the logic affect the derived StepSize, so all three
            // re-raise it. Alphabet changes from the zone are forwarded as well.
            switch (e.PropertyName)
            {
                case nameof(IVariableDataZoneData.IncrementStep):
                case nameof(IVariableDataZoneData.DecrementStep):
                case nameof(IVariableDataZoneData.EvaluationLogic):
                    this.NotifyPropertyChange(nameof(StepSize));
                    break;
                case nameof(IVariableDataZoneData.Alphabet):
                    this.NotifyPropertyChange(nameof(Alphabet));
                    break;
            }
        }

        /// <summary>
        /// Step size that is used in a variable data report
        /// </summary>
        public int StepSize
        {
            get
            {
                // Same sign rule as the numeric model, but keyed on the string decrement logic.
                // For example, DecrementStep 2 is shown as -2.
                if (m_ZoneData.EvaluationLogic == VariableDataEvaluationLogic.DecrementString)
                {
                    return -m_ZoneData.DecrementStep;
                }

                return m_ZoneData.IncrementStep;
            }
            set
            {
                if (value != this.StepSize)
                {
                    if (m_ZoneData.EvaluationLogic == VariableDataEvaluationLogic.DecrementString)
                    {
                        m_ZoneData.DecrementStep = -value;
                    }
                    else
                    {
                        m_ZoneData.IncrementStep = value;
                    }

                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Alphabet for scan logic
        /// </summary>
        public string Alphabet
        {
            get
            {
                return this.m_ZoneData.Alphabet;
            }
            set
            {
                // An unchanged alphabet is not written back and raises no event.
                if(value != this.Alphabet)
                {
                    this.m_ZoneData.Alphabet = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Helper for handling proper informations regarding property changes.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
