using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using TubeContracts.Inspection.Features;
using TubeContracts.Enums;

namespace JalbeNix.InspectionFeatureLogic.UI
{
    /// <summary>
    /// Model class that wraps an increment/decrement variable data zone model.
    /// </summary>
    internal class IncrementDecrementModel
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

        public IncrementDecrementModel(IVariableDataZoneData data)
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
            // Any change to either step or to the logic may change the derived StepSize, so all
            // three re-raise it.
            switch (e.PropertyName)
            {
                case nameof(IVariableDataZoneData.IncrementStep):
                case nameof(IVariableDataZoneData.DecrementStep):
                case nameof(IVariableDataZoneData.EvaluationLogic):
                    this.NotifyPropertyChange(nameof(StepSize));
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
                // Decrement logic shows its step as a negative number. For example, DecrementStep
                // 3 is shown as StepSize -3, and entering -5 stores DecrementStep 5.
                if(m_ZoneData.EvaluationLogic == VariableDataEvaluationLogic.Decrement)
                {
                    return -m_ZoneData.DecrementStep;
                }

                return m_ZoneData.IncrementStep;
            }
            set
            {
                // Comparing against the derived value avoids writes, and the events they raise,
                // when nothing changed.
                if(value != this.StepSize)
                {
                    if (m_ZoneData.EvaluationLogic == VariableDataEvaluationLogic.Decrement)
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
        /// Helper for handling proper informations regarding property changes.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
