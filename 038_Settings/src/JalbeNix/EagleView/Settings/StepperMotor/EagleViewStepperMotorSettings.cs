/*
 * Holds the system-stored configuration of the EagleView traverse stepper motor: travel geometry,
 * a safety margin in steps, and two parameter sets for normal motion and stall detection. The
 * traverse length in millimetres is the maximum position in steps times the length of one step,
 * and both inputs announce it again when they change. The motor and stall parameters are plain
 * objects holding forward and reverse integer pairs. They are serialized through the concrete
 * Stall and Motor properties and handed to consumers through the interface-typed StallParameters
 * and MotorParameters, which return the same instances. A static Default instance carries the
 * built-in values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using AuxiliaryFunctions;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware.StepperMotor.Parameters;
using TubeContracts.Pattern;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;

namespace JalbeNix.EagleView.Settings.StepperMotor
{
    /// <summary>
    /// EagleView stepper motor settings
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EagleViewStepperMotorSettings : NotifyPropertyChanged, ISettings, IStepperMotor
    {
        /// <summary>
        /// These are public properties so that the XML serializer stores them and the settings
        /// service adopts them on load. The interface-typed properties below are excluded from
        /// serialization and only expose these same objects.
        /// </summary>
        public nqStallParameters Stall { get; set; } = new nqStallParameters();
        public nqMotorParameters Motor { get; set; } = new nqMotorParameters();

        /// <summary>
        /// Shared instance carrying the field defaults; it is a separate object from any instance
        /// the settings service loads, so loaded values do not appear here.
        /// </summary>
        public static EagleViewStepperMotorSettings Default = new EagleViewStepperMotorSettings();

        #region Site

        /// <summary>
        /// Safety distance from upper and lower limit in numbers of steps.
        /// </summary>
        [Description("The closest distance allowed to the limits of the traverse.")]
        public int SafetyDistanceFromLimitsInSteps
        {
            get { return m_SafetyDistanceFromLimitsInSteps; }
            set
            {
                // Limited to 0..32767, the largest value a short holds and so the range of
                // MaxPositionX; 40000 is stored as 32767, and negative values are stored as 0.
                value = value.LimitValue(0, 32767);

                if (value != m_SafetyDistanceFromLimitsInSteps)
                {
                    m_SafetyDistanceFromLimitsInSteps = value;
                    NotifyPropertyChange("SafetyDistanceFromLimitsInSteps");
                }
            }
        }

        [Description("The length in mm of one 1/16th microstep of the stepper motor. (280 mm are equivalent to 9000 1/16 microsteps.)")]
        public double TraverseResolution_mm
        {
            get { return m_TraverseResolution_mm; }
            set
            {
                if (value != m_TraverseResolution_mm)
                {
                    m_TraverseResolution_mm = value;
                    NotifyPropertyChange("TraverseResolution_mm");
                    // LengthOfTraverse_mm is computed from this value, so its notification is
                    // raised as well.
                    NotifyPropertyChange("LengthOfTraverse_mm");
                }
            }
        }

        /// <summary>
        /// Derived and therefore not serialized; with the defaults, 9000 steps times 280/9000 mm
        /// per step gives 280 mm.
        /// </summary>
        [XmlIgnore]
        public double LengthOfTraverse_mm => MaxPositionX * TraverseResolution_mm;

        public short MaxPositionX
        {
            get { return m_MaxPositionX; }
            set
            {
                // Being a short, the maximum position ends at 32767 steps; a change also announces
                // LengthOfTraverse_mm again.
                if (value != m_MaxPositionX)
                {
                    m_MaxPositionX = value;
                    NotifyPropertyChange("MaxPositionX");
                    NotifyPropertyChange("LengthOfTraverse_mm");
                }
            }
        }

        #endregion
        
        #region private members

        /// <summary>
        /// The defaults describe a 280 mm traverse split into 9000 microsteps, about 0.0311 mm per
        /// step, with a 64-step safety distance from the limits.
        /// </summary>
        private short m_MaxPositionX = 9000;
        private int m_SafetyDistanceFromLimitsInSteps = 64;
        private double m_TraverseResolution_mm = 280.0 / 9000.0;

        #endregion

        /// <summary>
        /// Reads the Stall property on every call, so assigning a new Stall object, as loading may
        /// do, changes what consumers receive here.
        /// </summary>
        [XmlIgnore]
        public nqIStallParameters StallParameters => Stall;

        [XmlIgnore]
        public nqIMotorParameters MotorParameters => Motor;

        #region ISettings Members

        /// <summary>
        /// Registers under the single settings type EagleViewStepperMotor.
        /// </summary>
        public IEnumerable<SettingsType> Types
        {
            get { yield return SettingsType.EagleViewStepperMotor; }
        }

        #endregion
    }

    /// <summary>
    /// Plain holder of motor parameters as forward and reverse pairs. The setters store any integer
    /// without range checks or change notifications, and the defaults are identical for both
    /// directions.
    /// </summary>
    public class nqMotorParameters : nqIMotorParameters
    {
        private int ihold_Forward = 0;
        private int ihold_Reverse = 0;
        private int accShape_Forward = 0;
        private int accShape_Reverse = 0;
        private int irun_Forward = 15;
        private int irun_Reverse = 15;
        private int vmax_Forward = 12;
        private int vmin_Forward = 1;
        private int vmax_Reverse = 12;
        private int vmin_Reverse = 1;
        private int acc_Forward = 2;
        private int acc_Reverse = 2;

        public int Irun_Forward
        {
            get { return irun_Forward; }
            set { irun_Forward = value; }
        }

        public int Ihold_Forward
        {
            get { return ihold_Forward; }
            set { ihold_Forward = value; }
        }

        public int Irun_Reverse
        {
            get { return irun_Reverse; }
            set { irun_Reverse = value; }
        }

        public int Ihold_Reverse
        {
            get { return ihold_Reverse; }
            set { ihold_Reverse = value; }
        }

        public int Vmax_Forward
        {
            get { return vmax_Forward; }
            set { vmax_Forward = value; }
        }

        public int Vmin_Forward
        {
            get { return vmin_Forward; }
            set { vmin_Forward = value; }
        }

        public int Vmax_Reverse
        {
            get { return vmax_Reverse; }
            set { vmax_Reverse = value; }
        }

        public int Vmin_Reverse
        {
            get { return vmin_Reverse; }
            set { vmin_Reverse = value; }
        }

        public int Acc_Forward
        {
            get { return acc_Forward; }
            set { acc_Forward = value; }
        }

        public int Acc_Reverse
        {
            get { return acc_Reverse; }
            set { acc_Reverse = value; }
        }

        public int AccShape_Forward
        {
            get { return accShape_Forward; }
            set { accShape_Forward = value; }
        }

        public int AccShape_Reverse
        {
            get { return accShape_Reverse; }
            set { accShape_Reverse = value; }
        }
    }

    /// <summary>
    /// Stall-detection counterpart of nqMotorParameters: it repeats the same fields with the same
    /// defaults and adds AbsThr, DelThr and FS2StallEN pairs. Its setters likewise store values
    /// unchecked and without notification.
    /// </summary>
    public class nqStallParameters : nqIStallParameters
    {
        private int absThr_Forward = 2;
        private int absThr_Reverse = 2;
        private int delThr_Forward = 0;
        private int delThr_Reverse = 0;
        private int ihold_Forward = 0;
        private int ihold_Reverse = 0;
        private int irun_Forward = 15;
        private int irun_Reverse = 15;
        private int vmax_Forward = 12;
        private int vmin_Forward = 1;
        private int vmax_Reverse = 12;
        private int vmin_Reverse = 1;
        private int acc_Forward = 2;
        private int acc_Reverse = 2;
        private int fS2StallEN_Forward = 7;
        private int fS2StallEN_Reverse = 7;
        private int accShape_Forward = 0;
        private int accShape_Reverse = 0;

        public int AbsThr_Forward
        {
            get { return absThr_Forward; }
            set { absThr_Forward = value; }
        }

        public int AbsThr_Reverse
        {
            get { return absThr_Reverse; }
            set { absThr_Reverse = value; }
        }

        public int DelThr_Forward
        {
            get { return delThr_Forward; }
            set { delThr_Forward = value; }
        }

        public int DelThr_Reverse
        {
            get { return delThr_Reverse; }
            set { delThr_Reverse = value; }
        }

        public int Irun_Forward
        {
            get { return irun_Forward; }
            set { irun_Forward = value; }
        }

        public int Ihold_Forward
        {
            get { return ihold_Forward; }
            set { ihold_Forward = value; }
        }

        public int Irun_Reverse
        {
            get { return irun_Reverse; }
            set { irun_Reverse = value; }
        }

        public int Ihold_Reverse
        {
            get { return ihold_Reverse; }
            set { ihold_Reverse = value; }
        }

        public int Vmax_Forward
        {
            get { return vmax_Forward; }
            set { vmax_Forward = value; }
        }

        public int Vmin_Forward
        {
            get { return vmin_Forward; }
            set { vmin_Forward = value; }
        }

        public int Vmax_Reverse
        {
            get { return vmax_Reverse; }
            set { vmax_Reverse = value; }
        }

        public int Vmin_Reverse
        {
            get { return vmin_Reverse; }
            set { vmin_Reverse = value; }
        }

        public int Acc_Forward
        {
            get { return acc_Forward; }
            set { acc_Forward = value; }
        }

        public int Acc_Reverse
        {
            get { return acc_Reverse; }
            set { acc_Reverse = value; }
        }

        public int FS2StallEN_Forward
        {
            get { return fS2StallEN_Forward; }
            set { fS2StallEN_Forward = value; }
        }

        public int FS2StallEN_Reverse
        {
            get { return fS2StallEN_Reverse; }
            set { fS2StallEN_Reverse = value; }
        }

        public int AccShape_Forward
        {
            get { return accShape_Forward; }
            set { accShape_Forward = value; }
        }

        public int AccShape_Reverse
        {
            get { return accShape_Reverse; }
            set { accShape_Reverse = value; }
        }
    }
}
