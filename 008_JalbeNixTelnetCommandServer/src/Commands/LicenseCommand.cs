/*
 * Reports licence details from the license service held in ServiceRegistry. Four subcommands each
 * print one field: customer, project, serial number and ID. A fifth, features, splits the enabled
 * features into permanent ones and ones with an expiry date. Any other or missing argument returns
 * the usage text.
 */
using Brilato.Licensing;
using JalbeNix;
using System;
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Infrastructure;

namespace JalbeNix.TelnetCommandServer.Commands
{
    public class LicenseCommand : Command
    {
        const string COMMAND = "license";

        public LicenseCommand()
            : base("license")
        {
        }

        public override string Execute(ICommandClient client, string command, string args)
        {
            ILicenseService lic = ServiceRegistry.ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            // Subcommands are matched case-insensitively after trimming, so "license Features"
            // also works.
            switch (args.Trim().ToLower())
            {
                case "customer":
                    return "Customer: " + lic.LicenseCustomer;
                case "project":
                    return "Project: " + lic.LicenseProject;
                case "serialnumber":
                    return "Serialnumber: " + lic.LicenseSystemSN;
                case "id":
                    return "LicenseID: " + lic.LicenseID;
                case "features":
                    {
                        List<string> perm = new List<string>(), test = new List<string>();
                        foreach (Licenses lics in Enum.GetValues(typeof(Licenses)))
                        {
                            // For time-limited features, the date shown is now plus the days still
                            // available, e.g. 30 gives the date 30 days from now, printed in the
                            // current culture's short date form.
                            var now = DateTime.Now;
                            if (lic.IsLicenseFeatureEnabled(lics))
                            {
                                // License types other than these two are left out of both lists.
                                switch (lic.GetLicenseType(lics))
                                {
                                    case LicenseType.NeverExpires:
                                        perm.Add(lics.ToString());
                                        break;
                                    case LicenseType.WithExpirationDate:
                                        test.Add(String.Format("{0}: ", lics) + now.AddDays(lic.LicenseFeatureDaysAvailable(lics)).ToString("d"));
                                        break;
                                }
                            }
                        }
                        // The PermanentLicenses line is always present, even when empty, while
                        // TestLicenses appears only if some enabled feature has an expiry date.
                        string ret = "PermanentLicenses: " + string.Join(", ", perm);
                        if (test.Count > 0)
                        {
                            ret += Environment.NewLine + "TestLicenses: " + string.Join(", ", test);
                        }
                        return ret;
                    }

            }
            return GetHelp();
        }



        public override string GetHelp()
        {
            return "license outputs the license information of TubeScan" + Environment.NewLine

                + "Usage: license (customer | project | serialnumber | id | features)";
        }
    }
}
