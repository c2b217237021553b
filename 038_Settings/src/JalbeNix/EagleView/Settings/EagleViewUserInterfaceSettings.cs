/*
 * Holds the system-stored display preferences of the EagleView user interface. Most properties
 * raise a change notification only when the value actually changes. The detail-image centering
 * flag and the stepper motor correction factor are plain stored values without a notification. Two
 * setters normalize input before the comparison: the transparency percentage is limited to 0..100,
 * and the rotation index is wrapped into 0..3.
 */
using System.Collections.Generic;
using System.ComponentModel;

using TubeContracts.Configuration;
using TubeContracts.Pattern;
using TubeContracts.Configuration.EagleView;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;

namespace JalbeNix.EagleView.Settings
{
    /// <summary>
    /// User interface settings
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EagleViewUserInterfaceSettings : NotifyPropertyChanged, ISettings, IUserInterface
    {
        #region fields

        /// <summary>
        /// Default of 75 percent transparency for the processing area overlay.
        /// </summary>
        private int m_ProcessingAreaTransparencyPercentage = 75;
        private int m_ReferenceSequenceUpdateTimerIntervalInSeconds = 5;
        private bool m_CylinderLengthInputUnitIsTeeth;
        private double m_StepperMotorCorrectionFactor = 1;
        private int m_RotationToggleIndex;
        private bool m_KeepDetailImageCentered = true;

        #endregion

        #region properties

        [Description("'True', if the unit for entering the cylinder length is set to teeth, otherwise it millimeter is used as input unit.")]
        public bool CylinderLengthInputUnitIsTeeth
        {
            get { return m_CylinderLengthInputUnitIsTeeth; }
            set
            {
                if (value != m_CylinderLengthInputUnitIsTeeth)
                {
                    m_CylinderLengthInputUnitIsTeeth = value;
                    NotifyPropertyChange("CylinderLengthInputUnitIsTeeth");
                }
            }
        }

        [Description("Defines the percentage of transperency for the processing are for image stabilization of the traversing camera. The range goes from 0 to 100. If 100 is set, the processing area is not visible at all. If set to '0' the overlay is fully opaque.")]
        public int ProcessingAreaTransparencyPercentage
        {
            get { return m_ProcessingAreaTransparencyPercentage; }
            set
            {
                // Out-of-range input is limited rather than rejected, so 150 is stored as 100 and
                // -10 as 0 before the change check.
                value = value.LimitValue(0, 100);

                if (value != m_ProcessingAreaTransparencyPercentage)
                {
                    m_ProcessingAreaTransparencyPercentage = value;
                    NotifyPropertyChange("ProcessingAreaTransparencyPercentage");
                }
            }
        }

        [Description("The interval in seconds to update the reference sequence image in the TC control window")]
        public int ReferenceSequenceUpdateTimerIntervalInSeconds
        {
            get { return m_ReferenceSequenceUpdateTimerIntervalInSeconds; }
            set
            {
                if (value != m_ReferenceSequenceUpdateTimerIntervalInSeconds)
                {
                    m_ReferenceSequenceUpdateTimerIntervalInSeconds = value;
                    NotifyPropertyChange("ReferenceSequenceUpdateTimerIntervalInSeconds");
                }
            }
        }

        [Description("Specifies whether the sequence image and the traversing image are rotated by 0, 90, 180 or 270 degree. The range for this value is limited from 0 to 3 inclusive.")]
        public int RotationToggleIndex
        {
            get { return m_RotationToggleIndex; }
            set
            {
                // Masking with 3 keeps only the two low bits and wraps the index into 0..3: 4
                // becomes 0, 5 becomes 1 and -1 becomes 3, so repeated increments cycle through
                // the four rotations.
                value &= 3;

                if (value != m_RotationToggleIndex)
                {
                    m_RotationToggleIndex = value;
                    NotifyPropertyChange("RotationToggleIndex");
                }
            }
        }

        [Description("If set to 'true', the detail image will always be displayed centered on top of the cylinder image, otherwise the detail image might be shifted from the center by the vertical supporting point offset.")]
        public bool KeepDetailImageCentered
        {
            get { return m_KeepDetailImageCentered; }
            // Stored without a change notification, unlike the properties above, so bound views
            // are not told when this value changes.
            set { m_KeepDetailImageCentered = value; }
        }

        public double StepperMotorCorrectionFactor
        {
            get { return m_StepperMotorCorrectionFactor; }
            set { m_StepperMotorCorrectionFactor = value; }
        }
        #endregion

        #region ISettings Members

        /// <summary>
        /// Registers under the single settings type EagleViewUserInterface.
        /// </summary>
        public IEnumerable<SettingsType> Types
        {
            get { yield return SettingsType.EagleViewUserInterface; }
        }

        #endregion
    }
}
