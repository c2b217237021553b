/*
 * Extension methods that combine license features into role checks on ILicenseService. The
 * rewinder role depends on two features and the "QLinkRewinder" command-line switch, and the other
 * role checks build on its result.
 */
using Brilato.Licensing;
using AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.ServiceRegistry
{
    public static class LicenseServiceExtensions
    {
        /// <summary>
        /// Needs QLink_Q100. If QLink_Archiver is also licensed, the command-line switch must be
        /// set. For example, Q100 plus Archiver without the switch gives false.
        /// </summary>
        public static bool IsQLinkRewinder(this ILicenseService me)
        { 
            return me.IsLicenseFeatureEnabled(Licenses.QLink_Q100) && (!me.IsLicenseFeatureEnabled(Licenses.QLink_Archiver) || Arguments.Instance["QLinkRewinder"].IsSet);
        }

        public static bool IsRunningWorkflow(this ILicenseService me)
        {
            return !IsQLinkRewinder(me) && (me.IsLicenseFeatureEnabled(Licenses.QLink_Archiver) || me.IsLicenseFeatureEnabled(Licenses.QLink_Q100_Running));
        }

        public static bool IsQLinkPressOrArchiver(this ILicenseService me)
        {
            // True whenever the rewinder check fails. A rewinder is included only if it also holds
            // QLink_Archiver or QLink_Q100_Running.
            return !IsQLinkRewinder(me) || me.IsLicenseFeatureEnabled(Licenses.QLink_Archiver) || me.IsLicenseFeatureEnabled(Licenses.QLink_Q100_Running);
        }

        public static bool IsQLinkArchiver(this ILicenseService me)
        {
            // All three conditions must hold: not a rewinder, QLink_Archiver absent, and
            // QLink_Q100_Running present.
            return !IsQLinkRewinder(me) && !me.IsLicenseFeatureEnabled(Licenses.QLink_Archiver) && me.IsLicenseFeatureEnabled(Licenses.QLink_Q100_Running);
        }

        public static bool IsMultiMonitorSupportEnabled(this ILicenseService me)
        {
            // Any one of the four features is enough.
            return me.IsLicenseFeatureEnabled(Licenses.TS3_Running) ||
                   me.IsLicenseFeatureEnabled(Licenses.QLink_Press) ||
                   me.IsLicenseFeatureEnabled(Licenses.TS3_Basic) ||
                   me.IsLicenseFeatureEnabled(Licenses.TS3_Pro);
        }
        public static bool IsDynamicRollmapEnabled(this ILicenseService me)
        {
            return me.IsLicenseFeatureEnabled(Licenses.TS3_Pro) &&
                   me.IsLicenseFeatureEnabled(Licenses.TS_DynamicDataCorrection);
        }
        public static bool IsDistanceMonitoringEnabled(this ILicenseService me)
        {
            return me.IsLicenseFeatureEnabled(Licenses.QLink_OpenSplices) &&
                   me.IsLicenseFeatureEnabled(Licenses.TS3_Pro);
        }
    }
}
