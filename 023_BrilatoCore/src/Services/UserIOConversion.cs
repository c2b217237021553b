/*
 * Converts lengths between millimetres or metres and the operator's unit, chosen by Metric in the
 * user I/O settings. Entered text is parsed with the current culture. Until Initialize finds the
 * settings, every conversion treats units as metric. Each property change of the settings raises
 * UserFormatChanged.
 */
using System;
using System.Globalization;
using AuxiliaryFunctions.Convert;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace Brilato.Core.Services
{
    /// <summary>
    /// Lengths as the operator enters and reads them: millimetres and metres with metric units,
    /// inches and feet otherwise (UserIOSettings.Metric).
    /// </summary>
    public class UserIOConversion : IUserIOConversionService
    {
        private IUserIOSettings m_Settings;

        public UserIOConversion()
        {
            this.Register();
        }

        public event Action UserFormatChanged = delegate { };

        public ServiceType ServiceType => ServiceType.UserIOConversion;

        public bool Initialized => m_Settings != null;

        public void Initialize()
        {
            // When the settings are not available yet, m_Settings stays null and Initialized
            // reports false.
            m_Settings = ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;
            if (m_Settings != null)
            {
                // Any property change raises the event, not only a change of Metric.
                m_Settings.PropertyChanged += (s, e) => UserFormatChanged();
            }
        }

        private bool Metric => m_Settings?.Metric ?? true;

        public string UserUnitMM => Metric ? "mm" : "in";

        public string UserUnitM => Metric ? "m" : "ft";

        public double UserToMM(double input) => Metric ? input : Length.From_inch_To_mm(input);

        public double UserToMM(string textInput, double defaultValue = 0.0)
        {
            // Example: "25.4" with imperial units is read as 25.4 inches and converted to
            // millimetres. Text that does not parse, or null, returns defaultValue unconverted.
            return double.TryParse(textInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? UserToMM(value) : defaultValue;
        }

        public string MMToUser(double value, string format = null)
        {
            // A null format gives the current culture's default number format.
            return (Metric ? value : Length.From_mm_To_inch(value)).ToString(format, CultureInfo.CurrentCulture);
        }

        public double UserToM(string textInput, double defaultValue = 0.0)
        {
            return double.TryParse(textInput, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? (Metric ? value : Length.From_ft_To_m(value)) : defaultValue;
        }

        public string MToUser(double value, string format = null)
        {
            return (Metric ? value : Length.From_m_To_ft(value)).ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
