/*
 * Do-nothing unit conversion service that registers itself on construction and passes numbers
 * through without scaling: output uses value.ToString() and ignores format, and input is parsed
 * with Double.TryParse in the current culture.
 */
using System;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry {
	public class NullUserIOConversionService : IUserIOConversionService {
		public NullUserIOConversionService() => ServiceExtensions.Register(this);

		public string UserUnitMM => "mm";

		public string UserUnitM => "m";

		public event Action UserFormatChanged;

		public bool Initialized => true;

		public ServiceType ServiceType => ServiceType.UserIOConversion;

		public void Initialize() { /* nop */ }

		public string MMToUser(double value, string format = null) => value.ToString();

		public string MToUser(double value, string format = null) => value.ToString();

		public double UserToM(string textInput, double defaultValue = 0) {
			// Unparsable or null input yields defaultValue, so "abc" returns 0 with the default
			// argument, while a parsable number comes back unchanged with no metre-to-millimetre
			// factor.
			if (Double.TryParse(textInput, out double result)) return result;
			return defaultValue;
		}

		public double UserToMM(string textInput, double defaultValue = 0) {
			if (Double.TryParse(textInput, out double result)) return result;
			return defaultValue;
		}

		public double UserToMM(double input) => input;
	}
}
